/*
 * Builds a SurfaceAssignment from a surface-like geometry input. SolveInstance addresses its
 * inputs by fixed positions 0–8, so their order in RegisterInputParams must stay in step with it.
 * The geometry is read twice: ExtractBoundaryPoints derives the boundary polygon, and
 * ConvertToSurfaceGeometry derives an optional mesh. Thicknesses come from the shell section, and
 * assignment properties, loads and colour come from their own inputs. The shell type is the
 * position of the dropdown's selected text, which SetSelected keeps up to date and an integer
 * input may override, cast to ShellType.
 */
namespace Valdelio.Grasshopper.Components.Properties
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using Valdelio.Core.Geometry;
    using Valdelio.Core.Loads;
    using Valdelio.Core.Properties;
    using Valdelio.Core.StructuralModels;
    using Valdelio.Grasshopper.Components.ComponentUI;
    using Valdelio.Grasshopper.Helpers;
    using Valdelio.Grasshopper.Types;
    using global::Grasshopper.Kernel;
    using global::Grasshopper.Kernel.Types;
    using Localization;
    using Rhino.Geometry;

    /// <summary>Slab / wall component: takes a planar Brep or PlanarSrf and
    /// produces a SurfaceAssignment.</summary>
    public sealed class GH_Shell : GH_ValdelioDropDownComponent
    {
        /// <summary>
        /// The order is significant: SolveInstance casts the selected position straight to
        /// ShellType, so entry i becomes (ShellType)i.
        /// </summary>
        private static readonly string[] TypeChoices = new[]
        {
            StringTable.MembraneBehavior(),
            StringTable.BendingPlateBehavior(),
            StringTable.BendingMembraneBehavior(),
            StringTable.ShellBehavior(),
            StringTable.PlateBehavior(),
            StringTable.BeamBehavior(),
        };

        public GH_Shell() : base(StringTable.TextValue61(), StringTable.TextValue61(), StringTable.ShellCategory(), StringTable.CachedText456()) { }

        public override Guid ComponentGuid => new Guid(StringTable.ShellComponentGuid());

        protected override Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.LookupString739());

        public override GH_Exposure Exposure => GH_Exposure.primary;

        /// <summary>
        /// A single dropdown is set up, and its initial selection is the first choice.
        /// </summary>
        protected override void InitialiseDropdowns()
        {
            this.SpacerDescriptions = new List<string> { StringTable.TextValue78() };
            this.DropDownItems = new List<List<string>> { TypeChoices.ToList() };
            this.SelectedItems = new List<string> { TypeChoices[0] };
            this.IsInitialised = true;
        }

        /// <summary>
        /// Stores the item text rather than its index; GetSelectedIndex maps the text back to a
        /// position.
        /// </summary>
        public override void SetSelected(int dropdownIndex, int itemIndex)
        {
            this.SelectedItems[dropdownIndex] = this.DropDownItems[dropdownIndex][itemIndex];
        }

        /// <summary>
        /// Positions are 0 id, 1 name, 2 geometry, 3 integer passed to ReadDropdownOverride, 4
        /// material, 5 shell section, 6 assignment properties (list), 7 loads (list) and 8 colour.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter(StringTable.TextValue96(), StringTable.TextValue96(), StringTable.CachedText461(), GH_ParamAccess.item, StringTable.TextValue62());
            pManager.AddTextParameter(StringTable.TextValue74(), StringTable.TextValue237(), StringTable.CachedText462(), GH_ParamAccess.item, StringTable.TextValue61());
            pManager.AddGeometryParameter(StringTable.TextValue81(), StringTable.CachedText496(), StringTable.EmbedGeometryDescription(), GH_ParamAccess.item);
            pManager.AddIntegerParameter(StringTable.LevelName(), StringTable.CachedText401(), StringTable.LevelDescription(), GH_ParamAccess.item);
            pManager.AddGenericParameter(StringTable.TextValue48(), StringTable.CachedText466(), StringTable.LookupString742(), GH_ParamAccess.item);
            pManager.AddGenericParameter(StringTable.TextValue82(), StringTable.CachedText447(), StringTable.ShellSectionDescription(), GH_ParamAccess.item);
            pManager.AddGenericParameter(StringTable.TextValue290(), StringTable.TextValue291(), StringTable.CachedText485(), GH_ParamAccess.list);
            pManager.AddGenericParameter(StringTable.TextValue112(), StringTable.CachedText486(), StringTable.LoadsDescription(), GH_ParamAccess.list);
            pManager.AddColourParameter(StringTable.LookupString743(), StringTable.LookupString744(), StringTable.LookupString745(), GH_ParamAccess.item);
            // Geometry at position 2 is the only input without a default that must be supplied;
            // the name at position 1 has a registered default.
            pManager[0].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
            pManager[7].Optional = true;
            pManager[8].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(StringTable.TextValue61(), StringTable.TextValue61(), StringTable.ShellOutputDescription(), GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            string? id = string.Empty;
            string? name = StringTable.TextValue61();
            da.GetData(0, ref id);
            da.GetData(1, ref name);
            // A blank or whitespace name falls back to the default label, and this label is used
            // for both the property and the assignment.
            string assignmentName = string.IsNullOrWhiteSpace(name) ? StringTable.TextValue61() : name!;

            IGH_GeometricGoo? goo = null;
            if (!da.GetData(2, ref goo) || goo is null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, StringTable.MissingGeometryMessage());
                return;
            }
            List<Vector3> bndryPts = ExtractBoundaryPoints(goo);
            // Fewer than three points cannot form a polygon, so the component warns and produces
            // no output.
            if (bndryPts.Count < 3)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, StringTable.MissingBoundaryMessage());
                return;
            }

            // This runs before GetSelectedIndex(0) is read for the shell type further down.
            ReadDropdownOverride(da, 3, 0);

            // Material input: optional override.
            GH_Material? ghMat = null;
            da.GetData(4, ref ghMat);

            // Thicknesses come from the shell section.
            var thicknesses = new List<double>();
            GH_ShellSection? ghSection = null;
            if (da.GetData(5, ref ghSection))
            {
                if (ghSection?.Value is not null)
                    thicknesses.AddRange(ghSection.Value.Thicknesses);
            }
            // A missing section is only a remark. The assignment is still built, with an empty
            // thickness list.
            if (thicknesses.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, StringTable.MissingSectionMessage());
            }

            var ghAssignmentPropList = new List<GH_AssignmentProperties>();
            da.GetDataList(6, ghAssignmentPropList);
            // Null wrappers and wrappers with null values are dropped without any message.
            var asgnProps = ghAssignmentPropList
                .Where(p => p?.Value is not null).Select(p => p.Value!).ToList();

            var ghLoadList = new List<GH_Load>();
            da.GetDataList(7, ghLoadList);
            // Added-mass loads are resolved to a surface distribution for this element; all other
            // loads pass through unchanged.
            var loads = ghLoadList.Where(p => p?.Value is not null)
                .Select(p => p.Value is AddedMassLoad added
                    ? added.ResolveDistribution(MassDistribution.Surface)
                    : p.Value!)
                .ToList();

            var prop = new ShellProperty(id ?? string.Empty, assignmentName)
            {
                Material = ghMat?.Value,
                Type = (ShellType)this.GetSelectedIndex(0),
                Thicknesses = thicknesses,
            };

            var assignment = new SurfaceAssignment(prop)
            {
                Id = id ?? string.Empty,
                Name = assignmentName,
                BoundaryPoints = bndryPts,
                Geometry = ConvertToSurfaceGeometry(goo),
                Properties = asgnProps,
                Loads = loads,
                Color = ColorConvert.ToCore(GH_ValdelioComponent.ReadColor(da, 8)),
            };

            var geometry = GH_Convert.ToGeometryBase(goo);
            AddPreview(geometry, ColorConvert.ToRhinoOrDefault(assignment.Color));

            da.SetData(0, new GH_GeometryAssignment(assignment));
        }

        /// <summary>Index of the currently selected dropdown value.</summary>
        private int GetSelectedIndex(int dropdownIndex)
        {
            // Text that is not found (IndexOf gives −1) falls back to position 0, the first
            // choice.
            int i = this.DropDownItems[dropdownIndex].IndexOf(this.SelectedItems[dropdownIndex]);
            return i >= 0 ? i : 0;
        }

        /// <summary>Convert a Grasshopper geometry input into Valdelio's
        /// framework-neutral surface geometry representation.</summary>
        private static SolidGeometry? ConvertToSurfaceGeometry(IGH_GeometricGoo goo)
        {
            // A mesh that has faces is converted directly. A Brep or surface with more than one
            // face is meshed with default parameters, and its pieces are appended into one mesh. A
            // single face, or meshing that yields no faces, returns null.
            GeometryBase geom = GH_Convert.ToGeometryBase(goo);
            if (geom is Mesh mesh && mesh.Faces.Count > 0)
                return ToMeshGeometry(mesh);

            Brep? brep = geom as Brep ?? (geom as Surface)?.ToBrep();
            if (brep is not null && brep.Faces.Count > 1)
            {
                var meshes = Mesh.CreateFromBrep(brep, MeshingParameters.Default);
                if (meshes is not null && meshes.Length > 0)
                {
                    var combined = new Mesh();
                    foreach (Mesh m in meshes) if (m is not null) combined.Append(m);
                    if (combined.Faces.Count > 0) return ToMeshGeometry(combined);
                }
            }

            return null;
        }

        /// <summary>
        /// Quad faces keep four vertex indices and triangles keep three, so the face lists can have
        /// mixed lengths. Vertex order follows the Rhino mesh.
        /// </summary>
        internal static MeshGeometry ToMeshGeometry(Mesh mesh)
        {
            var vertices = mesh.Vertices.ToPoint3dArray()
                .Select(p => new Vector3(p.X, p.Y, p.Z)).ToList();
            var faces = new List<IReadOnlyList<int>>(mesh.Faces.Count);
            foreach (MeshFace face in mesh.Faces)
            {
                faces.Add(face.IsQuad
                    ? new[] { face.A, face.B, face.C, face.D }
                    : new[] { face.A, face.B, face.C });
            }
            return new MeshGeometry(vertices, faces, null);
        }

        /// <summary>Extract boundary polygon points from any GH surface-like
        /// input (PlanarSrf, Brep, Mesh).</summary>
        private static List<Vector3> ExtractBoundaryPoints(IGH_GeometricGoo goo)
        {
            // For a mesh, the longest naked-edge polyline is used. A closed mesh has no naked
            // edges, so its unordered vertex set is returned instead. For a Brep or surface, the
            // outer naked edges are joined and the first joined curve is used if it is a polyline;
            // otherwise the Brep vertices are returned. Other geometry yields an empty list, which
            // the caller reports as a warning.
            var pts = new List<Vector3>();
            GeometryBase geom = GH_Convert.ToGeometryBase(goo);
            if (geom is null) return pts;

            // Try to get the outer boundary as a polyline.
            if (geom is Mesh m)
            {
                var nakedEdges = m.GetNakedEdges();
                if (nakedEdges is not null && nakedEdges.Length > 0)
                {
                    foreach (var p in LongestPolyline(nakedEdges))
                        pts.Add(new Vector3(p.X, p.Y, p.Z));
                    return pts;
                }
                // No explicit boundary; use the vertex set directly.
                foreach (var v in m.Vertices.ToPoint3dArray())
                    pts.Add(new Vector3(v.X, v.Y, v.Z));
                return pts;
            }

            Brep? brep = geom as Brep ?? (geom as Surface)?.ToBrep();
            if (brep is not null)
            {
                // Planar Brep: dump edges to find a closed boundary.
                var edges = Curve.JoinCurves(brep.DuplicateNakedEdgeCurves(nakedOuter: true, nakedInner: false));
                // Only the first joined curve is tried. A closed rectangle yields five points,
                // with the start repeated at the end. A curved outline fails TryGetPolyline and
                // falls back to the vertices.
                if (edges is not null && edges.Length > 0 && edges[0].TryGetPolyline(out Polyline pl))
                {
                    foreach (var p in pl)
                        pts.Add(new Vector3(p.X, p.Y, p.Z));
                    return pts;
                }
                foreach (var v in brep.Vertices)
                {
                    var loc = v.Location;
                    pts.Add(new Vector3(loc.X, loc.Y, loc.Z));
                }
            }

            return pts;
        }

        /// <summary>
        /// Requires a non-empty array, which the caller checks first. When two polylines have equal
        /// length, the earlier one wins because the comparison is strictly greater-than.
        /// </summary>
        private static Polyline LongestPolyline(Polyline[] segments)
        {
            Polyline best = segments[0];
            double longest = best.Length;
            for (int i = 1; i < segments.Length; i++)
            {
                double length = segments[i].Length;
                if (length > longest)
                {
                    best = segments[i];
                    longest = length;
                }
            }
            return best;
        }
    }
}
