/*
 * Converts a parsed IFC (STEP) file into a StructuralModel of solids, each with a material, an
 * optional cross-section, a colour and category labels. Import first fixes a length scale and an
 * optional large-coordinate offset. It then builds lookup maps for materials, material properties,
 * profiles, containers and colours, and walks every entity, trying in turn block instancing of
 * mapped or shared items, a direct extrusion, deferred geometry, and finally a mesh or polyhedral
 * B-rep. Block definitions and compositions are cached in dictionaries shared across products, so
 * geometry that several products reuse is built once. After the walk it adds unsupported-profile
 * warnings, can drape named solids onto a ground surface, and reports or removes solids far from
 * the model's median centre. Placement chains are resolved with the nested Frame struct, and every
 * transform path depends on its Compose order, parent first and child second.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Valdelio.Core.Connectors.Ifc;
using Valdelio.Core.Geometry;
using Valdelio.Core.Materials;
using Valdelio.Core.Properties;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;

namespace Valdelio.Core.Ifc
{
    public static partial class IfcImporter
    {
        private const string NoSectionCaption = "(no cross-section)";

        /// <summary>
        /// Reads and parses the file at the path, then imports it under the file name without its
        /// directory; Path.GetFileName keeps the extension, so a path ending in tower.ifc names the
        /// model "tower.ifc".
        /// </summary>
        public static IfcImportResult ImportFile(string path, IfcImportOptions options = null)
        {
            return Import(Connectors.Ifc.IfcFile.ParseFile(path), Path.GetFileName(path), options);
        }

        /// <summary>
        /// Parses IFC text held in memory and imports it under a fixed model name, because no file
        /// name is available to use.
        /// </summary>
        public static IfcImportResult ImportText(string text, IfcImportOptions options = null)
        {
            return Import(Connectors.Ifc.IfcFile.Parse(text), "IFC Model", options);
        }

        /// <summary>
        /// Null options are replaced by defaults before anything reads them, so every option check
        /// below sees a value. The returned result holds the model even when every entity was
        /// skipped, along with counters and warnings gathered on the way.
        /// </summary>
        public static IfcImportResult Import(Connectors.Ifc.IfcFile file, string modelName, IfcImportOptions options = null)
        {
            if (options == null)
            {
                options = new IfcImportOptions();
            }

            var model = new StructuralModel(modelName);
            var result = new IfcImportResult(model);

            // The file's length unit is converted to millimetres, then to the configured target unit.
            double unitScale = LengthUnitToMillimetres(file);
            // Worked example: a file in metres gives unitScale 1000; with a millimetre target
            // (TargetLengthToMillimetres 1) scale is 1000, and with a metre target (1000) scale is
            // 1. A target that is zero or negative is treated as millimetres.
            double scale = unitScale / (options.TargetLengthToMillimetres > 0 ? options.TargetLengthToMillimetres : 1.0);
            // Only the file unit in millimetres is stored here, not the combined scale, so callers
            // can still recover the source unit.
            result.LengthUnitMillimetres = unitScale;

            // Large-coordinate handling: the placement origin of the first product lying farther than
            // 100000 units from the origin becomes one offset that is subtracted uniformly from every
            // vertex, so relative positions are preserved exactly.
            Vector3 coordinateOffset = Vector3.Zero;
            bool offsetFound = false;
            if (options.ReduceLargeCoordinates)
            {
                // This pre-scan skips only excluded construction types; the fastener and
                // ExcludeTypes filters are not applied, so a filtered product can still supply the
                // offset. Products without a product definition shape or without a placement are
                // passed over.
                foreach (var candidate in file.Entities)
                {
                    if (!ExcludedConstructions.Contains(candidate.Type))
                    {
                        var candidateShape = file.Follow(candidate.Arg(6));
                        if (candidateShape == null || candidateShape.Type != IfcName.IfcProductDefinitionShape)
                        {
                            continue;
                        }

                        var candidatePlacement = file.Follow(candidate.Arg(5));
                        if (candidatePlacement == null)
                        {
                            continue;
                        }

                        // The origin is measured after scaling, so the 100000 threshold is in
                        // target units: with a millimetre target it is 100 m, so a product placed
                        // 250 m from the origin (250000 units) sets the offset.
                        Vector3 candidateOrigin = ResolvePlacement(file, candidatePlacement, 0).Origin * scale;
                        if (candidateOrigin.Length > 100000.0)
                        {
                            // Only the first qualifying product in file order supplies the offset;
                            // the break stops the scan, so later products never replace it.
                            coordinateOffset = candidateOrigin;
                            offsetFound = true;
                            break;
                        }
                    }
                }

                if (offsetFound)
                {
                    result.CoordinateOffset = coordinateOffset;
                }
            }

            // Counts of missing or unsupported extrusion profiles, keyed case-insensitively by
            // profile type or by MissingProfileKey; they become warnings after the main loop.
            var unsupportedCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            // Block definitions cached for the whole import. Positive keys are entity ids (map
            // sources or shared items); negative keys belong to mapped-item compositions. A null
            // value is cached too, so a source that failed is not rebuilt for every product.
            var frozenDefinitions = new Dictionary<int, SolidGeometry>();
            // Maps a composition signature to its negative definition key, so products with the
            // same mapped parts in the same relative frames share one definition.
            var frozenCompositions = new Dictionary<string, int>(StringComparer.Ordinal);
            // Shared-item detection scans the whole file, so it runs only when blocks are on;
            // otherwise an empty set makes the shared-item path below never match.
            HashSet<int> sharedRepresentations = options.UseBlocks ? SharedRepresentationIds(file) : new HashSet<int>();
            // All the relation maps are built once before the loop and keyed by entity id, so the
            // per-product work is dictionary lookups instead of rescanning the file.
            var materialMap = BuildMaterialMap(file);
            var materialProperties = BuildMaterialPropertyMap(file);
            var sectionMap = BuildSectionMap(file);
            var nameCategories = BuildCategoryMap(file);
            var colorMap = BuildColorMap(file);
            // IFC material id to the Material already added to the model, so each IFC material
            // becomes exactly one model material however many products use it.
            var materials = new Dictionary<int, Material>();
            // Serial number for model materials, incremented before each add, so the first
            // material gets 1.
            int matSerial = 0;

            // Products are visited in file order, and solids reach the model in that order.
            foreach (var ifcEntity in file.Entities)
            {
                if (ExcludedConstructions.Contains(ifcEntity.Type))
                {
                    continue;
                }

                // Because && binds tighter than ||, an entity is filtered when SkipFasteners is on
                // and it is a fastener type, or when its type is in ExcludeTypes. Only these count
                // as FilteredElements; excluded construction types and shapeless entities are
                // dropped without being counted.
                if (options.SkipFasteners && FastenerTypes.Contains(ifcEntity.Type)
                    || options.ExcludeTypes != null && options.ExcludeTypes.Contains(ifcEntity.Type))
                {
                    result.FilteredElements++;
                    continue;
                }

                // Argument 6 is the IFC product Representation and argument 5 its ObjectPlacement.
                // Any entity whose argument 6 does not lead to a product definition shape,
                // including non-product entities, is skipped silently.
                var productShape = file.Follow(ifcEntity.Arg(6));
                if (productShape == null || productShape.Type != IfcName.IfcProductDefinitionShape)
                {
                    continue;
                }

                var productPlacement = file.Follow(ifcEntity.Arg(5));
                // A product without a placement is taken at the world origin with unrotated axes.
                Frame productFrame = productPlacement != null
                    ? ResolvePlacement(file, productPlacement, 0)
                    : Frame.Identity();

                // First attempt: a body made of exactly one mapped item becomes an instance of
                // that item's source. Argument 4 (ObjectType) goes along as the instance's
                // source-type label.
                var mappedItem = options.UseBlocks ? SingleMappedItem(file, productShape) : null;
                SolidGeometry solid = null;
                bool mapped = mappedItem != null && TryMapItem(file, mappedItem, ifcEntity.Arg(4)?.AsText, productFrame, scale, coordinateOffset,
                    options, frozenDefinitions, result, out solid);

                // Second attempt: two or more mapped items with no other body item become one
                // instance of a cached composition.
                if (!mapped && options.UseBlocks)
                {
                    List<Connectors.Ifc.IfcEntity> multiMap = MappedItems(file, productShape);
                    mapped = multiMap != null && TryMapSolidUnion(file, multiMap, ifcEntity.Arg(4)?.AsText, productFrame, scale, coordinateOffset,
                        options, frozenDefinitions, frozenCompositions, result, out solid);
                }

                // Third attempt: a single solid item used as the only body item of at least two
                // products becomes a block. A solid used by one product fails the Contains check
                // and falls through.
                if (!mapped && options.UseBlocks)
                {
                    Connectors.Ifc.IfcEntity sharedItem = SharedSolidItem(file, productShape, out Connectors.Ifc.IfcEntity sharedRepresentation);
                    mapped = sharedItem != null && sharedRepresentations.Contains(sharedItem.Id)
                        && TryMapSharedItem(file, sharedItem, sharedRepresentation, ifcEntity.Arg(4)?.AsText, productFrame, scale, coordinateOffset,
                            options, frozenDefinitions, result, out solid);
                }

                // Fourth attempt: a single extruded area solid or straight swept disk becomes an
                // analytic extrusion. It is counted as ExtrusionSolids only when the profile and
                // direction gave usable geometry.
                if (!mapped)
                {
                    Connectors.Ifc.IfcEntity extrudedRepresentation = ExtrudedRepresentation(file, productShape);
                    if (extrudedRepresentation != null)
                    {
                        ExtrudedGeometry extruded = ExtrudedSolid(file, extrudedRepresentation, productFrame, scale, coordinateOffset);
                        if (extruded != null)
                        {
                            solid = extruded;
                            result.ExtrusionSolids++;
                            mapped = true;
                        }
                    }
                }

                if (!mapped)
                {
                    // When any body item is a deferrable solid type, even behind a mapped item,
                    // the whole representation is deferred and its missing or unsupported profiles
                    // are tallied for the warnings below.
                    if (HasDeferrableSolid(file, productShape))
                    {
                        CountUnsupportedProfiles(file, productShape, unsupportedCounts);
                        // Holds everything needed to build the shape from the file (representation
                        // id, world placement, scale and offset) and builds no vertices here.
                        solid = new IfcDeferredGeometry
                        {
                            File = file,
                            RepresentationId = productShape.Id,
                            Placement = productFrame.ToPlacement(),
                            Scale = scale,
                            BaseOffset = coordinateOffset
                        };
                        result.DeferredSolids++;
                    }
                    else if (BuildMesh(file, productShape, productFrame, scale, out var meshVertices, out var meshFaces, out var meshHoles, out bool allTessellated, out bool hasSurfaceModel))
                    {
                        // BuildMesh has already applied the scale, so the offset, which is in
                        // target units, is subtracted afterwards; a zero offset skips the pass.
                        if (coordinateOffset.Length > 1e-9)
                        {
                            for (int pi = 0; pi < meshVertices.Count; pi++)
                                meshVertices[pi] = meshVertices[pi] - coordinateOffset;
                        }
                        // An empty hole dictionary is passed on as null, so geometry without holes
                        // carries no empty table.
                        var faceHoles = meshHoles.Count > 0 ? meshHoles : null;

                        // A mesh is chosen when every item was a tessellated face set, when any
                        // surface model was present (an open surface is not treated as a closed
                        // solid), or when the face count is above MaxBrepFaces; otherwise the
                        // faces form a polyhedral B-rep.
                        if (allTessellated || hasSurfaceModel || meshFaces.Count > options.MaxBrepFaces)
                        {
                            solid = new MeshGeometry(meshVertices, meshFaces, faceHoles);
                        }
                        else
                        {
                            solid = new PolyhedralBrepGeometry(meshVertices, meshFaces, faceHoles);
                        }

                        // Polyhedral B-reps are counted with the deferred solids; meshes add to no
                        // counter.
                        if (solid is PolyhedralBrepGeometry)
                        {
                            result.DeferredSolids++;
                        }
                    }
                    else
                    {
                        // No geometry path succeeded, so nothing is added for this product; only
                        // SkippedElements records it.
                        result.SkippedElements++;
                        continue;
                    }
                }

                // IFC root and product attributes by position: 0 GlobalId, 2 Name, 3 Description,
                // 4 ObjectType, 7 Tag.
                string tag = ifcEntity.Arg(7)?.AsText;
                string name = ifcEntity.Arg(2)?.AsText;
                // Display name falls back from Name to Description to the entity type: with no
                // Name and Description "Beam 1" the solid is named "Beam 1"; with neither it takes
                // the type string.
                string entityName = FirstNonEmpty(name, ifcEntity.Arg(3)?.AsText, ifcEntity.Type);
                // Object type falls back to Description and ends as an empty string when both are
                // missing, which selects the label without an object type below.
                string objectType = FirstNonEmpty(ifcEntity.Arg(4)?.AsText, ifcEntity.Arg(3)?.AsText);
                int id = ifcEntity.Id;

                // The property id is the entity id formatted with the invariant culture, so 1234
                // becomes "1234" whatever the current culture. The Material initializer runs
                // ResolveMaterial, which may add a new material to the model at this point.
                SolidProperty property = new SolidProperty(id.ToString(CultureInfo.InvariantCulture), entityName)
                {
                    Material = ResolveMaterial(ifcEntity.Id),
                    Section = ProductSection(file, ifcEntity, productShape, unitScale, sectionMap),
                    GlobalId = ifcEntity.Arg(0)?.AsText,
                    Tag = tag,
                    TypeLabel = TypeLabelPrefix + EntityTypeName(ifcEntity.Type) +
                        (string.IsNullOrEmpty(objectType) ? TypeLabelWithoutObjectType : LabelSeparator + objectType)
                };

                var assignment = new SolidAssignment(property)
                {
                    Id = property.Id,
                    Name = entityName,
                    Geometry = solid,
                    Color = FindColor(file, productShape, colorMap)
                };

                // Category order is the container chain (outermost first), then the type name,
                // then the declared ObjectType when present. The description fallback is not used
                // here.
                var categories = new List<string>();
                if (nameCategories.TryGetValue(ifcEntity.Id, out List<string> byName)) categories.AddRange(byName);
                categories.Add(EntityTypeName(ifcEntity.Type));
                string declaredObjectType = ifcEntity.Arg(4)?.AsText;
                if (!string.IsNullOrEmpty(declaredObjectType)) categories.Add(declaredObjectType);
                assignment.Properties.Add(new CategoriesProperties(categories));

                // The solid is added only after geometry, property and categories are complete, so
                // the model never holds a half-built assignment.
                model.AddSolid(assignment);
            }

            // One warning per profile key, most frequent first. The missing-profile key gets its
            // own wording with the count only; other keys report the count and the profile type.
            foreach (var unsupported in unsupportedCounts.OrderByDescending(p => p.Value))
            {
                result.Warnings.Add(unsupported.Key == MissingProfileKey
                    ? string.Format(MissingProfileSummary, unsupported.Value) + MissingProfileExplanation
                    : string.Format(UnsupportedProfileSummary, unsupported.Value, unsupported.Key) + UnsupportedProfileExplanation);
            }

            // Draping runs before the distance check, so the check sees the draped heights. The
            // distance check always runs, and it does nothing itself when the model is small.
            if (options.DrapeOnGround)
            {
                DrapeBuildingSolidsOnGround(model, result, options);
            }

            DropDistantBuildingGeometry(model, result, options);
            // The parsed file stays reachable from the result, which deferred geometry built from
            // it may need later.
            result.File = file;
            return result;

            // Local function that captures the maps above. It returns null for products with no
            // material association and otherwise returns the cached or newly created model
            // material.
            Material ResolveMaterial(int elementId)
            {
                if (!materialMap.TryGetValue(elementId, out int materialId))
                {
                    return null;
                }

                // A material is created once per IFC material id; later products with the same id
                // get the same instance.
                if (!materials.TryGetValue(materialId, out Material material))
                {
                    // Argument 0 of an IFC material is its name. Without a name,
                    // MaterialNamePrefix plus the id keeps materials distinguishable.
                    string materialName = file[materialId]?.Arg(0)?.AsText;
                    if (string.IsNullOrEmpty(materialName))
                    {
                        materialName = MaterialNamePrefix + materialId.ToString();
                    }

                    materialProperties.TryGetValue(materialId, out var values);
                    // An elastic modulus that is missing, zero or negative is replaced by 1.0, so
                    // the material never carries a non-positive stiffness.
                    double elasticModulus = values.ElasticModulus.GetValueOrDefault(1.0);
                    if (elasticModulus <= 0.0)
                    {
                        elasticModulus = 1.0;
                    }
                    double poissonRatio = values.PoissonRatio.GetValueOrDefault(0.2);
                    // Written with negations so NaN also fails: a ratio that is NaN or outside the
                    // open range (-1, 0.5), such as 0.5 or 0.7, becomes 0.2.
                    if (!(poissonRatio > -1.0) || !(poissonRatio < 0.5))
                    {
                        poissonRatio = 0.2;
                    }
                    // A missing density becomes 0, and a negative one is clamped to 0.
                    double density = values.Density.GetValueOrDefault();
                    if (density < 0.0)
                    {
                        density = 0.0;
                    }

                    // Classification uses the cleaned density and modulus, so the default values
                    // above feed into it whenever the file gave none.
                    MaterialType materialType = MaterialClassifier.Classify(materialName, density, elasticModulus);
                    matSerial++;
                    material = model.Add(new Material(matSerial, materialName, elasticModulus, poissonRatio, density, materialType, null));
                    materials[materialId] = material;
                }

                return material;
            }
        }

        /// <summary>
        /// Collects vertices of solids whose names match ground keywords, then moves each solid
        /// whose name matches a drape keyword, and no ground keyword, vertically so its base point
        /// sits on the interpolated ground height.
        /// </summary>
        private static void DrapeBuildingSolidsOnGround(StructuralModel model, IfcImportResult result, IfcImportOptions options)
        {
            // Null keyword options fall back to case-insensitive copies of the default sets;
            // supplied sets are used as given.
            HashSet<string> groundKeywords = options.GroundNameKeywords ?? new HashSet<string>(IfcImportOptions.DefaultGroundNameKeywords, StringComparer.OrdinalIgnoreCase);
            HashSet<string> drapeKeywords = options.DrapeNameKeywords ?? new HashSet<string>(IfcImportOptions.DefaultDrapeNameKeywords, StringComparer.OrdinalIgnoreCase);

            // Ground is a point cloud from mesh, B-rep, instance and compound geometry; extrusions
            // and deferred solids add no points.
            var groundVertices = new List<Vector3>();
            foreach (var solidAssignment in model.Solids)
            {
                if (NameMatchesAny(solidAssignment.Name, groundKeywords))
                {
                    CollectBuildingVertices(solidAssignment.Geometry, groundVertices);
                }
            }

            // At least three ground points are required. With fewer, a warning is added, no solid
            // moves and DrapedElements keeps its earlier value.
            if (groundVertices.Count < 3)
            {
                result.Warnings.Add(DrapeNoGroundWarning);
                return;
            }

            int draped = 0;
            foreach (var solidAssignment in model.Solids)
            {
                // A solid matching both keyword sets counts as ground and is never moved, so
                // ground pieces are not draped onto themselves.
                if (!NameMatchesAny(solidAssignment.Name, drapeKeywords) || NameMatchesAny(solidAssignment.Name, groundKeywords))
                {
                    continue;
                }

                // The base point is the solid's lowest reference point; a solid whose point has no
                // ground estimate stays where it is.
                Vector3 origin = SolidOrigin(solidAssignment.Geometry);
                double? groundHeight = GroundHeightBelow(groundVertices, origin.X, origin.Y);
                if (!groundHeight.HasValue)
                {
                    continue;
                }

                // Worked example: ground height 12.0 under a solid whose base is at 10.5 gives
                // delta 1.5, raising it by 1.5. Differences under 1e-6 are treated as already
                // resting on the ground.
                double delta = groundHeight.Value - origin.Z;
                if (Math.Abs(delta) >= 1e-6)
                {
                    // Geometry is replaced by a translated copy instead of being mutated, and only
                    // moved solids are counted.
                    solidAssignment.Geometry = TranslateSolid(solidAssignment.Geometry, delta);
                    draped++;
                }
            }

            result.DrapedElements = draped;
            if (draped > 0)
            {
                // The summary warning is added only when at least one solid moved.
                result.Warnings.Add(string.Format(DrapeAppliedWarning, draped));
            }
        }

        /// <summary>
        /// Case-insensitive substring test: a name containing "Terrain" matches the keyword
        /// "terrain". Null or empty names, a null set and empty keywords never match.
        /// </summary>
        private static bool NameMatchesAny(string name, HashSet<string> keywords)
        {
            if (string.IsNullOrEmpty(name) || keywords == null)
            {
                return false;
            }

            foreach (string keyword in keywords)
            {
                if (!string.IsNullOrEmpty(keyword) && name.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }

            return false;
        }

        private static void CollectBuildingVertices(SolidGeometry geometry, List<Vector3> vertices)
        {
            // Extruded, deferred and any other geometry types contribute no vertices.
            switch (geometry)
            {
                case MeshGeometry meshDef:
                    vertices.AddRange(meshDef.Vertices);
                    break;
                case PolyhedralBrepGeometry brepDef:
                    vertices.AddRange(brepDef.Vertices);
                    break;
                case InstanceGeometry instanced:
                    // Instances and compounds contribute their definition's or parts' vertices,
                    // recursively.
                    CollectBuildingVertices(instanced.Definition, vertices);
                    break;
                case CompoundGeometry composite:
                    foreach (var part in composite.Parts) CollectBuildingVertices(part, vertices);
                    break;
            }
        }

        /// <summary>
        /// Base point used for draping: horizontal position plus the lowest height the geometry
        /// reaches where that can be read. Unlisted types, including compounds, return the origin.
        /// </summary>
        private static Vector3 SolidOrigin(SolidGeometry geometry)
        {
            switch (geometry)
            {
                case InstanceGeometry instanced:
                    // For an instance, the lowest Z of the block definition is added to the
                    // instance origin height, so a block whose geometry starts 0.2 below its
                    // origin has its base 0.2 below O.
                    return new Vector3(instanced.O.X, instanced.O.Y, instanced.O.Z + BaseElevation(instanced.Definition));
                case MeshGeometry meshDef:
                    return MeshCentroid(meshDef.Vertices);
                case PolyhedralBrepGeometry brepDef:
                    return MeshCentroid(brepDef.Vertices);
                case ExtrudedGeometry extruded:
                    return extruded.Origin;
                case IfcDeferredGeometry deferred:
                    // Same expression the geometry uses for its position: placement origin times
                    // scale minus base offset, which keeps draping consistent with
                    // TranslateSolid's offset change.
                    return deferred.Placement.Origin * deferred.Scale - deferred.BaseOffset;
                default:
                    return Vector3.Zero;
            }
        }

        /// <summary>
        /// X and Y are averaged over all vertices while Z is the minimum, giving a point under the
        /// middle of the footprint at the bottom. Example: (0,0,5), (2,0,3), (2,2,4) give (1.333,
        /// 0.667, 3).
        /// </summary>
        private static Vector3 MeshCentroid(IReadOnlyList<Vector3> vertices)
        {
            double sx = 0, sy = 0, minZ = double.PositiveInfinity;
            foreach (var vertex in vertices)
            {
                sx += vertex.X;
                sy += vertex.Y;
                if (vertex.Z < minZ) minZ = vertex.Z;
            }
            // With no vertices, Max(1) avoids dividing by zero and the infinity check makes Z 0,
            // so an empty list yields the origin.
            int n = Math.Max(1, vertices.Count);
            return new Vector3(sx / n, sy / n, minZ == double.PositiveInfinity ? 0.0 : minZ);
        }

        // Lowest vertex Z of a block definition, relative to its instance origin.
        private static double BaseElevation(SolidGeometry geometry)
        {
            // Only mesh and B-rep definitions have vertices to inspect; empty vertex lists and any
            // other geometry report 0.
            switch (geometry)
            {
                case MeshGeometry meshDef:
                    return meshDef.Vertices.Count != 0 ? meshDef.Vertices.Min(vertex => vertex.Z) : 0.0;
                case PolyhedralBrepGeometry brepDef:
                    return brepDef.Vertices.Count != 0 ? brepDef.Vertices.Min(vertex => vertex.Z) : 0.0;
                default:
                    return 0.0;
            }
        }

        /// <summary>
        /// Ground height below a plan point: the inverse-distance weighted Z of the six ground vertices
        /// nearest in plan. A vertex coinciding with the point gives its Z directly.
        /// </summary>
        private static double? GroundHeightBelow(List<Vector3> groundVertices, double x, double y)
        {
            // Keeps the six nearest ground vertices sorted by squared plan distance; unused slots
            // hold infinity so any real vertex beats them.
            const int NearestK = 6;
            var bestDistance = new double[NearestK];
            var bestZ = new double[NearestK];
            for (int i = 0; i < NearestK; i++)
            {
                bestDistance[i] = double.PositiveInfinity;
                bestZ[i] = 0.0;
            }

            // Insertion into a short sorted array: each closer vertex shifts farther entries one
            // slot to the right and the last entry drops out. Distances are squared, so no square
            // root is taken.
            foreach (var vertex in groundVertices)
            {
                double dx = vertex.X - x, dy = vertex.Y - y;
                double distance = dx * dx + dy * dy;
                // A vertex no closer than the current sixth-best cannot enter the list, so most
                // vertices cost one comparison.
                if (distance >= bestDistance[NearestK - 1]) continue;

                int position = NearestK - 1;
                while (position > 0 && bestDistance[position - 1] > distance)
                {
                    bestDistance[position] = bestDistance[position - 1];
                    bestZ[position] = bestZ[position - 1];
                    position--;
                }
                bestDistance[position] = distance;
                bestZ[position] = vertex.Z;
            }

            // An infinite best slot means no ground vertex was processed, so there is no height to
            // report.
            if (double.IsInfinity(bestDistance[0]))
            {
                return null;
            }
            // The threshold is a squared distance, so a vertex within 1e-6 units in plan returns
            // its own Z instead of producing a huge weight.
            const double coincidenceRadiusSquared = 1e-12;
            if (bestDistance[0] < coincidenceRadiusSquared)
            {
                return bestZ[0];
            }

            // Weights are 1/d² because the stored distances are squared. Example: Z 0 at distance
            // 1 and Z 10 at distance 2 give weights 1 and 0.25, so (0 + 2.5) / 1.25 = 2.0.
            double weightSum = 0.0;
            double weightedZ = 0.0;
            // The loop stops at the first empty slot, so fewer than six ground vertices still
            // interpolate.
            for (int i = 0; i < NearestK && !double.IsInfinity(bestDistance[i]); i++)
            {
                double weight = 1.0 / bestDistance[i];
                weightSum += weight;
                weightedZ += weight * bestZ[i];
            }

            return weightSum > 0.0 ? weightedZ / weightSum : (double?)null;
        }

        /// <summary>
        /// Returns a new geometry raised by deltaZ; types not listed, such as compounds, are
        /// returned unchanged.
        /// </summary>
        private static SolidGeometry TranslateSolid(SolidGeometry geometry, double deltaZ)
        {
            switch (geometry)
            {
                case InstanceGeometry instanced:
                    // Only the instance origin height changes; the shared definition and the axes
                    // are reused.
                    return new InstanceGeometry(instanced.Definition, instanced.DefinitionKey, instanced.DefinitionName,
                        new Vector3(instanced.O.X, instanced.O.Y, instanced.O.Z + deltaZ), instanced.X, instanced.Y, instanced.Z);
                case MeshGeometry meshDef:
                    // Vertices are copied with shifted Z while the face list is reused as is.
                    return new MeshGeometry(meshDef.Vertices.Select(vertex => new Vector3(vertex.X, vertex.Y, vertex.Z + deltaZ)).ToList(), meshDef.Faces, null);
                case PolyhedralBrepGeometry brepDef:
                    return new PolyhedralBrepGeometry(brepDef.Vertices.Select(vertex => new Vector3(vertex.X, vertex.Y, vertex.Z + deltaZ)).ToList(), brepDef.Faces, null);
                case ExtrudedGeometry extruded:
                    return new ExtrudedGeometry(new Vector3(extruded.Origin.X, extruded.Origin.Y, extruded.Origin.Z + deltaZ), extruded.XAxis, extruded.YAxis, extruded.Extrusion, extruded.Loops);
                case IfcDeferredGeometry deferred:
                    // Position is origin times scale minus BaseOffset, so lowering BaseOffset.Z by
                    // delta raises the solid by delta: an offset Z of 5 and delta 1.5 give 3.5.
                    return new IfcDeferredGeometry
                    {
                        File = deferred.File,
                        RepresentationId = deferred.RepresentationId,
                        Placement = deferred.Placement,
                        Scale = deferred.Scale,
                        BaseOffset = new Vector3(deferred.BaseOffset.X, deferred.BaseOffset.Y, deferred.BaseOffset.Z - deltaZ)
                    };
            }

            return geometry;
        }

        // Large-coordinate handling: report or drop solids lying beyond a horizontal radius from the model's median centre.
        private static void DropDistantBuildingGeometry(StructuralModel model, IfcImportResult result, IfcImportOptions options)
        {
            // With fewer than eight solids a median centre means little, so nothing is checked and
            // DistantSolids keeps its earlier value.
            IReadOnlyList<SolidAssignment> solids = model.Solids;
            if (solids.Count < 8)
            {
                return;
            }

            // Each solid contributes one representative plan point; the two coordinate lists are
            // sorted separately by Median.
            var xs = new List<double>(solids.Count);
            var ys = new List<double>(solids.Count);
            foreach (var solidAssignment in solids)
            {
                Vector3 origin = RepresentativePoint(solidAssignment.Geometry);
                xs.Add(origin.X);
                ys.Add(origin.Y);
            }

            // Medians of X and Y resist outliers: X values 0, 1, 2, 3, 5000 give a centre X of 2,
            // so one far-away solid does not move the centre towards itself.
            double centroidX = Median(xs);
            double centroidY = Median(ys);

            // Model units per metre: 1000 with a millimetre target and 1 with a metre target; a
            // non-positive target is treated as millimetres.
            double unitToMetres = 1000.0 / (options.TargetLengthToMillimetres > 0 ? options.TargetLengthToMillimetres : 1.0);
            // A positive DropDistantGeometryMetres enables removal at that radius; otherwise the
            // radius is infinite and solids are only reported.
            double dropRadius = options.DropDistantGeometryMetres > 0 ? options.DropDistantGeometryMetres * unitToMetres : double.PositiveInfinity;
            // Reporting uses the same radius when one is set, and 500 m otherwise: with a
            // millimetre target that is 500000 units.
            double reportThreshold = (options.DropDistantGeometryMetres > 0 ? options.DropDistantGeometryMetres : 500.0) * unitToMetres;

            int distant = 0;
            double worst = 0.0;
            string worstName = null;
            foreach (var solidAssignment in solids)
            {
                // Counts every solid beyond the report threshold and remembers the farthest, in
                // metres, with its name for the message.
                double dist = RadialDistance(solidAssignment);
                if (dist <= reportThreshold)
                {
                    continue;
                }
                distant++;
                // Converts back to metres for the message: 750000 units with a millimetre target
                // is 750 m.
                double distMetres = dist / unitToMetres;
                if (distMetres > worst)
                {
                    worst = distMetres;
                    worstName = solidAssignment.Name;
                }
            }

            // First set to the number reported; when removal runs it is overwritten with the
            // number actually removed.
            result.DistantSolids = distant;
            if (distant == 0)
            {
                return;
            }

            // Removal disabled: one warning gives the count, the worst distance and the worst
            // solid's name, and the model is left unchanged.
            if (double.IsInfinity(dropRadius))
            {
                // Dropping disabled: only report the distant elements.
                result.Warnings.Add(string.Format(DistantElementsWarning, distant, worst) +
                                   DistantNameOpen + worstName + DistantNameClose);
                return;
            }

            // The predicate recomputes each distance against the same medians and compares it with
            // the drop radius.
            int removed = model.RemoveSolids(solidAssignment => RadialDistance(solidAssignment) > dropRadius);
            result.DistantSolids = removed;
            result.Warnings.Add(string.Format(DistantDroppedWarning, removed, options.DropDistantGeometryMetres) +
                               string.Format(DistantDroppedDetail, worst, worstName));

            // Horizontal distance only; heights are ignored, so tall or deep solids are not
            // treated as distant.
            double RadialDistance(SolidAssignment solidAssignment)
            {
                Vector3 origin = RepresentativePoint(solidAssignment.Geometry);
                double dx = origin.X - centroidX;
                double dy = origin.Y - centroidY;
                return Math.Sqrt(dx * dx + dy * dy);
            }
        }

        // A representative point of a solid for distance checks.
        private static Vector3 RepresentativePoint(SolidGeometry geometry)
        {
            // A cheap point for the distance check: the first vertex, the instance or extrusion
            // origin, or the first part of a compound, recursively. Empty geometry maps to the
            // origin.
            switch (geometry)
            {
                case InstanceGeometry instanced:
                    return instanced.O;
                case MeshGeometry meshDef:
                    return meshDef.Vertices.Count > 0 ? meshDef.Vertices[0] : Vector3.Zero;
                case PolyhedralBrepGeometry brepDef:
                    return brepDef.Vertices.Count > 0 ? brepDef.Vertices[0] : Vector3.Zero;
                case ExtrudedGeometry extruded:
                    return extruded.Origin;
                case CompoundGeometry composite:
                    return composite.Parts.Count > 0 ? RepresentativePoint(composite.Parts[0]) : Vector3.Zero;
                case IfcDeferredGeometry deferred:
                    return deferred.Placement.Origin * deferred.Scale - deferred.BaseOffset;
                default:
                    return Vector3.Zero;
            }
        }

        // Median of the values; sorts the list in place.
        private static double Median(List<double> values)
        {
            // An empty list gives 0, so the median centre falls back to the origin.
            if (values.Count == 0)
            {
                return 0.0;
            }

            // Sorting reorders the caller's list, which here holds values that are not used again.
            values.Sort();
            int middle = values.Count / 2;
            // An even count averages the two middle values: 1, 3, 5, 7 give (3 + 5) / 2 = 4; an
            // odd count returns the middle value itself.
            if (values.Count % 2 != 1)
            {
                return 0.5 * (values[middle - 1] + values[middle]);
            }

            return values[middle];
        }

        // Counts extrusion profiles that are missing or of a type the deferred geometry cannot build.
        private static void CountUnsupportedProfiles(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity representation, Dictionary<string, int> counts)
        {
            // Only extruded area solids listed directly in a representation's items (argument 3)
            // are inspected; solids behind mapped items or inside booleans are not counted.
            Connectors.Ifc.IfcArg representationArgument = representation?.Arg(2);
            if (representationArgument == null || representationArgument.Kind != Connectors.Ifc.IfcArg.K.List)
            {
                return;
            }

            foreach (var representationArg in representationArgument.Items)
            {
                Connectors.Ifc.IfcArg itemArgument = file.Follow(representationArg)?.Arg(3);
                if (itemArgument == null || itemArgument.Kind != Connectors.Ifc.IfcArg.K.List)
                {
                    continue;
                }

                foreach (var itemArg in itemArgument.Items)
                {
                    var item = file.Follow(itemArg);
                    if (item == null || item.Type != IfcName.IfcExtrudedAreaSolid)
                    {
                        continue;
                    }

                    // Argument 0 of an extruded area solid is its swept profile; an unresolvable
                    // reference counts under MissingProfileKey.
                    var profile = file.Follow(item.Arg(0));
                    if (profile == null)
                    {
                        counts[MissingProfileKey] = counts.TryGetValue(MissingProfileKey, out int missing) ? missing + 1 : 1;
                    }
                    else if (profile.Type == IfcName.IfcCompositeProfileDef)
                    {
                        Connectors.Ifc.IfcArg partsArgument = profile.Arg(2);
                        if (partsArgument != null && partsArgument.Kind == Connectors.Ifc.IfcArg.K.List)
                        {
                            foreach (var partArg in partsArgument.Items)
                            {
                                var part = file.Follow(partArg);
                                if (part != null && !SupportedProfileTypes.Contains(part.Type))
                                {
                                    counts[part.Type] = counts.TryGetValue(part.Type, out int partCount) ? partCount + 1 : 1;
                                }
                            }
                        }
                    }
                    else if (!SupportedProfileTypes.Contains(profile.Type))
                    {
                        counts[profile.Type] = counts.TryGetValue(profile.Type, out int profileCount) ? profileCount + 1 : 1;
                    }
                }
            }
        }

        /// <summary>
        /// True when any item of any representation is a deferrable solid, directly or through
        /// mapped items. This one test sends the whole product to deferred geometry.
        /// </summary>
        private static bool HasDeferrableSolid(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity representation)
        {
            Connectors.Ifc.IfcArg representationArgument = representation.Arg(2);
            if (representationArgument == null || representationArgument.Kind != Connectors.Ifc.IfcArg.K.List)
            {
                return false;
            }

            foreach (var representationArg in representationArgument.Items)
            {
                Connectors.Ifc.IfcArg itemArgument = file.Follow(representationArg)?.Arg(3);
                if (itemArgument != null && itemArgument.Kind == Connectors.Ifc.IfcArg.K.List)
                {
                    foreach (var itemArg in itemArgument.Items)
                    {
                        if (IsDeferrableSolid(file, file.Follow(itemArg), 0))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The depth limit of 20 ends the recursion when mapped representations refer to each other
        /// in a cycle.
        /// </summary>
        private static bool IsDeferrableSolid(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity item, int depth)
        {
            if (item == null || depth > 20)
            {
                return false;
            }

            if (DeferredSolidTypes.Contains(item.Type))
            {
                return true;
            }

            if (item.Type == IfcName.IfcMappedItem)
            {
                // Mapped item argument 0 is the mapping source, whose argument 1 is the mapped
                // representation, whose argument 3 is its item list.
                Connectors.Ifc.IfcArg mappedItems = file.Follow(file.Follow(item.Arg(0))?.Arg(1))?.Arg(3);
                if (mappedItems != null && mappedItems.Kind == Connectors.Ifc.IfcArg.K.List)
                {
                    foreach (var mappedArg in mappedItems.Items)
                    {
                        if (IsDeferrableSolid(file, file.Follow(mappedArg), depth + 1))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        // The only mapped item among the body items; null when there are several or when other body items exist.
        private static Connectors.Ifc.IfcEntity SingleMappedItem(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity representation)
        {
            // Items that are neither mapped items nor body items, for example axis curves, are
            // ignored and do not disqualify the product.
            Connectors.Ifc.IfcArg representationArgument = representation.Arg(2);
            if (representationArgument == null || representationArgument.Kind != Connectors.Ifc.IfcArg.K.List)
            {
                return null;
            }

            Connectors.Ifc.IfcEntity mappedItem = null;
            foreach (var representationArg in representationArgument.Items)
            {
                Connectors.Ifc.IfcArg itemArgument = file.Follow(representationArg)?.Arg(3);
                if (itemArgument == null || itemArgument.Kind != Connectors.Ifc.IfcArg.K.List)
                {
                    continue;
                }
                foreach (var itemArg in itemArgument.Items)
                {
                    var item = file.Follow(itemArg);
                    if (item == null)
                    {
                        continue;
                    }
                    if (item.Type == IfcName.IfcMappedItem)
                    {
                        // A second mapped item returns null here, leaving the product to
                        // MappedItems and TryMapSolidUnion.
                        if (mappedItem != null)
                        {
                            return null;
                        }
                        mappedItem = item;
                    }
                    else if (IsBodyItemType(item.Type))
                    {
                        return null;
                    }
                }
            }

            return mappedItem;
        }

        // The single deferrable solid item of a product and the shape representation that holds it.
        private static Connectors.Ifc.IfcEntity SharedSolidItem(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity representation, out Connectors.Ifc.IfcEntity shapeRepresentation)
        {
            shapeRepresentation = null;
            Connectors.Ifc.IfcArg representationArgument = representation.Arg(2);
            if (representationArgument == null || representationArgument.Kind != Connectors.Ifc.IfcArg.K.List)
            {
                return null;
            }

            Connectors.Ifc.IfcEntity solidItem = null;
            Connectors.Ifc.IfcEntity containingShape = null;
            foreach (var representationArg in representationArgument.Items)
            {
                var shape = file.Follow(representationArg);
                Connectors.Ifc.IfcArg itemArgument = shape?.Arg(3);
                if (itemArgument == null || itemArgument.Kind != Connectors.Ifc.IfcArg.K.List)
                {
                    continue;
                }
                foreach (var itemArg in itemArgument.Items)
                {
                    var item = file.Follow(itemArg);
                    if (item == null || !IsBodyItemType(item.Type))
                    {
                        continue;
                    }
                    // A second body item, or a single body item that is not a deferrable solid
                    // type such as a faceted B-rep, returns null, so only lone solid-modelling
                    // items can be shared.
                    if (solidItem != null)
                    {
                        return null;
                    }
                    if (!DeferredSolidTypes.Contains(item.Type))
                    {
                        return null;
                    }
                    solidItem = item;
                    containingShape = shape;
                }
            }

            // The representation holding the item is reported only on success; every failing path
            // leaves it null.
            shapeRepresentation = containingShape;
            return solidItem;
        }

        // Ids of solid items that are the single body item of at least two products.
        private static HashSet<int> SharedRepresentationIds(Connectors.Ifc.IfcFile file)
        {
            var useCounts = new Dictionary<int, int>();
            // Every entity with a product definition shape is counted, including types the main
            // loop later excludes or filters.
            foreach (var entity in file.Entities)
            {
                var shape = file.Follow(entity.Arg(6));
                if (shape == null || shape.Type != IfcName.IfcProductDefinitionShape)
                {
                    continue;
                }
                var item = SharedSolidItem(file, shape, out _);
                if (item != null)
                {
                    useCounts[item.Id] = useCounts.TryGetValue(item.Id, out int count) ? count + 1 : 1;
                }
            }

            var shared = new HashSet<int>();
            foreach (var pair in useCounts)
            {
                // An item used by just one product is left out, so single-use geometry does not
                // become a block.
                if (pair.Value >= 2)
                {
                    shared.Add(pair.Key);
                }
            }
            return shared;
        }

        /// <summary>
        /// Mapped items are not in this list, so callers test them separately; annotation or curve
        /// items are excluded and never block single-item detection.
        /// </summary>
        private static bool IsBodyItemType(string type)
        {
            return DeferredSolidTypes.Contains(type)
                || type == IfcName.IfcFacetedBrep
                || type == IfcName.IfcFacetedBrepWithVoids
                || type == IfcName.IfcFaceBasedSurfaceModel
                || type == IfcName.IfcShellBasedSurfaceModel
                || type == IfcName.IfcTriangulatedFaceSet
                || type == IfcName.IfcPolygonalFaceSet;
        }

        // The single body item of a product when it is an extruded area solid or a swept disk solid.
        private static Connectors.Ifc.IfcEntity ExtrudedRepresentation(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity representation)
        {
            // Returns the product's only body item when it is an extruded area solid or a swept
            // disk solid. Any second body item, or any other body type, returns null so the
            // product goes on to deferred or mesh handling.
            Connectors.Ifc.IfcArg representationArgument = representation.Arg(2);
            if (representationArgument == null || representationArgument.Kind != Connectors.Ifc.IfcArg.K.List)
            {
                return null;
            }

            Connectors.Ifc.IfcEntity extrusion = null;
            foreach (var representationArg in representationArgument.Items)
            {
                Connectors.Ifc.IfcArg itemArgument = file.Follow(representationArg)?.Arg(3);
                if (itemArgument == null || itemArgument.Kind != Connectors.Ifc.IfcArg.K.List)
                {
                    continue;
                }
                foreach (var itemArg in itemArgument.Items)
                {
                    var item = file.Follow(itemArg);
                    if (item == null || !IsBodyItemType(item.Type))
                    {
                        continue;
                    }
                    if (extrusion != null)
                    {
                        return null;
                    }
                    if (item.Type != IfcName.IfcExtrudedAreaSolid && item.Type != IfcName.IfcSweptDiskSolid)
                    {
                        return null;
                    }
                    extrusion = item;
                }
            }

            return extrusion;
        }

        /// <summary>
        /// Dispatches to the two analytic builders; any other item type, and null, gives null so
        /// callers fall back.
        /// </summary>
        private static ExtrudedGeometry ExtrudedSolid(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity item, Frame frame, double scale, Vector3 offset)
        {
            if (item == null)
            {
                return null;
            }
            if (item.Type == IfcName.IfcExtrudedAreaSolid)
            {
                return ExtrudedAreaSolid(file, item, frame, scale, offset);
            }
            if (item.Type == IfcName.IfcSweptDiskSolid)
            {
                return SweptDiskSolid(file, item, frame, scale, offset);
            }
            return null;
        }

        // A swept disk along a straight directrix, as a circular (or annular) profile extruded along the directrix.
        private static ExtrudedGeometry SweptDiskSolid(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity item, Frame frame, double scale, Vector3 offset)
        {
            // Argument 1 is the disk radius; a missing or non-positive radius cancels the
            // extrusion.
            double radius = (item.Arg(1)?.AsNumber).GetValueOrDefault();
            if (radius <= 0.0)
            {
                return null;
            }
            // Argument 0 is the directrix; only straight polylines and trimmed lines qualify, so
            // curved sweeps fall back.
            if (!TryStraightDirectrix(file, file.Follow(item.Arg(0)), out Vector3 start, out Vector3 end))
            {
                return null;
            }

            // End points are placed in file units; scaling and offset are applied once at the end.
            Vector3 origin = frame.Transform(start);
            Vector3 axis = frame.Transform(end) - origin;
            double length = axis.Length;
            if (length < 1e-9)
            {
                return null;
            }

            // A unit direction plus two perpendicular unit axes build the profile plane; yAxis =
            // direction × xAxis keeps the frame right-handed.
            Vector3 direction = axis * (1.0 / length);
            Vector3 xAxis = Normalized(OrthonormalPerpTo(direction));
            Vector3 yAxis = Cross(direction, xAxis);
            // A circle is held as two points across the diameter, in the same two-point form with
            // value 1.0 that CircleLoop uses for its half-circle arcs.
            var outer = new List<ProfileVertex> { new ProfileVertex(radius * scale, 0.0, 1.0), new ProfileVertex(-radius * scale, 0.0, 1.0) };
            var loops = new List<IReadOnlyList<ProfileVertex>> { outer };
            double? innerRadius = item.Arg(2)?.AsNumber;
            if (innerRadius.HasValue)
            {
                double inner = innerRadius.GetValueOrDefault();
                // A hollow disk (argument 2) adds an inner loop only when 0 < inner < radius, so a
                // zero or oversized inner radius yields a solid bar.
                if (inner > 0.0 && inner < radius)
                {
                    loops.Add(new List<ProfileVertex> { new ProfileVertex(inner * scale, 0.0, 1.0), new ProfileVertex(-inner * scale, 0.0, 1.0) });
                }
            }

            // Origin and extrusion length are both scaled here: a 5 m directrix with scale 1000
            // gives an extrusion vector 5000 long.
            return new ExtrudedGeometry(origin * scale - offset, xAxis, yAxis, direction * (length * scale), loops);
        }

        // End points of a directrix that is a straight polyline or a trimmed line.
        private static bool TryStraightDirectrix(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity curve, out Vector3 start, out Vector3 end)
        {
            start = Vector3.Zero;
            end = Vector3.Zero;
            if (curve == null)
            {
                return false;
            }

            // For a polyline only the first and last points define the axis; interior points only
            // have to lie on that line.
            if (curve.Type == IfcName.IfcPolyline)
            {
                Connectors.Ifc.IfcArg points = curve.Arg(0);
                if (points == null || points.Kind != Connectors.Ifc.IfcArg.K.List || points.Items.Count < 2)
                {
                    return false;
                }
                Vector3 first = CartesianPointOf(file, file.Follow(points.Items[0]));
                Vector3 last = CartesianPointOf(file, file.Follow(points.Items[points.Items.Count - 1]));
                Vector3 span = last - first;
                double length = span.Length;
                if (length < 1e-9)
                {
                    return false;
                }
                Vector3 direction = span * (1.0 / length);
                // Each interior point may deviate from the chord by 0.01% of its length plus 1e-6:
                // for a 10000-long polyline the allowance is about 1.000001.
                for (int i = 1; i < points.Items.Count - 1; i++)
                {
                    Vector3 relative = CartesianPointOf(file, file.Follow(points.Items[i])) - first;
                    Vector3 along = direction * Dot(relative, direction);
                    if ((relative - along).Length > length * 0.0001 + 1e-6)
                    {
                        return false;
                    }
                }
                start = first;
                end = last;
                return true;
            }

            // A trimmed line runs from the line's point plus trim-1 times the vector to the point
            // plus trim-2 times the vector. Example: point (0,0,0), direction (1,0,0), magnitude
            // 2, trims 0 and 5 give (0,0,0) to (10,0,0).
            if (curve.Type == IfcName.IfcTrimmedCurve)
            {
                var line = file.Follow(curve.Arg(0));
                if (line == null || line.Type != IfcName.IfcLine)
                {
                    return false;
                }
                double? trimStart = TrimParameter(curve.Arg(1));
                double? trimEnd = TrimParameter(curve.Arg(2));
                if (!trimStart.HasValue || !trimEnd.HasValue)
                {
                    return false;
                }
                Vector3 linePoint = CartesianPointOf(file, file.Follow(line.Arg(0)));
                var vector = file.Follow(line.Arg(1));
                if (vector == null)
                {
                    return false;
                }
                Vector3 orientation = Normalized(CoordinateOf(file, file.Follow(vector.Arg(0)), new Vector3(1, 0, 0)));
                // Vector argument 0 is the direction, normalised, and argument 1 the magnitude,
                // which defaults to 1 when missing.
                Vector3 step = orientation * (vector.Arg(1)?.AsNumber).GetValueOrDefault(1.0);
                start = linePoint + step * trimStart.Value;
                end = linePoint + step * trimEnd.Value;
                return (end - start).Length > 1e-9;
            }

            return false;
        }

        /// <summary>
        /// A trim argument may be a single value or a list of trimming selects; the first element
        /// with a numeric value is used, and an argument without one gives null.
        /// </summary>
        private static double? TrimParameter(Connectors.Ifc.IfcArg argument)
        {
            if (argument == null)
            {
                return null;
            }

            if (argument.Kind == Connectors.Ifc.IfcArg.K.List)
            {
                foreach (var element in argument.Items)
                {
                    double? value = element.AsNumber;
                    if (value.HasValue)
                    {
                        return value.GetValueOrDefault();
                    }
                }
                return null;
            }

            return argument.AsNumber;
        }

        private static ExtrudedGeometry ExtrudedAreaSolid(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity item, Frame frame, double scale, Vector3 offset)
        {
            // Loops come back already scaled, so only origin and depth are scaled below. At least
            // one outer loop of two or more vertices is needed, which admits two-point circles.
            List<IReadOnlyList<ProfileVertex>> loops = ProfileLoops(file, file.Follow(item.Arg(0)), scale);
            if (loops == null || loops.Count == 0 || loops[0].Count < 2)
            {
                return null;
            }

            // Argument 3 is the extrusion depth; a depth not above 1e-9 gives no solid.
            double depth = (item.Arg(3)?.AsNumber).GetValueOrDefault();
            if (depth <= 1e-9)
            {
                return null;
            }

            var position = file.Follow(item.Arg(1));
            Frame positionFrame = position != null ? Axis2Placement(file, position) : Frame.Identity();
            // The solid's own position (argument 1) is placed inside the product frame, parent
            // first, so the profile plane ends in world orientation.
            Frame solidFrame = frame.Compose(positionFrame);
            var directionEntity = file.Follow(item.Arg(2));
            // Argument 2 is the extrusion direction in the solid's position frame, +Z by default,
            // turned into world orientation by solidFrame.
            Vector3 direction = Normalized(solidFrame.TransformDirection(directionEntity != null
                ? CoordinateOf(file, directionEntity, new Vector3(0, 0, 1))
                : new Vector3(0, 0, 1)));
            if (direction.Length < 1e-9)
            {
                return null;
            }

            // Worked example: depth 3 with scale 1000 gives an extrusion vector 3000 long, and the
            // origin is scaled and shifted by the large-coordinate offset.
            Vector3 origin = solidFrame.Origin * scale - offset;
            Vector3 extrusion = direction * (depth * scale);
            return new ExtrudedGeometry(origin, Normalized(solidFrame.X), Normalized(solidFrame.Y), extrusion, loops);
        }

        // Outer loop first, then inner loops, in the profile's placed 2D coordinates.
        private static List<IReadOnlyList<ProfileVertex>> ProfileLoops(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity profile, double scale)
        {
            if (profile == null)
            {
                return null;
            }

            // Returns null for profile types not handled here; ExtrudedAreaSolid then returns null
            // and the product falls back. The rounded rectangle uses the same four-corner loop as
            // the plain rectangle.
            switch (profile.Type)
            {
                case IfcName.IfcRectangleProfileDef:
                case IfcName.IfcRoundedRectangleProfileDef:
                {
                    // Rectangle arguments: 2 position, 3 X dimension, 4 Y dimension, all scaled
                    // before the positivity check.
                    double width = (profile.Arg(3)?.AsNumber).GetValueOrDefault() * scale;
                    double height = (profile.Arg(4)?.AsNumber).GetValueOrDefault() * scale;
                    if (width <= 0.0 || height <= 0.0)
                    {
                        return null;
                    }
                    var placement = ProfilePlacement(file, file.Follow(profile.Arg(2)), scale);
                    return new List<IReadOnlyList<ProfileVertex>> { RectangleLoop(placement, width, height) };
                }
                case IfcName.IfcCircleProfileDef:
                {
                    double radius = (profile.Arg(3)?.AsNumber).GetValueOrDefault() * scale;
                    if (radius <= 0.0)
                    {
                        return null;
                    }
                    var placement = ProfilePlacement(file, file.Follow(profile.Arg(2)), scale);
                    return new List<IReadOnlyList<ProfileVertex>> { CircleLoop(placement, radius) };
                }
                case IfcName.IfcCircleHollowProfileDef:
                {
                    // Hollow circle: argument 3 radius, argument 4 wall thickness.
                    double radius = (profile.Arg(3)?.AsNumber).GetValueOrDefault() * scale;
                    double wall = (profile.Arg(4)?.AsNumber).GetValueOrDefault() * scale;
                    if (radius <= 0.0)
                    {
                        return null;
                    }
                    var placement = ProfilePlacement(file, file.Follow(profile.Arg(2)), scale);
                    var loops = new List<IReadOnlyList<ProfileVertex>> { CircleLoop(placement, radius) };
                    // An inner loop is added only for a positive wall thinner than the radius:
                    // radius 50, wall 5 gives an inner radius of 45.
                    if (wall > 0.0 && radius - wall > 0.0)
                    {
                        loops.Add(CircleLoop(placement, radius - wall));
                    }
                    return loops;
                }
                case IfcName.IfcRectangleHollowProfileDef:
                {
                    double width = (profile.Arg(3)?.AsNumber).GetValueOrDefault() * scale;
                    double height = (profile.Arg(4)?.AsNumber).GetValueOrDefault() * scale;
                    double wall = (profile.Arg(5)?.AsNumber).GetValueOrDefault() * scale;
                    if (width <= 0.0 || height <= 0.0)
                    {
                        return null;
                    }
                    var placement = ProfilePlacement(file, file.Follow(profile.Arg(2)), scale);
                    var loops = new List<IReadOnlyList<ProfileVertex>> { RectangleLoop(placement, width, height) };
                    // The inner rectangle shrinks by the wall on each side: 200 by 100 with wall
                    // 10 gives 180 by 80. A wall of half the smaller side or more leaves the
                    // profile solid.
                    if (wall > 0.0 && width - 2.0 * wall > 0.0 && height - 2.0 * wall > 0.0)
                    {
                        loops.Add(RectangleLoop(placement, width - 2.0 * wall, height - 2.0 * wall));
                    }
                    return loops;
                }
                case IfcName.IfcArbitraryClosedProfileDef:
                case IfcName.IfcArbitraryProfileDefWithVoids:
                {
                    // Argument 2 is the outer curve and argument 3 the list of inner curves; only
                    // polylines are read, and an outer loop below three points rejects the
                    // profile.
                    List<ProfileVertex> outer = PolylineLoop(file, file.Follow(profile.Arg(2)), scale);
                    if (outer == null || outer.Count < 3)
                    {
                        return null;
                    }
                    var loops = new List<IReadOnlyList<ProfileVertex>> { outer };
                    if (profile.Type == IfcName.IfcArbitraryProfileDefWithVoids)
                    {
                        Connectors.Ifc.IfcArg innerCurves = profile.Arg(3);
                        if (innerCurves != null && innerCurves.Kind == Connectors.Ifc.IfcArg.K.List)
                        {
                            foreach (var innerArg in innerCurves.Items)
                            {
                                // Void loops that are not polylines or have under three points are
                                // dropped one by one; the profile keeps its outer loop.
                                List<ProfileVertex> inner = PolylineLoop(file, file.Follow(innerArg), scale);
                                if (inner != null && inner.Count >= 3)
                                {
                                    loops.Add(inner);
                                }
                            }
                        }
                    }
                    return loops;
                }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Reads a polyline's 2D points, scaled, with third value 0, i.e. straight edges. Points
        /// without at least two coordinates are skipped.
        /// </summary>
        private static List<ProfileVertex> PolylineLoop(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity curve, double scale)
        {
            if (curve == null || curve.Type != IfcName.IfcPolyline)
            {
                return null;
            }

            Connectors.Ifc.IfcArg points = curve.Arg(0);
            if (points == null || points.Kind != Connectors.Ifc.IfcArg.K.List)
            {
                return null;
            }

            var vertices = new List<ProfileVertex>(points.Items.Count);
            foreach (var pointArgument in points.Items)
            {
                var point = file.Follow(pointArgument);
                if (point == null)
                {
                    continue;
                }
                Connectors.Ifc.IfcArg coords = point.Arg(0);
                if (coords != null && coords.Kind == Connectors.Ifc.IfcArg.K.List && coords.Items.Count >= 2)
                {
                    vertices.Add(new ProfileVertex(coords.Items[0].AsNumber.GetValueOrDefault() * scale, coords.Items[1].AsNumber.GetValueOrDefault() * scale, 0.0));
                }
            }

            // A closing point equal to the first is removed so the loop is not doubled: a square
            // written as five points becomes four.
            if (vertices.Count >= 2
                && Math.Abs(vertices[0].U - vertices[vertices.Count - 1].U) < 1e-9
                && Math.Abs(vertices[0].V - vertices[vertices.Count - 1].V) < 1e-9)
            {
                vertices.RemoveAt(vertices.Count - 1);
            }

            return vertices.Count < 3 ? null : vertices;
        }

        // 2D profile position: origin and the rotated X and Y axes.
        private static (double X, double Y, double XAxisX, double XAxisY, double YAxisX, double YAxisY) ProfilePlacement(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity placement, double scale)
        {
            // Without a placement the profile is centred on the origin with no rotation.
            double originX = 0.0;
            double originY = 0.0;
            double cos = 1.0;
            double sin = 0.0;
            if (placement != null)
            {
                // Placement argument 0 is the location point, whose argument 0 holds its
                // coordinates; argument 1 is the reference direction.
                Connectors.Ifc.IfcArg location = file.Follow(placement.Arg(0))?.Arg(0);
                if (location != null && location.Kind == Connectors.Ifc.IfcArg.K.List && location.Items.Count >= 2)
                {
                    originX = location.Items[0].AsNumber.GetValueOrDefault() * scale;
                    originY = location.Items[1].AsNumber.GetValueOrDefault() * scale;
                }
                Connectors.Ifc.IfcArg direction = file.Follow(placement.Arg(1))?.Arg(0);
                if (direction != null && direction.Kind == Connectors.Ifc.IfcArg.K.List && direction.Items.Count >= 2)
                {
                    // The direction is normalised into cos and sin: (0, 2) gives cos 0 and sin 1,
                    // a quarter turn, and a zero-length direction keeps no rotation.
                    double dx = direction.Items[0].AsNumber.GetValueOrDefault(1.0);
                    double dy = direction.Items[1].AsNumber.GetValueOrDefault();
                    double length = Math.Sqrt(dx * dx + dy * dy);
                    if (length > 1e-12)
                    {
                        cos = dx / length;
                        sin = dy / length;
                    }
                }
            }
            // The Y axis is the X axis turned a quarter counter-clockwise: for (cos, sin) = (0, 1)
            // the axes are (0, 1) and (-1, 0).
            return (originX, originY, cos, sin, -sin, cos);
        }

        private static List<ProfileVertex> RectangleLoop((double X, double Y, double XAxisX, double XAxisY, double YAxisX, double YAxisY) placement, double width, double height)
        {
            // Corners are centred on the placement origin and listed counter-clockwise in the
            // profile axes: width 200, height 100 gives (-100,-50), (100,-50), (100,50), (-100,50)
            // before rotation and shift.
            double halfWidth = width / 2.0;
            double halfHeight = height / 2.0;
            return new List<ProfileVertex> { Corner(-halfWidth, -halfHeight), Corner(halfWidth, -halfHeight), Corner(halfWidth, halfHeight), Corner(-halfWidth, halfHeight) };

            ProfileVertex Corner(double u, double v)
            {
                // Maps local (u, v) through the rotated axes and adds the origin; the third value
                // 0 marks a straight edge.
                return new ProfileVertex(placement.X + u * placement.XAxisX + v * placement.YAxisX, placement.Y + u * placement.XAxisY + v * placement.YAxisY, 0.0);
            }
        }

        // A circle as two half-circle arcs.
        private static List<ProfileVertex> CircleLoop((double X, double Y, double XAxisX, double XAxisY, double YAxisX, double YAxisY) placement, double radius)
        {
            // Two points at +radius and -radius on the profile X axis; with value 1.0 each one
            // starts a half-circle arc to the other.
            return new List<ProfileVertex> { ArcPoint(radius, 0.0), ArcPoint(-radius, 0.0) };

            ProfileVertex ArcPoint(double u, double v)
            {
                return new ProfileVertex(placement.X + u * placement.XAxisX + v * placement.YAxisX, placement.Y + u * placement.XAxisY + v * placement.YAxisY, 1.0);
            }
        }

        /// <summary>
        /// Counts an instance only when one was built, and reports success to the caller's fallback
        /// chain.
        /// </summary>
        private static bool TryMapItem(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity mappedItem, string sourceType, Frame localFrame, double scale, Vector3 offset, IfcImportOptions options, Dictionary<int, SolidGeometry> definitions, IfcImportResult result, out SolidGeometry solid)
        {
            solid = BuildMappedInstance(file, mappedItem, sourceType, localFrame, scale, offset, options, definitions, result);
            if (solid != null)
            {
                result.Instances++;
            }

            return solid != null;
        }

        // A single IfcMappedItem mapped to an instance of its source's block definition.
        private static InstanceGeometry BuildMappedInstance(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity mappedItem, string sourceType, Frame localFrame, double scale, Vector3 offset, IfcImportOptions options, Dictionary<int, SolidGeometry> definitions, IfcImportResult result)
        {
            // Argument 0 of the mapped item is its mapping source; the source's id is the cache
            // key, so every product mapping the same source shares one definition.
            Connectors.Ifc.IfcEntity mapSource = file.Follow(mappedItem.Arg(0));
            if (mapSource == null)
            {
                return null;
            }

            int key = mapSource.Id;
            // A definition is built once per source, at identity placement, and the result,
            // including null, is cached so failures are not retried for each product.
            if (!definitions.TryGetValue(key, out SolidGeometry definition))
            {
                Connectors.Ifc.IfcEntity mapped = file.Follow(mapSource.Arg(1));
                definition = mapped != null ? BuildBlockDefinition(file, mapped, scale, options) : null;
                definitions[key] = definition;
                if (definition != null)
                {
                    result.BlockDefinitions++;
                }
            }

            if (definition == null)
            {
                return null;
            }

            // The instance frame nests the product frame, the mapped item's transformation
            // operator (argument 1) and the source's mapping origin (argument 0), in that order.
            var outerTarget = file.Follow(mappedItem.Arg(1));
            Frame outer = outerTarget != null ? TransformationOperator(file, outerTarget) : Frame.Identity();
            var origin = file.Follow(mapSource.Arg(0));
            Frame inner = origin != null ? Axis2Placement(file, origin) : Frame.Identity();
            Frame world = localFrame.Compose(outer).Compose(inner);
            // The origin is scaled and shifted; the axes are not scaled, and may still carry a
            // transformation operator's scale factor.
            return new InstanceGeometry(definition, key, sourceType, world.Origin * scale - offset, world.X, world.Y, world.Z);
        }

        // All mapped items among the body items, when there are at least two and no other body items.
        private static List<Connectors.Ifc.IfcEntity> MappedItems(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity shapeRepresentation)
        {
            Connectors.Ifc.IfcArg representationArgument = shapeRepresentation.Arg(2);
            if (representationArgument == null || representationArgument.Kind != Connectors.Ifc.IfcArg.K.List)
            {
                return null;
            }

            var mapItems = new List<Connectors.Ifc.IfcEntity>();
            foreach (var representationArg in representationArgument.Items)
            {
                Connectors.Ifc.IfcArg itemArgument = file.Follow(representationArg)?.Arg(3);
                if (itemArgument == null || itemArgument.Kind != Connectors.Ifc.IfcArg.K.List)
                {
                    continue;
                }
                foreach (var itemArg in itemArgument.Items)
                {
                    var item = file.Follow(itemArg);
                    if (item == null)
                    {
                        continue;
                    }
                    if (item.Type == IfcName.IfcMappedItem)
                    {
                        mapItems.Add(item);
                    }
                    else if (IsBodyItemType(item.Type))
                    {
                        return null;
                    }
                }
            }
            // A lone mapped item is left to SingleMappedItem, so this path only handles two or
            // more; any other body item cancels it.
            return mapItems.Count >= 2 ? mapItems : null;
        }

        /// <summary>
        /// Builds each mapped item as a part placed in the product's local frame, then reuses or
        /// creates a composition definition keyed by the parts' references and frames, and places
        /// one instance at the product frame.
        /// </summary>
        private static bool TryMapSolidUnion(Connectors.Ifc.IfcFile file, List<Connectors.Ifc.IfcEntity> mapItems, string sourceType, Frame localFrame, double scale, Vector3 offset, IfcImportOptions options, Dictionary<int, SolidGeometry> definitions, Dictionary<string, int> compositions, IfcImportResult result, out SolidGeometry solid)
        {
            solid = null;
            var parts = new List<SolidGeometry>(mapItems.Count);
            var signature = new System.Text.StringBuilder();
            foreach (var mapItem in mapItems)
            {
                // Any unresolvable source, mapped representation or part makes the whole union
                // fail, so a product never gets a partial composition.
                Connectors.Ifc.IfcEntity reference = file.Follow(mapItem.Arg(0));
                Connectors.Ifc.IfcEntity mapped = file.Follow(reference?.Arg(1));
                if (reference == null || mapped == null)
                {
                    return false;
                }
                var outerTarget = file.Follow(mapItem.Arg(1));
                Frame outer = outerTarget != null ? TransformationOperator(file, outerTarget) : Frame.Identity();
                var innerOrigin = file.Follow(reference.Arg(0));
                Frame inner = innerOrigin != null ? Axis2Placement(file, innerOrigin) : Frame.Identity();
                // Parts carry only the transformation operator and mapping origin; the product
                // frame is applied once, by the instance.
                Frame composed = outer.Compose(inner);
                SolidGeometry part = BuildUnionPart(file, mapped, composed, scale, options);
                if (part == null)
                {
                    return false;
                }
                parts.Add(part);
                // Each part adds its source id, '@', its frame text and ';'. Products whose parts
                // use the same sources in the same relative frames produce the same string and
                // share one definition.
                signature.Append(reference.Id).Append('@').Append(FrameSignature(composed)).Append(';');
            }

            if (parts.Count == 0)
            {
                return false;
            }

            string compositionSignature = signature.ToString();
            if (!compositions.TryGetValue(compositionSignature, out int definitionKey))
            {
                // Composition keys are negative (the first -1, the second -2) so they never
                // collide with the positive entity ids in the same definitions dictionary.
                definitionKey = -(compositions.Count + 1);
                compositions[compositionSignature] = definitionKey;
                // A one-part composition keeps the part itself rather than wrapping it in a
                // compound.
                definitions[definitionKey] = parts.Count == 1 ? parts[0] : new CompoundGeometry(parts);
                result.BlockDefinitions++;
            }

            solid = new InstanceGeometry(definitions[definitionKey], definitionKey, sourceType, localFrame.Origin * scale - offset,
                localFrame.X, localFrame.Y, localFrame.Z);
            result.Instances++;
            return true;
        }

        // One part of a mapped union: an extrusion when the representation has a single body item, else deferred geometry.
        private static SolidGeometry BuildUnionPart(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity representation, Frame frame, double scale, IfcImportOptions options)
        {
            // Argument 3 is the representation's item list. A lone body item that extrudes becomes
            // an extrusion placed by frame, without offset because the instance handles it.
            Connectors.Ifc.IfcArg items = representation.Arg(3);
            if (items == null || items.Kind != Connectors.Ifc.IfcArg.K.List)
            {
                return null;
            }

            Connectors.Ifc.IfcEntity single = null;
            bool multiple = false;
            foreach (var itemArg in items.Items)
            {
                Connectors.Ifc.IfcEntity item = file.Follow(itemArg);
                if (item != null && IsBodyItemType(item.Type))
                {
                    if (single != null)
                    {
                        multiple = true;
                        break;
                    }
                    single = item;
                }
            }
            if (single != null && !multiple)
            {
                ExtrudedGeometry extruded = ExtrudedSolid(file, single, frame, scale, Vector3.Zero);
                if (extruded != null)
                {
                    return extruded;
                }
            }

            // Any other case, several body items or a lone item that will not extrude, becomes
            // deferred geometry of the whole representation placed by frame.
            return new IfcDeferredGeometry
            {
                File = file,
                RepresentationId = representation.Id,
                Placement = frame.ToPlacement(),
                Scale = scale,
                BaseOffset = Vector3.Zero
            };
        }

        /// <summary>
        /// Joins two formatted halves, origin plus X axis and then Y and Z axes, so frames that
        /// format equally give equal signatures.
        /// </summary>
        private static string FrameSignature(Frame frame)
        {
            return string.Format(FrameSignatureOriginFormat, new object[] { frame.Origin.X, frame.Origin.Y, frame.Origin.Z, frame.X.X, frame.X.Y, frame.X.Z })
                + string.Format(FrameSignatureAxesFormat, new object[] { frame.Y.X, frame.Y.Y, frame.Y.Z, frame.Z.X, frame.Z.Y, frame.Z.Z });
        }

        // A solid item shared by several products becomes one block definition, instanced per product.
        private static bool TryMapSharedItem(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity item, Connectors.Ifc.IfcEntity shapeRepresentation, string sourceType, Frame localFrame, double scale, Vector3 offset, IfcImportOptions options, Dictionary<int, SolidGeometry> definitions, IfcImportResult result, out SolidGeometry solid)
        {
            solid = null;
            // Without the representation holding the item there is nothing to build from.
            if (shapeRepresentation == null)
            {
                return false;
            }

            // Keyed by the shared item's id, so every product using that item reuses one
            // definition; failures are cached as null.
            int key = item.Id;
            if (!definitions.TryGetValue(key, out SolidGeometry definition))
            {
                definition = BuildBlockDefinition(file, shapeRepresentation, scale, options);
                definitions[key] = definition;
                if (definition != null)
                {
                    result.BlockDefinitions++;
                }
            }

            if (definition == null)
            {
                return false;
            }

            // The definition is built at identity, so the product frame alone places the instance.
            solid = new InstanceGeometry(definition, key, sourceType, localFrame.Origin * scale - offset, localFrame.X, localFrame.Y, localFrame.Z);
            result.Instances++;
            return true;
        }

        // A block definition in its own coordinates: an extrusion, deferred geometry, or a mesh of the representation.
        private static SolidGeometry BuildBlockDefinition(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity representation, double scale, IfcImportOptions options)
        {
            // Tries, in order, a lone extrudable body item, then deferred geometry when any item
            // is a deferrable solid, then a mesh of all items, all in the definition's own
            // coordinates.
            Connectors.Ifc.IfcArg items = representation.Arg(3);
            if (items == null || items.Kind != Connectors.Ifc.IfcArg.K.List)
            {
                return null;
            }

            Connectors.Ifc.IfcEntity single = null;
            bool multiple = false;
            foreach (var itemArg in items.Items)
            {
                Connectors.Ifc.IfcEntity item = file.Follow(itemArg);
                if (item != null && IsBodyItemType(item.Type))
                {
                    if (single != null)
                    {
                        multiple = true;
                        break;
                    }
                    single = item;
                }
            }
            if (!multiple && single != null)
            {
                // Identity frame and zero offset: instances supply the placement and the
                // large-coordinate offset.
                ExtrudedGeometry extruded = ExtrudedSolid(file, single, Frame.Identity(), scale, Vector3.Zero);
                if (extruded != null)
                {
                    return extruded;
                }
            }

            foreach (var itemArg in items.Items)
            {
                Connectors.Ifc.IfcEntity item = file.Follow(itemArg);
                // Any deferrable item defers the whole representation, including items that could
                // have been meshed.
                if (item != null && IsDeferrableSolid(file, item, 0))
                {
                    return new IfcDeferredGeometry
                    {
                        File = file,
                        RepresentationId = representation.Id,
                        Placement = IfcPlacement.Identity,
                        Scale = scale,
                        BaseOffset = Vector3.Zero
                    };
                }
            }

            var vertices = new List<Vector3>();
            var faces = new List<IReadOnlyList<int>>();
            var faceHoles = new Dictionary<int, IReadOnlyList<IReadOnlyList<int>>>();
            bool sawItem = false;
            bool everyTessellated = true;
            bool hasSurfaceModel = false;
            foreach (var itemArg in items.Items)
            {
                Connectors.Ifc.IfcEntity item = file.Follow(itemArg);
                if (item == null)
                {
                    continue;
                }
                sawItem = true;
                if (!IsTessellated(file, item, 0))
                {
                    everyTessellated = false;
                }
                if (!hasSurfaceModel && IsSurfaceModel(file, item, 0))
                {
                    hasSurfaceModel = true;
                }
                // Every item is meshed into the same vertex and face lists at identity placement;
                // mapped items bring their own transforms.
                AccumulateMesh(file, item, Frame.Identity(), vertices, faces, faceHoles, 0);
            }
            if (faces.Count == 0)
            {
                return null;
            }

            // Scale is applied after accumulation, since placements work in file units; a scale of
            // 1 skips the pass.
            if (Math.Abs(scale - 1.0) > 1e-12)
            {
                for (int i = 0; i < vertices.Count; i++)
                {
                    vertices[i] = vertices[i] * scale;
                }
            }
            IReadOnlyDictionary<int, IReadOnlyList<IReadOnlyList<int>>> holes = faceHoles.Count > 0 ? faceHoles : null;
            // Reads as (sawItem && everyTessellated) || hasSurfaceModel || too many faces, the
            // same rule the main loop uses for product meshes.
            if (sawItem && everyTessellated || hasSurfaceModel || faces.Count > options.MaxBrepFaces)
            {
                return new MeshGeometry(vertices, faces, holes);
            }
            return new PolyhedralBrepGeometry(vertices, faces, holes);
        }

        /// <summary>
        /// Meshes every item of every representation in the product placement and scales the
        /// vertices. It returns false when there are no faces; the out lists are set on every path,
        /// even when it fails.
        /// </summary>
        private static bool BuildMesh(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity representation, Frame placement, double scale,
            out List<Vector3> vertices, out List<IReadOnlyList<int>> faces, out Dictionary<int, IReadOnlyList<IReadOnlyList<int>>> faceHoles,
            out bool allTessellated, out bool hasSurfaceModel)
        {
            vertices = new List<Vector3>();
            faces = new List<IReadOnlyList<int>>();
            faceHoles = new Dictionary<int, IReadOnlyList<IReadOnlyList<int>>>();
            allTessellated = false;
            hasSurfaceModel = false;

            Connectors.Ifc.IfcArg representationArgument = representation.Arg(2);
            if (representationArgument == null || representationArgument.Kind != Connectors.Ifc.IfcArg.K.List)
            {
                return false;
            }

            bool sawItem = false;
            bool everyTessellated = true;
            foreach (var representationArg in representationArgument.Items)
            {
                var shape = file.Follow(representationArg);
                if (shape == null)
                {
                    continue;
                }
                Connectors.Ifc.IfcArg itemArgument = shape.Arg(3);
                if (itemArgument == null || itemArgument.Kind != Connectors.Ifc.IfcArg.K.List)
                {
                    continue;
                }
                foreach (var itemArg in itemArgument.Items)
                {
                    var item = file.Follow(itemArg);
                    // sawItem is set even for unresolvable items, and IsTessellated of null is
                    // false, so a broken reference prevents an all-tessellated result.
                    sawItem = true;
                    if (!IsTessellated(file, item, 0))
                    {
                        everyTessellated = false;
                    }
                    if (!hasSurfaceModel && IsSurfaceModel(file, item, 0))
                    {
                        hasSurfaceModel = true;
                    }
                    // All items share the lists, so faces from later items refer to vertices
                    // appended after earlier ones.
                    AccumulateMesh(file, item, placement, vertices, faces, faceHoles, 0);
                }
            }

            // allTessellated is set before the face check, though callers only read it when the
            // method returns true.
            allTessellated = sawItem && everyTessellated;
            if (faces.Count == 0)
            {
                return false;
            }

            if (Math.Abs(scale - 1.0) > 1e-12)
            {
                for (int i = 0; i < vertices.Count; i++)
                {
                    vertices[i] = vertices[i] * scale;
                }
            }
            return true;
        }

        // True for triangulated or polygonal face sets, also behind mapped items whose every item is one.
        private static bool IsTessellated(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity item, int depth)
        {
            if (item == null || depth > 20)
            {
                return false;
            }
            if (item.Type == IfcName.IfcTriangulatedFaceSet || item.Type == IfcName.IfcPolygonalFaceSet)
            {
                return true;
            }
            if (item.Type == IfcName.IfcMappedItem)
            {
                Connectors.Ifc.IfcArg mappedItems = file.Follow(file.Follow(item.Arg(0))?.Arg(1))?.Arg(3);
                // A mapped item counts as tessellated only when its representation has items and
                // each one, recursively, is a face set.
                if (mappedItems != null && mappedItems.Kind == Connectors.Ifc.IfcArg.K.List && mappedItems.Items.Count > 0)
                {
                    foreach (var mappedArg in mappedItems.Items)
                    {
                        if (!IsTessellated(file, file.Follow(mappedArg), depth + 1))
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        // True for surface models, also behind mapped items holding one.
        private static bool IsSurfaceModel(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity item, int depth)
        {
            if (item == null || depth > 20)
            {
                return false;
            }
            if (item.Type == IfcName.IfcFaceBasedSurfaceModel || item.Type == IfcName.IfcShellBasedSurfaceModel)
            {
                return true;
            }
            if (item.Type == IfcName.IfcMappedItem)
            {
                // Unlike IsTessellated, one surface-model child is enough to mark the mapped item.
                Connectors.Ifc.IfcArg mappedItems = file.Follow(file.Follow(item.Arg(0))?.Arg(1))?.Arg(3);
                if (mappedItems != null && mappedItems.Kind == Connectors.Ifc.IfcArg.K.List)
                {
                    foreach (var mappedArg in mappedItems.Items)
                    {
                        if (IsSurfaceModel(file, file.Follow(mappedArg), depth + 1))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private static void AccumulateMesh(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity item, Frame placement,
            List<Vector3> vertices, List<IReadOnlyList<int>> faces, Dictionary<int, IReadOnlyList<IReadOnlyList<int>>> faceHoles, int depth)
        {
            // The depth limit of 50 bounds recursion through mapped items that refer back to
            // themselves.
            if (item == null || depth > 50)
            {
                return;
            }

            switch (item.Type)
            {
                case IfcName.IfcFacetedBrep:
                case IfcName.IfcFacetedBrepWithVoids:
                    // Faceted B-reps mesh their outer shell (argument 0).
                    AccumulateFaceSet(file, file.Follow(item.Arg(0)), placement, vertices, faces, faceHoles);
                    return;
                case IfcName.IfcShellBasedSurfaceModel:
                    // Argument 0 lists the shells; each shell is read as a face set.
                    AccumulateShells(file, item.Arg(0), placement, vertices, faces, faceHoles);
                    return;
                case IfcName.IfcFaceBasedSurfaceModel:
                {
                    // Argument 0 lists connected face sets, each meshed with its own vertex
                    // deduplication.
                    Connectors.Ifc.IfcArg faceSets = item.Arg(0);
                    if (faceSets == null || faceSets.Kind != Connectors.Ifc.IfcArg.K.List)
                    {
                        return;
                    }
                    foreach (var faceSetArg in faceSets.Items)
                    {
                        AccumulateFaceSet(file, file.Follow(faceSetArg), placement, vertices, faces, faceHoles);
                    }
                    return;
                }
                case IfcName.IfcTriangulatedFaceSet:
                    AccumulateTriangleMesh(file, item, placement, vertices, faces);
                    return;
                case IfcName.IfcPolygonalFaceSet:
                    AccumulatePolygonalFaceSet(file, item, placement, vertices, faces);
                    return;
                case IfcName.IfcMappedItem:
                {
                    Connectors.Ifc.IfcEntity map = file.Follow(item.Arg(0));
                    if (map == null)
                    {
                        return;
                    }
                    Connectors.Ifc.IfcEntity target = file.Follow(item.Arg(1));
                    Frame targetFrame = target != null ? TransformationOperator(file, target) : Frame.Identity();
                    Connectors.Ifc.IfcEntity origin = file.Follow(map.Arg(0));
                    Frame originFrame = origin != null ? Axis2Placement(file, origin) : Frame.Identity();
                    Connectors.Ifc.IfcEntity mapped = file.Follow(map.Arg(1));
                    // Mapped geometry is placed by the current placement, then the item's
                    // operator, then the source's mapping origin, matching BuildMappedInstance.
                    Frame mappedPlacement = placement.Compose(targetFrame).Compose(originFrame);
                    if (mapped != null)
                    {
                        Connectors.Ifc.IfcArg mapItems = mapped.Arg(3);
                        if (mapItems != null && mapItems.Kind == Connectors.Ifc.IfcArg.K.List)
                        {
                            foreach (var childArgument in mapItems.Items)
                            {
                                AccumulateMesh(file, file.Follow(childArgument), mappedPlacement, vertices, faces, faceHoles, depth + 1);
                            }
                        }
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Each shell in the list is handed to AccumulateFaceSet; a missing or non-list argument
        /// adds nothing.
        /// </summary>
        private static void AccumulateShells(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcArg argument, Frame placement, List<Vector3> vertices,
            List<IReadOnlyList<int>> faces, Dictionary<int, IReadOnlyList<IReadOnlyList<int>>> faceHoles)
        {
            if (argument == null || argument.Kind != Connectors.Ifc.IfcArg.K.List)
            {
                return;
            }
            foreach (var item in argument.Items)
            {
                AccumulateFaceSet(file, file.Follow(item), placement, vertices, faces, faceHoles);
            }
        }

        /// <summary>
        /// Each face's bounds become an outer loop and hole loops of vertex indices. Vertices are
        /// shared within this face set by point entity id, so neighbouring faces reuse indices.
        /// </summary>
        private static void AccumulateFaceSet(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity faceSet, Frame placement, List<Vector3> vertices,
            List<IReadOnlyList<int>> faces, Dictionary<int, IReadOnlyList<IReadOnlyList<int>>> faceHoles)
        {
            if (faceSet == null)
            {
                return;
            }
            Connectors.Ifc.IfcArg faceArgument = faceSet.Arg(0);
            if (faceArgument == null || faceArgument.Kind != Connectors.Ifc.IfcArg.K.List)
            {
                return;
            }

            // Deduplication is per face set: the same point in another face set gets a second
            // vertex.
            var indexForPoint = new Dictionary<int, int>();
            foreach (var faceArg in faceArgument.Items)
            {
                Connectors.Ifc.IfcArg boundsArgument = file.Follow(faceArg)?.Arg(0);
                if (boundsArgument == null || boundsArgument.Kind != Connectors.Ifc.IfcArg.K.List)
                {
                    continue;
                }
                List<int> outer = null;
                List<List<int>> inner = null;
                foreach (var boundArg in boundsArgument.Items)
                {
                    var bound = file.Follow(boundArg);
                    if (bound == null)
                    {
                        continue;
                    }
                    // Only outer and plain face bounds with poly loops are read; other bound or
                    // loop types are skipped.
                    bool isOuter = bound.Type == IfcName.IfcFaceOuterBound;
                    if (!isOuter && bound.Type != IfcName.IfcFaceBound)
                    {
                        continue;
                    }
                    var loop = file.Follow(bound.Arg(0));
                    if (loop == null || loop.Type != IfcName.IfcPolyLoop)
                    {
                        continue;
                    }
                    // Only an explicit false orientation (StepFalse) reverses a loop; a missing
                    // flag or any other value keeps the stored order.
                    bool sameAsFile = !string.Equals(bound.Arg(1)?.AsText, StepFalse, StringComparison.OrdinalIgnoreCase);
                    Connectors.Ifc.IfcArg pointsArgument = loop.Arg(0);
                    if (pointsArgument == null || pointsArgument.Kind != Connectors.Ifc.IfcArg.K.List || pointsArgument.Items.Count < 3)
                    {
                        continue;
                    }
                    var loopOfVertices = new List<int>(pointsArgument.Items.Count);
                    foreach (var pointArg in pointsArgument.Items)
                    {
                        // Inline values are skipped; only references to point entities become
                        // vertices.
                        if (!pointArg.IsRef)
                        {
                            continue;
                        }
                        if (!indexForPoint.TryGetValue(pointArg.Ref, out int index))
                        {
                            index = vertices.Count;
                            // The point is placed into world coordinates once, when first seen;
                            // scaling happens later in the caller.
                            vertices.Add(placement.Transform(CartesianPointOf(file, file[pointArg.Ref])));
                            indexForPoint[pointArg.Ref] = index;
                        }
                        loopOfVertices.Add(index);
                    }
                    if (loopOfVertices.Count < 3)
                    {
                        continue;
                    }
                    if (!sameAsFile)
                    {
                        loopOfVertices.Reverse();
                    }
                    if (isOuter)
                    {
                        outer = loopOfVertices;
                    }
                    else
                    {
                        inner = inner ?? new List<List<int>>();
                        inner.Add(loopOfVertices);
                    }
                }
                // A face written with only plain bounds uses its first bound as the outline and
                // the rest as holes.
                if (outer == null && inner != null && inner.Count > 0)
                {
                    outer = inner[0];
                    inner.RemoveAt(0);
                }
                if (outer != null)
                {
                    int faceIndex = faces.Count;
                    faces.Add(outer);
                    if (inner != null && inner.Count > 0)
                    {
                        // Holes are keyed by the face's index in the shared face list, which must
                        // stay in step with the faces.Add above.
                        faceHoles[faceIndex] = inner.Select(h => (IReadOnlyList<int>)h).ToList();
                    }
                }
            }
        }

        private static void AccumulateTriangleMesh(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity set, Frame placement, List<Vector3> vertices, List<IReadOnlyList<int>> faces)
        {
            // Argument 0 is the coordinate list; the coordinates are appended even if no triangle
            // turns out valid.
            List<Vector3> coordinates = PointCoordinateList(file, file.Follow(set.Arg(0)), placement);
            if (coordinates.Count == 0)
            {
                return;
            }
            int baseIndex = vertices.Count;
            vertices.AddRange(coordinates);

            // Argument 3 holds one-based triangle indices and argument 4 an optional one-based
            // remap (PnIndex) into the coordinates.
            int[] coordinateIndex = OneBasedIndexList(set.Arg(4));
            Connectors.Ifc.IfcArg triangles = set.Arg(3);
            if (triangles == null || triangles.Kind != Connectors.Ifc.IfcArg.K.List)
            {
                return;
            }
            foreach (var tri in triangles.Items)
            {
                if (tri.Kind != Connectors.Ifc.IfcArg.K.List || tri.Items.Count < 3)
                {
                    continue;
                }
                var triangle = new int[3];
                bool valid = true;
                for (int i = 0; i < 3; i++)
                {
                    // Indices are truncated to int; a remap is applied only when the index is
                    // inside the remap list.
                    int oneBased = (int)tri.Items[i].AsNumber.GetValueOrDefault();
                    if (coordinateIndex != null && oneBased >= 1 && oneBased <= coordinateIndex.Length)
                    {
                        oneBased = coordinateIndex[oneBased - 1];
                    }
                    // One-based to absolute: with baseIndex 10, index 1 becomes vertex 10 and
                    // index 3 becomes 12.
                    int index = baseIndex + (oneBased - 1);
                    // An index outside this set's own vertices discards the whole triangle rather
                    // than linking to another set's vertices.
                    if (index < baseIndex || index >= vertices.Count)
                    {
                        valid = false;
                        break;
                    }
                    triangle[i] = index;
                }
                if (valid)
                {
                    faces.Add(triangle);
                }
            }
        }

        private static void AccumulatePolygonalFaceSet(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity set, Frame placement, List<Vector3> vertices, List<IReadOnlyList<int>> faces)
        {
            List<Vector3> coordinates = PointCoordinateList(file, file.Follow(set.Arg(0)), placement);
            if (coordinates.Count == 0)
            {
                return;
            }
            int baseIndex = vertices.Count;
            vertices.AddRange(coordinates);

            // Argument 2 lists face entities whose argument 0 is their one-based index list;
            // argument 3 is the optional remap.
            int[] coordinateIndex = OneBasedIndexList(set.Arg(3));
            Connectors.Ifc.IfcArg faceArgument = set.Arg(2);
            if (faceArgument == null || faceArgument.Kind != Connectors.Ifc.IfcArg.K.List)
            {
                return;
            }
            foreach (var faceArg in faceArgument.Items)
            {
                Connectors.Ifc.IfcArg indices = file.Follow(faceArg)?.Arg(0);
                if (indices == null || indices.Kind != Connectors.Ifc.IfcArg.K.List || indices.Items.Count < 3)
                {
                    continue;
                }
                var polygon = new List<int>(indices.Items.Count);
                foreach (var indexArg in indices.Items)
                {
                    int oneBased = (int)indexArg.AsNumber.GetValueOrDefault();
                    if (coordinateIndex != null && oneBased >= 1 && oneBased <= coordinateIndex.Length)
                    {
                        oneBased = coordinateIndex[oneBased - 1];
                    }
                    int index = baseIndex + (oneBased - 1);
                    // Unlike triangles, invalid indices are dropped one by one, and a face is kept
                    // while at least three remain.
                    if (index >= baseIndex && index < vertices.Count)
                    {
                        polygon.Add(index);
                    }
                }
                if (polygon.Count >= 3)
                {
                    faces.Add(polygon);
                }
            }
        }

        /// <summary>
        /// Reads argument 0 of a point list as rows of up to three numbers, missing ones as 0, each
        /// placed by the frame.
        /// </summary>
        private static List<Vector3> PointCoordinateList(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity list, Frame placement)
        {
            var vertices = new List<Vector3>();
            Connectors.Ifc.IfcArg coordinateArgument = list?.Arg(0);
            if (coordinateArgument == null || coordinateArgument.Kind != Connectors.Ifc.IfcArg.K.List)
            {
                return vertices;
            }
            foreach (var arg in coordinateArgument.Items)
            {
                if (arg.Kind != Connectors.Ifc.IfcArg.K.List)
                {
                    // A malformed row still adds a zero vertex so later one-based indices keep
                    // pointing at the right rows.
                    vertices.Add(Vector3.Zero);
                    continue;
                }
                vertices.Add(placement.Transform(new Vector3(arg.Items.Count > 0 ? arg.Items[0].AsNumber.GetValueOrDefault() : 0, arg.Items.Count > 1 ? arg.Items[1].AsNumber.GetValueOrDefault() : 0, arg.Items.Count > 2 ? arg.Items[2].AsNumber.GetValueOrDefault() : 0)));
            }
            return vertices;
        }

        private static int[] OneBasedIndexList(Connectors.Ifc.IfcArg argument)
        {
            // Null for a missing or empty list, which callers read as "use indices directly".
            if (argument == null || argument.Kind != Connectors.Ifc.IfcArg.K.List || argument.Items.Count == 0)
            {
                return null;
            }
            var indices = new int[argument.Items.Count];
            for (int i = 0; i < indices.Length; i++)
            {
                indices[i] = (int)argument.Items[i].AsNumber.GetValueOrDefault();
            }
            return indices;
        }

        // World frame of an object placement, following its chain of relative placements.
        private static Frame ResolvePlacement(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity placement, int depth)
        {
            // Null placements and chains deeper than 100 give identity, which ends cyclic
            // placement references.
            if (placement == null || depth > 100)
            {
                return Frame.Identity();
            }
            // A local placement composes its parent (argument 0, resolved recursively) with its
            // own relative placement (argument 1), parent first.
            if (placement.Type == IfcName.IfcLocalPlacement)
            {
                Connectors.Ifc.IfcEntity relativeTo = file.Follow(placement.Arg(0));
                Connectors.Ifc.IfcEntity relative = file.Follow(placement.Arg(1));
                Frame parent = relativeTo != null ? ResolvePlacement(file, relativeTo, depth + 1) : Frame.Identity();
                Frame local = relative != null ? Axis2Placement(file, relative) : Frame.Identity();
                return parent.Compose(local);
            }
            // Other placement types, such as grid placements, are treated as identity.
            if (placement.Type == IfcName.IfcAxis2Placement3D)
            {
                return Axis2Placement(file, placement);
            }
            return Frame.Identity();
        }

        private static Frame Axis2Placement(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity placement)
        {
            // Arguments: 0 location, 1 axis (Z, default +Z), 2 reference direction (X, default
            // +X).
            Vector3 origin = CartesianPointOf(file, file.Follow(placement.Arg(0)));
            Vector3 z = Normalized(CoordinateOf(file, file.Follow(placement.Arg(1)), new Vector3(0, 0, 1)));
            Vector3 x = CoordinateOf(file, file.Follow(placement.Arg(2)), new Vector3(1, 0, 0));
            // X is made perpendicular to Z: Z (0,0,1) and reference (1,0,1) give (1,0,1) minus
            // (0,0,1), i.e. (1,0,0).
            x = Normalized(x - z * Dot(x, z));
            if (x.Length < 1e-9)
            {
                // A reference direction parallel to Z leaves nothing after projection, so any
                // perpendicular is taken instead.
                x = OrthonormalPerpTo(z);
            }
            Vector3 y = Cross(z, x);
            return new Frame { Origin = origin, X = x, Y = y, Z = z };
        }

        private static Frame TransformationOperator(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity transformation)
        {
            // Operator arguments read: 0 first axis, 2 local origin, 3 scale, 4 third axis. The
            // second axis is derived below as a cross product.
            Vector3 firstAxis = CoordinateOf(file, file.Follow(transformation.Arg(0)), new Vector3(1, 0, 0));
            Vector3 normalAxis = Normalized(CoordinateOf(file, file.Follow(transformation.Arg(4)), new Vector3(0, 0, 1)));
            Vector3 origin = CartesianPointOf(file, file.Follow(transformation.Arg(2)));
            // A missing scale means 1. Scale multiplies all three axes, so scale 2 doubles every
            // distance from the origin in the mapped geometry.
            double scale = transformation.Arg(3)?.AsNumber ?? 1.0;
            firstAxis = Normalized(firstAxis - normalAxis * Dot(firstAxis, normalAxis));
            if (firstAxis.Length < 1e-9)
            {
                firstAxis = OrthonormalPerpTo(normalAxis);
            }
            Vector3 secondAxis = Cross(normalAxis, firstAxis);
            return new Frame { Origin = origin, X = firstAxis * scale, Y = secondAxis * scale, Z = normalAxis * scale };
        }

        /// <summary>
        /// Millimetres per file length unit: the first length unit found in a unit assignment wins,
        /// then any SI length unit in the file, then 1000 (metres).
        /// </summary>
        private static double LengthUnitToMillimetres(Connectors.Ifc.IfcFile file)
        {
            foreach (var assignment in file.OfTypes(new[] { IfcName.IfcUnitAssignment }))
            {
                Connectors.Ifc.IfcArg units = assignment.Arg(0);
                if (units == null || units.Kind != Connectors.Ifc.IfcArg.K.List)
                {
                    continue;
                }
                foreach (var unitArg in units.Items)
                {
                    double? scale = LengthUnitScale(file, file.Follow(unitArg), 0);
                    if (scale.HasValue)
                    {
                        return scale.Value;
                    }
                }
            }

            foreach (var unit in file.OfTypes(new[] { IfcName.IfcSiUnit }))
            {
                double? scale = SiLengthScaleToMillimetres(unit);
                if (scale.HasValue)
                {
                    return scale.Value;
                }
            }

            return 1000.0;
        }

        // Millimetres per length unit: an SI unit directly, or a conversion-based unit as its
        // conversion factor times the scale of the unit that factor is measured in.
        private static double? LengthUnitScale(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity unit, int depth)
        {
            // The depth limit of 10 ends chains of conversion units that refer to each other.
            if (unit == null || depth > 10)
            {
                return null;
            }

            if (unit.Type == IfcName.IfcSiUnit)
            {
                return SiLengthScaleToMillimetres(unit);
            }

            if (unit.Type == IfcName.IfcConversionBasedUnit || unit.Type == IfcName.IfcConversionBasedUnitWithOffset)
            {
                // Argument 1 is the unit type; non-length units are ignored.
                if (!string.Equals(unit.Arg(1)?.AsText, IfcName.IfcLengthUnit, StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
                Connectors.Ifc.IfcEntity factor = file.Follow(unit.Arg(3));
                if (factor == null)
                {
                    return null;
                }
                // Conversion factor: argument 0 is the value and argument 1 the unit it is
                // measured in. A value of 0.0254 measured in metres gives 0.0254 × 1000 = 25.4 mm
                // per unit.
                double multiplier = (factor.Arg(0)?.AsNumber).GetValueOrDefault(1.0);
                double? baseScale = LengthUnitScale(file, file.Follow(factor.Arg(1)), depth + 1);
                if (!baseScale.HasValue)
                {
                    return null;
                }
                return multiplier * baseScale.Value;
            }

            return null;
        }

        private static double? SiLengthScaleToMillimetres(Connectors.Ifc.IfcEntity unit)
        {
            // Returns null for any SI unit that is not a length, so callers keep searching.
            if (!string.Equals(unit.Arg(1)?.AsText, IfcName.IfcLengthUnit, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            double factor;
            // Argument 2 is the optional prefix, compared upper-cased; a missing or unrecognised
            // prefix means plain metres.
            string prefix = (unit.Arg(2)?.AsText ?? string.Empty).ToUpperInvariant();
            switch (prefix)
            {
                case "MILLI": factor = 0.001; break;
                case "CENTI": factor = 0.01; break;
                case IfcName.SiPrefixDeci: factor = 0.1; break;
                case IfcName.SiPrefixDeca: factor = 10.0; break;
                case IfcName.SiPrefixHecto: factor = 100.0; break;
                case "KILO": factor = 1000.0; break;
                case "MICRO": factor = 1e-6; break;
                default: factor = 1.0; break;
            }

            // Metres times prefix: MILLI gives 1000 × 0.001 = 1, KILO gives 1000000, and no prefix
            // gives 1000.
            return 1000.0 * factor;
        }

        private static Vector3 CartesianPointOf(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity point)
        {
            // Missing coordinates become 0, so a 2D point gets Z 0 and a missing point is the
            // origin.
            Connectors.Ifc.IfcArg e = point?.Arg(0);
            if (e == null || e.Kind != Connectors.Ifc.IfcArg.K.List)
            {
                return Vector3.Zero;
            }
            return new Vector3(e.Items.Count > 0 ? e.Items[0].AsNumber.GetValueOrDefault() : 0, e.Items.Count > 1 ? e.Items[1].AsNumber.GetValueOrDefault() : 0, e.Items.Count > 2 ? e.Items[2].AsNumber.GetValueOrDefault() : 0);
        }

        private static Vector3 CoordinateOf(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity vector, Vector3 fallback)
        {
            // Falls back for a missing direction and for one of near-zero length, so later
            // normalisation never divides by zero.
            Connectors.Ifc.IfcArg e = vector?.Arg(0);
            if (e == null || e.Kind != Connectors.Ifc.IfcArg.K.List)
            {
                return fallback;
            }
            var v = new Vector3(e.Items.Count > 0 ? e.Items[0].AsNumber.GetValueOrDefault() : 0, e.Items.Count > 1 ? e.Items[1].AsNumber.GetValueOrDefault() : 0, e.Items.Count > 2 ? e.Items[2].AsNumber.GetValueOrDefault() : 0);
            return v.Length < 1e-12 ? fallback : v;
        }

        private static double Dot(Vector3 a, Vector3 b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        private static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        private static Vector3 Normalized(Vector3 v)
        {
            double l = v.Length;
            // A near-zero vector is returned unchanged instead of becoming NaN.
            return l < 1e-12 ? v : v * (1.0 / l);
        }

        // A unit vector perpendicular to z.
        private static Vector3 OrthonormalPerpTo(Vector3 z)
        {
            // The helper axis is X unless Z is nearly along X, then Y. For Z = (0,0,1) the cross
            // product with (1,0,0) is (0,1,0).
            var guard = Math.Abs(z.X) < 0.9 ? new Vector3(1, 0, 0) : new Vector3(0, 1, 0);
            return Normalized(Cross(z, guard));
        }

        private static string FirstNonEmpty(params string[] options)
        {
            // Returns the first argument that is neither null nor empty, or an empty string, never
            // null.
            return options.FirstOrDefault(o => !string.IsNullOrEmpty(o)) ?? string.Empty;
        }

        // Entity type without its prefix, capitalised, e.g. a wall type becomes "Wall".
        private static string EntityTypeName(string ifcType)
        {
            // Three characters are cut after a case-insensitive prefix match; the rest is
            // capitalised and lower-cased, and an empty rest returns the type unchanged.
            string t = ifcType.StartsWith(IfcName.IfcPrefix, StringComparison.OrdinalIgnoreCase) ? ifcType.Substring(3) : ifcType;
            return t.Length == 0 ? ifcType : char.ToUpperInvariant(t[0]) + t.Substring(1).ToLowerInvariant();
        }

        private static Valdelio.Core.Sections.CrossSection ProductSection(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity entity, Connectors.Ifc.IfcEntity representation, double scale, Dictionary<int, int> sectionMap)
        {
            // The profile actually swept by the product's geometry wins; the material profile
            // association is used only when no swept profile is found.
            Connectors.Ifc.IfcEntity resolvedProfile = ResolveRepresentationProfile(file, representation, 0);
            if (resolvedProfile == null && sectionMap.TryGetValue(entity.Id, out int sectionId))
            {
                resolvedProfile = file[sectionId];
            }
            if (resolvedProfile == null)
            {
                return null;
            }

            return ToSection(file, resolvedProfile, scale);
        }

        // Profile assigned to each product through its material profile association.
        private static Dictionary<int, int> BuildSectionMap(Connectors.Ifc.IfcFile file)
        {
            var productToProfile = new Dictionary<int, int>();
            // IfcRelAssociatesMaterial argument 4 lists the related objects and argument 5 the
            // relating material. A later relation for the same product overwrites an earlier one.
            foreach (var associates in file.OfTypes(new[] { IfcName.IfcRelAssociatesMaterial }))
            {
                Connectors.Ifc.IfcEntity profile = ProfileOfMaterial(file, file.Follow(associates.Arg(5)), 0);
                Connectors.Ifc.IfcArg related = associates.Arg(4);
                if (profile == null || related == null || related.Kind != Connectors.Ifc.IfcArg.K.List)
                {
                    continue;
                }
                foreach (var objectArg in related.Items)
                {
                    if (objectArg.IsRef)
                    {
                        productToProfile[objectArg.Ref] = profile.Id;
                    }
                }
            }
            return productToProfile;
        }

        // The first swept profile found among the body items, also through booleans and mapped items.
        private static Connectors.Ifc.IfcEntity ResolveRepresentationProfile(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity representation, int depth)
        {
            // Returns the first profile found in file order across all representations and items.
            Connectors.Ifc.IfcArg representationArgument = representation?.Arg(2);
            if (representationArgument == null || representationArgument.Kind != Connectors.Ifc.IfcArg.K.List)
            {
                return null;
            }
            foreach (var representationArg in representationArgument.Items)
            {
                Connectors.Ifc.IfcArg itemArgument = file.Follow(representationArg)?.Arg(3);
                if (itemArgument == null || itemArgument.Kind != Connectors.Ifc.IfcArg.K.List)
                {
                    continue;
                }
                foreach (var itemArg in itemArgument.Items)
                {
                    Connectors.Ifc.IfcEntity profile = ProfileOfItem(file, file.Follow(itemArg), 0);
                    if (profile != null)
                    {
                        return profile;
                    }
                }
            }
            return null;
        }

        private static Connectors.Ifc.IfcEntity ProfileOfItem(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity item, int depth)
        {
            if (item == null || depth > 20)
            {
                return null;
            }

            // Swept solids keep the profile in argument 0; booleans are searched through their
            // first operand (argument 1); mapped items through their representation's items.
            switch (item.Type)
            {
                case IfcName.IfcExtrudedAreaSolid:
                case IfcName.IfcRevolvedAreaSolid:
                case IfcName.IfcSurfaceCurveSweptAreaSolid:
                case IfcName.IfcFixedReferenceSweptAreaSolid:
                    return file.Follow(item.Arg(0));
                case IfcName.IfcBooleanResult:
                case IfcName.IfcBooleanClippingResult:
                    return ProfileOfItem(file, file.Follow(item.Arg(1)), depth + 1);
                case IfcName.IfcMappedItem:
                {
                    Connectors.Ifc.IfcArg mappedItems = file.Follow(file.Follow(item.Arg(0))?.Arg(1))?.Arg(3);
                    if (mappedItems != null && mappedItems.Kind == Connectors.Ifc.IfcArg.K.List)
                    {
                        foreach (var mappedArg in mappedItems.Items)
                        {
                            Connectors.Ifc.IfcEntity resolved = ProfileOfItem(file, file.Follow(mappedArg), depth + 1);
                            if (resolved != null)
                            {
                                return resolved;
                            }
                        }
                    }
                    return null;
                }
            }
            return null;
        }

        private static Connectors.Ifc.IfcEntity ProfileOfMaterial(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity definition, int depth)
        {
            if (definition == null || depth > 10)
            {
                return null;
            }
            // A material profile holds its profile in argument 3; a usage points to its set
            // (argument 0); a set uses only its first profile (argument 2).
            switch (definition.Type)
            {
                case IfcName.IfcMaterialProfile:
                    return file.Follow(definition.Arg(3));
                case IfcName.IfcMaterialProfileSetUsage:
                    return ProfileOfMaterial(file, file.Follow(definition.Arg(0)), depth + 1);
                case IfcName.IfcMaterialProfileSet:
                    Connectors.Ifc.IfcArg profilesArgument = definition.Arg(2);
                    if (profilesArgument != null && profilesArgument.Kind == Connectors.Ifc.IfcArg.K.List && profilesArgument.Items.Count > 0)
                    {
                        return ProfileOfMaterial(file, file.Follow(profilesArgument.Items[0]), depth + 1);
                    }
                    return null;
            }
            return null;
        }

        private static Valdelio.Core.Sections.CrossSection ToSection(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity profile, double scale)
        {
            string name = profile.Arg(1)?.AsText ?? string.Empty;
            // Scales numeric argument i by the section scale; a missing value becomes 0.
            double L(int i)
            {
                double? v = profile.Arg(i)?.AsNumber;
                return v.GetValueOrDefault() * scale;
            }

            // Each case passes profile arguments by position, and the order differs per type: the
            // I-shape passes argument 4 before 3, while the T, channel and angle cases start with
            // argument 3.
            switch (profile.Type)
            {
                case IfcName.IfcIShapeProfileDef:
                    return new Valdelio.Core.Sections.ISection(name, L(4), L(3), L(5), L(6));
                case IfcName.IfcTShapeProfileDef:
                    return new Valdelio.Core.Sections.TSection(name, L(3), L(4), L(5), L(6));
                case IfcName.IfcUShapeProfileDef:
                case IfcName.IfcCShapeProfileDef:
                    return new Valdelio.Core.Sections.ChannelSection(name, L(3), L(4), L(5), L(6));
                case IfcName.IfcCircleProfileDef:
                    // Circle profiles store a radius (argument 3), so the section receives twice
                    // that: radius 50 gives diameter 100.
                    return new Valdelio.Core.Sections.SolidCircleSection(name, 2.0 * L(3));
                case IfcName.IfcLShapeProfileDef:
                    // Argument 4 (width) is optional; without it the angle has equal legs.
                    double? width = profile.Arg(4)?.AsNumber;
                    bool unequalAngle = width.HasValue;
                    // Equal legs reuse argument 3 for both legs: depth 80 with no width gives an
                    // 80 × 80 angle.
                    return new Valdelio.Core.Sections.AngleSection(name, L(3), unequalAngle ? L(4) : L(3), L(5));
                case IfcName.IfcRectangleProfileDef:
                    return new Valdelio.Core.Sections.SolidRectangleSection(name, L(4), L(3));
                case IfcName.IfcRectangleHollowProfileDef:
                    // The wall thickness (argument 5) is passed for both wall positions.
                    return new Valdelio.Core.Sections.HollowRectangleSection(name, L(4), L(3), L(5), L(5));
                case IfcName.IfcCircleHollowProfileDef:
                    return new Valdelio.Core.Sections.HollowCircleSection(name, 2.0 * L(3), L(4));
                case IfcName.IfcArbitraryOpenProfileDef:
                case IfcName.IfcArbitraryProfileDefWithVoids:
                case IfcName.IfcArbitraryClosedProfileDef:
                    // A profile without analytic dimensions carries its boundary polygon in model units.
                    return new Valdelio.Core.Sections.GenericSection(name, ClosedPolygon(file, file.Follow(profile.Arg(2)), scale));
            }

            // An unhandled type keeps its name as a section with no geometry; with no name there
            // is no section at all.
            if (!string.IsNullOrEmpty(name))
            {
                return new Valdelio.Core.Sections.GenericSection(name, null);
            }
            return null;
        }

        // Boundary points of a polyline or an indexed poly curve, scaled to model units.
        private static List<(double X, double Y)> ClosedPolygon(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity curve, double scale)
        {
            // Returns an empty list for a null curve or an unhandled curve type; a closing
            // duplicate point is kept.
            var points = new List<(double X, double Y)>();
            if (curve == null)
            {
                return points;
            }
            if (curve.Type == IfcName.IfcPolyline)
            {
                Connectors.Ifc.IfcArg polylineArgument = curve.Arg(0);
                if (polylineArgument != null && polylineArgument.Kind == Connectors.Ifc.IfcArg.K.List)
                {
                    foreach (var arg in polylineArgument.Items)
                    {
                        Connectors.Ifc.IfcArg coordinates = file.Follow(arg)?.Arg(0);
                        if (coordinates != null && coordinates.Kind == Connectors.Ifc.IfcArg.K.List && coordinates.Items.Count >= 2)
                        {
                            points.Add((coordinates.Items[0].AsNumber.GetValueOrDefault() * scale, coordinates.Items[1].AsNumber.GetValueOrDefault() * scale));
                        }
                    }
                }
            }
            else if (curve.Type == IfcName.IfcIndexedPolyCurve)
            {
                // Indexed poly curve: argument 0 refers to a point list whose argument 0 holds the
                // coordinates, read in stored order.
                Connectors.Ifc.IfcArg coordinateList = file.Follow(curve.Arg(0))?.Arg(0);
                if (coordinateList != null && coordinateList.Kind == Connectors.Ifc.IfcArg.K.List)
                {
                    foreach (var arg in coordinateList.Items)
                    {
                        if (arg.Kind == Connectors.Ifc.IfcArg.K.List && arg.Items.Count >= 2)
                        {
                            points.Add((arg.Items[0].AsNumber.GetValueOrDefault() * scale, arg.Items[1].AsNumber.GetValueOrDefault() * scale));
                        }
                    }
                }
            }
            return points;
        }

        private static Dictionary<int, List<string>> BuildCategoryMap(Connectors.Ifc.IfcFile file)
        {
            // Nest relations map each nested child to its host: argument 4 is the parent and
            // argument 5 the children.
            var hostToParent = new Dictionary<int, int>();
            foreach (var assoc in file.OfTypes(new[] { IfcName.IfcRelNests }))
            {
                int? parent = assoc.Arg(4)?.AsRef;
                Connectors.Ifc.IfcArg children = assoc.Arg(5);
                if (parent.HasValue && children != null && children.Kind == Connectors.Ifc.IfcArg.K.List)
                {
                    foreach (var child in children.Items)
                    {
                        if (child.IsRef)
                        {
                            hostToParent[child.Ref] = parent.Value;
                        }
                    }
                }
            }

            // Containment relations map each element (argument 4) to its spatial container
            // (argument 5). A later relation overwrites an earlier one.
            var childToContainer = new Dictionary<int, int>();
            foreach (var rel in file.OfTypes(new[] { IfcName.IfcRelContainedInSpatialStructure }))
            {
                Connectors.Ifc.IfcArg elements = rel.Arg(4);
                int? container = rel.Arg(5)?.AsRef;
                if (elements != null && container.HasValue && elements.Kind == Connectors.Ifc.IfcArg.K.List)
                {
                    foreach (var element in elements.Items)
                    {
                        if (element.IsRef)
                        {
                            childToContainer[element.Ref] = container.Value;
                        }
                    }
                }
            }

            var result = new Dictionary<int, List<string>>();
            // Every contained element gets an entry, even an empty chain; hosts known only from
            // nesting get one only when their chain is not empty.
            foreach (int memberId in childToContainer.Keys)
            {
                result[memberId] = ContainerNames(file, memberId, hostToParent, childToContainer);
            }
            foreach (int hostId in hostToParent.Keys)
            {
                if (!result.ContainsKey(hostId))
                {
                    List<string> chain = ContainerNames(file, hostId, hostToParent, childToContainer);
                    if (chain.Count > 0)
                    {
                        result[hostId] = chain;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Walks up from start, preferring a nesting parent over a spatial container at each step,
        /// collects labels and returns them outermost first.
        /// </summary>
        private static List<string> ContainerNames(Connectors.Ifc.IfcFile file, int start, Dictionary<int, int> hostToParent, Dictionary<int, int> childToContainer)
        {
            var names = new List<string>();
            var visited = new HashSet<int> { start };
            int current = start;
            while (true)
            {
                int parent;
                // Parsed as (no parent in either map) || (parent already visited), so the walk
                // stops at the top or on a cycle.
                if (!hostToParent.TryGetValue(current, out parent) && !childToContainer.TryGetValue(current, out parent) || !visited.Add(parent))
                {
                    break;
                }
                Connectors.Ifc.IfcEntity entity = file[parent];
                // The project itself is left out, and entities that are missing or have no label
                // are skipped while the walk goes on above them.
                if (entity != null && !string.Equals(entity.Type, IfcName.IfcProject, StringComparison.OrdinalIgnoreCase))
                {
                    string label = ContainerLabel(entity);
                    if (!string.IsNullOrEmpty(label))
                    {
                        names.Add(label);
                    }
                }

                current = parent;
            }

            // Labels are gathered innermost first, so reversing puts the outermost container
            // first: a part nested in a host inside storey S yields [S's label, the host's label].
            names.Reverse();
            return names;
        }

        private static string ContainerLabel(Connectors.Ifc.IfcEntity entity)
        {
            string label;
            // Spatial and assembly types get fixed labels; other types use their capitalised type
            // name.
            switch (entity.Type.ToUpperInvariant())
            {
                case IfcName.IfcBuildingStorey: label = StoreyLabel; break;
                case IfcName.IfcBuilding: label = BuildingLabel; break;
                case IfcName.IfcSite: label = SiteLabel; break;
                case IfcName.IfcFacility: label = FacilityLabel; break;
                case IfcName.IfcFacilityPart: label = FacilityPartLabel; break;
                case IfcName.IfcElementAssembly: label = AssemblyLabel; break;
                default: label = EntityTypeName(entity.Type); break;
            }

            string name = entity.Arg(2)?.AsText;
            // The container's Name (argument 2) follows the label after LabelSeparator when
            // present.
            return !string.IsNullOrEmpty(name) ? label + LabelSeparator + name : label;
        }

        private static Dictionary<int, RgbColor> BuildColorMap(Connectors.Ifc.IfcFile file)
        {
            var colorMap = new Dictionary<int, RgbColor>();
            // Styled item argument 0 is the styled geometry item and argument 1 its styles. The
            // first colour found for an item is kept and later styles are ignored.
            foreach (var styled in file.OfTypes(new[] { IfcName.IfcStyledItem }))
            {
                int? referent = styled.Arg(0)?.AsRef;
                RgbColor? color = StyleColor(file, styled.Arg(1), 0);
                if (referent.HasValue && color.HasValue && !colorMap.ContainsKey(referent.Value))
                {
                    colorMap[referent.Value] = color.Value;
                }
            }

            return colorMap;
        }

        /// <summary>
        /// Lists are searched depth-first and the first colour found wins; plain values give null.
        /// </summary>
        private static RgbColor? StyleColor(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcArg argument, int depth)
        {
            if (argument == null || depth > 10)
            {
                return null;
            }

            if (argument.Kind == Connectors.Ifc.IfcArg.K.List)
            {
                foreach (var element in argument.Items)
                {
                    RgbColor? color = StyleColor(file, element, depth + 1);
                    if (color.HasValue)
                    {
                        return color;
                    }
                }
                return null;
            }

            if (!argument.IsRef)
            {
                return null;
            }

            return StyleEntityColor(file, file.Follow(argument), depth + 1);
        }

        private static RgbColor? StyleEntityColor(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity style, int depth)
        {
            if (style == null || depth > 10)
            {
                return null;
            }

            // Assignments search their styles (argument 0); surface styles search their elements
            // (argument 2); shading and rendering take the colour (argument 0) and transparency
            // (argument 1).
            switch (style.Type)
            {
                case IfcName.IfcPresentationStyleAssignment:
                    return StyleColor(file, style.Arg(0), depth + 1);

                case IfcName.IfcSurfaceStyle:
                    return StyleColor(file, style.Arg(2), depth + 1);

                case IfcName.IfcSurfaceStyleShading:
                case IfcName.IfcSurfaceStyleRendering:
                    Connectors.Ifc.IfcEntity colour = file.Follow(style.Arg(0));
                    if (colour == null || colour.Type != IfcName.IfcColourRgb)
                    {
                        return null;
                    }
                    // Colour RGB arguments 1 to 3 are red, green and blue, each in 0 to 1.
                    byte red = ColourChannel(colour.Arg(1)?.AsNumber);
                    byte green = ColourChannel(colour.Arg(2)?.AsNumber);
                    byte blue = ColourChannel(colour.Arg(3)?.AsNumber);
                    byte alpha = 255;
                    double? transparency = style.Arg(1)?.AsNumber;
                    if (transparency.HasValue)
                    {
                        // Alpha is one minus transparency: 0.25 gives 0.75 × 255 = 191.25, rounded
                        // to 191.
                        alpha = ColourChannel(1.0 - transparency.Value);
                    }
                    return new RgbColor(red, green, blue, alpha);
            }

            return null;
        }

        private static byte ColourChannel(double? value)
        {
            // Clamps into 0 to 1 before scaling; Math.Round rounds halves to even, so 0.5 gives
            // 127.5, which rounds to 128.
            double v = value.GetValueOrDefault();
            if (v < 0.0)
            {
                v = 0.0;
            }
            if (v > 1.0)
            {
                v = 1.0;
            }
            return (byte)Math.Round(v * 255.0);
        }

        private static RgbColor? FindColor(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity productShape, Dictionary<int, RgbColor> colorMap)
        {
            // With no styled items there is nothing to find, so the representation is not walked.
            if (colorMap.Count == 0)
            {
                return null;
            }

            Connectors.Ifc.IfcArg itemArgument = productShape.Arg(2);
            if (itemArgument != null && itemArgument.Kind == Connectors.Ifc.IfcArg.K.List)
            {
                foreach (var repArg in itemArgument.Items)
                {
                    Connectors.Ifc.IfcArg reprItemsArgument = file.Follow(repArg)?.Arg(3);
                    if (reprItemsArgument != null && reprItemsArgument.Kind == Connectors.Ifc.IfcArg.K.List)
                    {
                        foreach (var itemArg in reprItemsArgument.Items)
                        {
                            RgbColor? color = ItemColor(file, file.Follow(itemArg), colorMap, 0);
                            if (color.HasValue)
                            {
                                return color;
                            }
                        }
                    }
                }
            }

            return null;
        }

        private static RgbColor? ItemColor(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity item, Dictionary<int, RgbColor> colorMap, int depth)
        {
            if (item == null || depth > 20)
            {
                return null;
            }

            // A style on the item itself wins over styles inside it.
            if (colorMap.TryGetValue(item.Id, out RgbColor color))
            {
                return color;
            }

            if (item.Type == IfcName.IfcMappedItem)
            {
                Connectors.Ifc.IfcArg reprItemsArgument = file.Follow(file.Follow(item.Arg(0))?.Arg(1))?.Arg(3);
                if (reprItemsArgument != null && reprItemsArgument.Kind == Connectors.Ifc.IfcArg.K.List)
                {
                    foreach (var innerArg in reprItemsArgument.Items)
                    {
                        RgbColor? innerColor = ItemColor(file, file.Follow(innerArg), colorMap, depth + 1);
                        if (innerColor.HasValue)
                        {
                            return innerColor;
                        }
                    }
                }

                return null;
            }

            // Booleans take the colour of their first operand, recursively.
            if (item.Type == IfcName.IfcBooleanResult || item.Type == IfcName.IfcBooleanClippingResult)
            {
                return ItemColor(file, file.Follow(item.Arg(1)), colorMap, depth + 1);
            }

            return null;
        }

        // Material assigned to each product through its material association.
        private static Dictionary<int, int> BuildMaterialMap(Connectors.Ifc.IfcFile file)
        {
            var productToMaterial = new Dictionary<int, int>();
            // Same relation as the section map, keeping the first material behind argument 5; a
            // later relation for the same product overwrites an earlier one.
            foreach (var associates in file.OfTypes(new[] { IfcName.IfcRelAssociatesMaterial }))
            {
                Connectors.Ifc.IfcArg related = associates.Arg(4);
                Connectors.Ifc.IfcEntity material = MaterialOf(file, file.Follow(associates.Arg(5)), 0);
                if (related != null && related.Kind == Connectors.Ifc.IfcArg.K.List && material != null)
                {
                    foreach (var objectArg in related.Items)
                    {
                        if (objectArg.IsRef)
                        {
                            productToMaterial[objectArg.Ref] = material.Id;
                        }
                    }
                }
            }
            return productToMaterial;
        }

        // The first material behind a material definition (layer, profile, constituent or one of their sets).
        private static Connectors.Ifc.IfcEntity MaterialOf(Connectors.Ifc.IfcFile file, Connectors.Ifc.IfcEntity definition, int depth)
        {
            if (definition == null || depth > 20)
            {
                return null;
            }

            switch (definition.Type)
            {
                // Layers and usages point to their material or set in argument 0; material
                // profiles and constituents hold the material in argument 2.
                case IfcName.IfcMaterial:
                    return definition;
                case IfcName.IfcMaterialLayer:
                case IfcName.IfcMaterialLayerSetUsage:
                case IfcName.IfcMaterialProfileSetUsage:
                    return MaterialOf(file, file.Follow(definition.Arg(0)), depth + 1);
                case IfcName.IfcMaterialProfile:
                    return MaterialOf(file, file.Follow(definition.Arg(2)), depth + 1);
                case IfcName.IfcMaterialConstituent:
                    return MaterialOf(file, file.Follow(definition.Arg(2)), depth + 1);
                case IfcName.IfcMaterialList:
                case IfcName.IfcMaterialLayerSet:
                case IfcName.IfcMaterialProfileSet:
                case IfcName.IfcMaterialConstituentSet:
                    // Sets keep members in argument 0 (lists, layer sets) or argument 2 (profile
                    // and constituent sets); the first non-empty list is used and only its first
                    // member.
                    foreach (int index in new[] { 0, 2 })
                    {
                        Connectors.Ifc.IfcArg members = definition.Arg(index);
                        if (members != null && members.Kind == Connectors.Ifc.IfcArg.K.List && members.Items.Count > 0)
                        {
                            return MaterialOf(file, file.Follow(members.Items[0]), depth + 1);
                        }
                    }
                    return null;
            }

            return null;
        }

        // Elastic modulus, Poisson ratio and density per material, from mechanical, general and named material properties.
        private static Dictionary<int, (double? ElasticModulus, double? PoissonRatio, double? Density)> BuildMaterialPropertyMap(Connectors.Ifc.IfcFile file)
        {
            var properties = new Dictionary<int, (double? ElasticModulus, double? PoissonRatio, double? Density)>();

            // Mechanical properties supply Young's modulus (argument 2) and Poisson ratio
            // (argument 4) for the material in argument 0.
            foreach (var mechanical in file.OfTypes(new[] { IfcName.IfcMechanicalMaterialProperties }))
            {
                Merge(mechanical.Arg(0)?.AsRef, mechanical.Arg(2)?.AsNumber, mechanical.Arg(4)?.AsNumber, null);
            }

            foreach (var general in file.OfTypes(new[] { IfcName.IfcGeneralMaterialProperties }))
            {
                // General properties supply only mass density (argument 3).
                Merge(general.Arg(0)?.AsRef, null, null, general.Arg(3)?.AsNumber);
            }

            // Named property sets (argument 2) for a material (argument 3) are matched by keyword
            // within each property name; the value comes from property argument 2.
            foreach (var named in file.OfTypes(new[] { IfcName.IfcMaterialProperties }))
            {
                int? materialId = named.Arg(3)?.AsRef;
                Connectors.Ifc.IfcArg values = named.Arg(2);
                if (!materialId.HasValue || values == null || values.Kind != Connectors.Ifc.IfcArg.K.List)
                {
                    continue;
                }

                double? elasticModulus = null;
                double? poissonRatio = null;
                double? density = null;
                foreach (var valueArg in values.Items)
                {
                    Connectors.Ifc.IfcEntity property = file.Follow(valueArg);
                    string propertyName = property?.Arg(0)?.AsText;
                    double? value = property == null ? null : property.Arg(2)?.AsNumber;
                    if (propertyName == null || !value.HasValue)
                    {
                        continue;
                    }
                    // The first matching keyword decides, so a name containing both the elasticity
                    // and density keywords counts as elastic modulus.
                    if (propertyName.IndexOf(ElasticModulusKeyword, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        elasticModulus = value;
                    }
                    else if (propertyName.IndexOf(PoissonRatioKeyword, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        poissonRatio = value;
                    }
                    else if (propertyName.IndexOf(DensityKeyword, StringComparison.OrdinalIgnoreCase) >= 0
                        || propertyName.IndexOf(MassDensityKeyword, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        density = value;
                    }
                }
                Merge(materialId, elasticModulus, poissonRatio, density);
            }

            return properties;

            // Later sources override earlier ones only where they have a value: existing (200,
            // 0.3, null) merged with (null, null, 7850) becomes (200, 0.3, 7850).
            void Merge(int? materialId, double? elasticModulus, double? poissonRatio, double? density)
            {
                if (!materialId.HasValue)
                {
                    return;
                }
                properties.TryGetValue(materialId.Value, out var existing);
                properties[materialId.Value] = (elasticModulus ?? existing.ElasticModulus, poissonRatio ?? existing.PoissonRatio, density ?? existing.Density);
            }
        }

        /// <summary>
        /// Spatial structure, openings, spaces, zones, grids, annotations, virtual elements, ports
        /// and furnishing are never turned into solids.
        /// </summary>
        private static readonly HashSet<string> ExcludedConstructions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            IfcName.IfcProject,
            IfcName.IfcSite,
            IfcName.IfcBuilding,
            IfcName.IfcBuildingStorey,
            IfcName.IfcFacility,
            IfcName.IfcFacilityPart,
            IfcName.IfcOpeningElement,
            IfcName.IfcOpeningStandardCase,
            IfcName.IfcSpace,
            IfcName.IfcSpatialZone,
            IfcName.IfcZone,
            IfcName.IfcGrid,
            IfcName.IfcAnnotation,
            IfcName.IfcVirtualElement,
            IfcName.IfcDistributionPort,
            IfcName.IfcFurnishingElement
        };

        /// <summary>
        /// Solid types whose geometry can be deferred; their presence routes a representation to
        /// IfcDeferredGeometry, and shared items must be one of these.
        /// </summary>
        private static readonly HashSet<string> DeferredSolidTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            IfcName.IfcExtrudedAreaSolid,
            IfcName.IfcRevolvedAreaSolid,
            IfcName.IfcSweptDiskSolid,
            IfcName.IfcSurfaceCurveSweptAreaSolid,
            IfcName.IfcFixedReferenceSweptAreaSolid,
            IfcName.IfcBooleanResult,
            IfcName.IfcBooleanClippingResult,
            IfcName.IfcBlock,
            IfcName.IfcRightCircularCylinder,
            IfcName.IfcRightCircularCone,
            IfcName.IfcSphere
        };

        /// <summary>
        /// Profile types that CountUnsupportedProfiles does not report.
        /// </summary>
        private static readonly HashSet<string> SupportedProfileTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            IfcName.IfcRectangleProfileDef,
            IfcName.IfcRectangleHollowProfileDef,
            IfcName.IfcCircleProfileDef,
            IfcName.IfcCircleHollowProfileDef,
            IfcName.IfcIShapeProfileDef,
            IfcName.IfcLShapeProfileDef,
            IfcName.IfcUShapeProfileDef,
            IfcName.IfcArbitraryClosedProfileDef,
            IfcName.IfcArbitraryProfileDefWithVoids,
            IfcName.IfcCompositeProfileDef
        };

        // A placed coordinate frame: origin and (possibly scaled) axes.
        private struct Frame
        {
            /// <summary>
            /// The axes are not normalised here: a transformation operator's scale stays in them
            /// and carries through Transform and Compose.
            /// </summary>
            public Vector3 Origin;
            public Vector3 X;
            public Vector3 Y;
            public Vector3 Z;

            public static Frame Identity()
            {
                // World origin with the three unit axes; composing with it changes nothing.
                return new Frame { Origin = Vector3.Zero, X = new Vector3(1, 0, 0), Y = new Vector3(0, 1, 0), Z = new Vector3(0, 0, 1) };
            }

            public Vector3 Transform(Vector3 point)
            {
                // Maps a local point into the parent: origin plus each axis times its coordinate.
                return Origin + X * point.X + Y * point.Y + Z * point.Z;
            }

            public Vector3 TransformDirection(Vector3 direction)
            {
                // Like Transform but without the origin, for axes and directions.
                return X * direction.X + Y * direction.Y + Z * direction.Z;
            }

            public IfcPlacement ToPlacement()
            {
                // Copies the frame into the placement record carried by deferred geometry.
                return new IfcPlacement { Origin = Origin, X = X, Y = Y, Z = Z };
            }

            public Frame Compose(Frame inner)
            {
                // this ∘ inner: inner's origin is placed as a point and its axes as directions. A
                // parent at (10,0,0) composed with a child at (0,5,0), both unrotated, gives
                // (10,5,0); reversing the order changes the result once rotations are involved.
                return new Frame { Origin = Transform(inner.Origin), X = TransformDirection(inner.X), Y = TransformDirection(inner.Y), Z = TransformDirection(inner.Z) };
            }
        }
    }
}
