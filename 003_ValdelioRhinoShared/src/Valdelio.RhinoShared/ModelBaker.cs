/*
 * Writes a structural model into a Rhino document, giving at most one Rhino object for each
 * member, shell and solid, in that order, and returns a BakeResult with counts and log lines. Bake
 * resolves the options, root prefix, key and tolerance once. For each element it then builds
 * attributes (name, colour and a nested layer from EnsureLayer), tags them with user strings, and
 * builds geometry through MemberGeometry, ShellGeometry or the caller's converter. A local Add
 * counts each success and reports progress. Layers are looked up before they are created, so a
 * second bake reuses the layer tree but adds new objects.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Valdelio.Core.Geometry;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;

namespace Valdelio.RhinoShared
{
    /// <summary>
    /// Adds a structural model to a Rhino document: members as lines (or swept section solids),
    /// shells as meshes (or surfaces) and solids through the caller's converter, each on a layer
    /// under the bake prefix and tagged with user strings keyed by <see cref="BakeOptions.KeyPrefix"/>.
    /// </summary>
    public static class ModelBaker
    {
        /// <summary>
        /// Names of the second-level layers under the root, used when BakeOptions.ByType is set.
        /// </summary>
        public const string MembersLayer = "Members";
        public const string ShellsLayer = "Shells";
        public const string SolidsLayer = "Solids";

        /// <param name="convert">Turns a solid's source geometry into Rhino geometry; a null result counts as not baked.</param>
        /// <param name="progress">Called with (objects done, objects in total).</param>
        public static BakeResult Bake(RhinoDoc doc, StructuralModel model, BakeOptions options,
            Func<SolidGeometry, GeometryBase?> convert, Action<int, int>? progress = null)
        {
            var result = new BakeResult();
            // With no document or no model, the result has zero counts and one log line, and
            // progress is never called.
            if (doc == null || model == null)
            {
                result.Log.Add("Nothing baked: no document or no model.");
                return result;
            }
            // A null options object bakes with the defaults.
            options ??= new BakeOptions();
            // A blank prefix falls back to the default; any other prefix loses its surrounding
            // spaces, so "  Frame " gives the root layer "Frame".
            string root = string.IsNullOrWhiteSpace(options.Prefix) ? BakeOptions.DefaultPrefix : options.Prefix.Trim();
            string key = options.KeyPrefix();
            // A document tolerance of zero or less is replaced by 0.001. The tolerance is used
            // only when building shell surfaces.
            double tolerance = doc.ModelAbsoluteTolerance > 0 ? doc.ModelAbsoluteTolerance : 0.001;

            List<Element> members = model.LineElements.ToList();
            List<Element> shells = model.AreaElements.ToList();
            IReadOnlyList<SolidAssignment> solids = model.Solids;
            // The progress total counts every input object, including those that end up not baked,
            // because Add reports progress once per object; progress reaches (total, total) when
            // all three loops finish.
            int total = members.Count + shells.Count + solids.Count;
            int done = 0;

            // Finds or creates the layer chain: the root, then the type layer when ByType is set,
            // then the property layer when PropertyLayer is set and the name is not blank. It
            // returns the deepest index, so with both flags a member whose property is IPE200
            // lands on root, Members, IPE200. Every call scans the layer table again from the
            // start.
            int LayerFor(string type, string? propertyName)
            {
                int index = EnsureLayer(doc, root, Guid.Empty);
                if (options.ByType)
                    index = EnsureLayer(doc, type, doc.Layers[index].Id);
                if (options.PropertyLayer && !string.IsNullOrWhiteSpace(propertyName))
                    index = EnsureLayer(doc, propertyName!, doc.Layers[index].Id);
                return index;
            }

            // An object is counted only when there is geometry and Rhino returns a non-empty id.
            // Progress advances on every call, so skipped objects still move it forward.
            void Add(GeometryBase? geometry, ObjectAttributes attributes)
            {
                if (geometry != null && doc.Objects.Add(geometry, attributes) != Guid.Empty)
                    result.Count++;
                progress?.Invoke(++done, total);
            }

            foreach (Element member in members)
            {
                // Member ids are written with the invariant culture, so the digits are the same on
                // every system locale.
                var attributes = Attributes(member.Name, member.Color, LayerFor(MembersLayer, member.Property?.Name));
                Tag(attributes, key, member.Id.ToString(CultureInfo.InvariantCulture), "Beam", member.Property);
                Add(MemberGeometry(member, options.SolidSweep), attributes);
            }

            foreach (Element shell in shells)
            {
                var attributes = Attributes(shell.Name, shell.Color, LayerFor(ShellsLayer, shell.Property?.Name));
                Tag(attributes, key, shell.Id.ToString(CultureInfo.InvariantCulture), "Shell", shell.Property);
                // Only shell section properties add a thickness tag, written with the invariant
                // culture so 0.2 stays "0.2" rather than "0,2".
                if (shell.Property is ShellSectionProperty section)
                    attributes.SetUserString(key + "Thickness", section.Thickness.ToString(CultureInfo.InvariantCulture));
                Add(ShellGeometry(shell, options.ShellsAsSurfaces, tolerance), attributes);
            }

            foreach (SolidAssignment solid in solids)
            {
                // The expected count rises before conversion, so a solid that throws or converts
                // to null still counts as expected.
                result.SolidsExpected++;
                var property = solid.Property as Valdelio.Core.Properties.SolidProperty;
                // The layer and the Property tag use the solid property's type label and fall back
                // to the assigned property's name. When both are missing, the solid sits on the
                // Solids layer (or on the root without ByType) and gets no Property tag.
                string? label = property?.TypeLabel ?? solid.Property?.Name;
                var attributes = Attributes(solid.Name, solid.Color, LayerFor(SolidsLayer, label));
                // Solids are tagged here rather than through Tag, and take Material and Section
                // from the solid property instead of a section property.
                attributes.SetUserString(key + "Id", solid.Id);
                attributes.SetUserString(key + "Type", "Solid");
                if (!string.IsNullOrEmpty(label)) attributes.SetUserString(key + "Property", label);
                if (property?.Material != null) attributes.SetUserString(key + "Material", property.Material.Name);
                if (property?.Section != null) attributes.SetUserString(key + "Section", property.Section.Designation);

                GeometryBase? geometry = null;
                // A converter that throws is logged, and the solid goes on to Add with no
                // geometry, so the loop continues and progress still advances. A missing converter
                // or missing geometry gives null with no log line.
                try
                {
                    geometry = solid.Geometry == null || convert == null ? null : convert(solid.Geometry);
                }
                catch (Exception ex)
                {
                    result.Log.Add($"Solid {solid.Name} ({solid.Id}) not converted: {ex.Message}");
                }
                // SolidsBaked rises only when Add raised Count, meaning the converter returned
                // geometry and Rhino accepted it.
                int before = result.Count;
                Add(geometry, attributes);
                if (result.Count > before) result.SolidsBaked++;
            }

            // The member and shell figures in this line are input counts, not baked counts; only
            // the solids compare baked against expected.
            result.Log.Add($"Baked {result.Count} of {total} objects under layer {root}: {members.Count} members, {shells.Count} shells, {result.SolidsBaked} of {result.SolidsExpected} solids.");
            return result;
        }

        /// <summary>The index of the layer called <paramref name="name"/> under <paramref name="parentId"/>, added when missing.</summary>
        private static int EnsureLayer(RhinoDoc doc, string name, Guid parentId)
        {
            // Scans the whole layer table, matching the parent id exactly and the name without
            // regard to case, so "members" under the root finds an existing "Members". Guid.Empty
            // as the parent means a top-level layer.
            for (int i = 0; i < doc.Layers.Count; i++)
            {
                Layer existing = doc.Layers[i];
                if (existing.ParentLayerId == parentId && string.Equals(existing.Name, name, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return doc.Layers.Add(new Layer { Name = name, ParentLayerId = parentId });
        }

        private static ObjectAttributes Attributes(string name, RgbColor? colour, int layerIndex)
        {
            // A null name becomes empty, and the layer index decides where the object is placed.
            var attributes = new ObjectAttributes { Name = name ?? string.Empty, LayerIndex = layerIndex };
            // Without a colour the object keeps its layer colour. With one, only red, green and
            // blue are copied, and the object colour overrides the layer colour.
            if (colour.HasValue)
            {
                attributes.ObjectColor = System.Drawing.Color.FromArgb(colour.Value.R, colour.Value.G, colour.Value.B);
                attributes.ColorSource = ObjectColorSource.ColorFromObject;
            }
            return attributes;
        }

        private static void Tag(ObjectAttributes attributes, string key, string id, string type, SectionProperty? property)
        {
            attributes.SetUserString(key + "Id", id);
            attributes.SetUserString(key + "Type", type);
            // Without a property, only the Id and Type tags are written.
            if (property == null)
                return;
            attributes.SetUserString(key + "Property", property.Name);
            if (property.Material != null) attributes.SetUserString(key + "Material", property.Material.Name);
            // A section designation is written only for beam section properties whose Section is
            // set.
            if (property is BeamSectionProperty beam && beam.Section != null)
                attributes.SetUserString(key + "Section", beam.Section.Designation);
        }

        /// <summary>The member's axis, or its section swept along the axis when asked and the section is known.</summary>
        private static GeometryBase MemberGeometry(Element member, bool solidSweep)
        {
            // The axis line runs from the first node to the last; any nodes in between matter only
            // for the swept solid.
            Point3d start = ModelConvert.ToPoint3d(member.Nodes[0].Position);
            Point3d end = ModelConvert.ToPoint3d(member.Nodes[member.Nodes.Count - 1].Position);
            // Sweeping needs the flag, a beam element and a beam section property with a known
            // section. The CurveAssignment takes every node position plus the beam's orientation,
            // rotation and justification.
            if (solidSweep && member is BeamElement beam && beam.Property is BeamSectionProperty { Section: not null } section)
            {
                var assignment = new CurveAssignment(null!)
                {
                    Points = member.Nodes.Select(n => n.Position).ToList(),
                    Orientation = beam.Orientation,
                    RotationDegrees = beam.RotationDegrees,
                    Justification = beam.Justification,
                };
                // When BeamExtruder fails or gives no brep, the member falls back to its axis
                // line, so every member yields geometry.
                if (BeamExtruder.TryBuild(assignment, section.Section, true, out Brep? brep) && brep != null)
                    return brep;
            }
            return new LineCurve(start, end);
        }

        /// <summary>The shell as a mesh face, or as a surface (corner points, or a planar polygon for more corners).</summary>
        private static GeometryBase? ShellGeometry(Element shell, bool asSurface, double tolerance)
        {
            List<Point3d> corners = shell.Nodes.Select(n => ModelConvert.ToPoint3d(n.Position)).ToList();
            // Fewer than three nodes give null, which Add counts as not baked while still
            // advancing progress.
            if (corners.Count < 3)
                return null;
            if (asSurface)
            {
                // Three or four corners make a surface from corner points. Five or more make a
                // polyline closed by repeating the first corner, and only the first planar brep is
                // kept, or null when none forms.
                if (corners.Count == 3) return Brep.CreateFromCornerPoints(corners[0], corners[1], corners[2], tolerance);
                if (corners.Count == 4) return Brep.CreateFromCornerPoints(corners[0], corners[1], corners[2], corners[3], tolerance);
                Brep[] planar = Brep.CreatePlanarBreps(new PolylineCurve(corners.Concat(new[] { corners[0] })), tolerance);
                return planar != null && planar.Length > 0 ? planar[0] : null;
            }
            var mesh = new Mesh();
            mesh.Vertices.AddVertices(corners);
            // Four corners make one quad face; any other count makes a fan from vertex 0. Five
            // corners give (0,1,2), (0,2,3) and (0,3,4), and three give the single triangle
            // (0,1,2).
            if (corners.Count == 4)
                mesh.Faces.AddFace(0, 1, 2, 3);
            else
                for (int i = 1; i + 1 < corners.Count; i++) mesh.Faces.AddFace(0, i, i + 1);
            // Normals are computed from the faces just added.
            mesh.Normals.ComputeNormals();
            return mesh;
        }
    }
}
