/*
 * Builds STEP text in one pass: a per-call Writer appends numbered entity lines and returns each
 * number, and later entities refer to earlier ones by those integers. Write emits the owner
 * history, units and contexts, then the spatial chain, then a material entity per model material,
 * then a shape and placement for each line and area element, and finally the relationships that
 * list the collected element numbers. Each inner Add runs before the call that wraps it, so every
 * referenced entity gets a lower number and an earlier line. Build adds the header and data
 * sections around the lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Valdelio.Core.Geometry;
using Valdelio.Core.Localization;
using Valdelio.Core.Materials;
using Valdelio.Core.Sap2000;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;

namespace Valdelio.Core.Connectors.Ifc
{
    /// <summary>
    /// Writes a structural model as an IFC file in STEP physical file format. Line elements
    /// become beams or columns with an extruded rectangular profile, area elements become
    /// plates, walls or slabs with an extruded polygon profile. All elements are contained in
    /// one storey below a project, site and building, and each element is associated with the
    /// material of its section.
    /// </summary>
    /// <remarks>
    /// Coordinates are converted to metres with <see cref="IfcWriteOptions.ModelLengthToMetres"/>.
    /// Section sizes and shell thicknesses are read in millimetres.
    /// </remarks>
    public static class IfcWriter
    {
        /// <summary>
        /// Section sizes and thicknesses come in millimetres. This factor converts them, while node
        /// coordinates use options.ModelLengthToMetres instead.
        /// </summary>
        private const double MillimetresToMetres = 0.001;

        /// <summary>
        /// Returns the whole file as one string. Entity numbers and global ids restart at 1 on each
        /// call because each call makes a new Writer.
        /// </summary>
        public static string Write(StructuralModel model, IfcWriteOptions options = null)
        {
            if (options == null)
                options = new IfcWriteOptions();

            // Declared without a value. The struct counts as definitely assigned once its single
            // field is set below, which the ref calls to AddMaterial require.
            MaterialAssignments assignments;
            double toMetres = options.ModelLengthToMetres;
            Writer writer = new Writer();

            // Fixed header entities, each formatted with the numbers of the entities it refers to.
            // They must be added before the project because the project line needs ownerHistory,
            // units and the context.
            int person = writer.Add(StaticValues.Person());
            int organization = writer.Add(StaticValues.Organization());
            int personAndOrganization = writer.Add(string.Format(CultureInfo.InvariantCulture, StaticValues.PersonAndOrganization(), person, organization));
            int application = writer.Add(string.Format(CultureInfo.InvariantCulture, StaticValues.Application(), organization));
            int ownerHistory = writer.Add(string.Format(CultureInfo.InvariantCulture, StaticValues.OwnerHistory(), personAndOrganization, application));
            int lengthUnit = writer.Add(StaticValues.LengthUnit());
            int areaUnit = writer.Add(StaticValues.AreaUnit());
            int volumeUnit = writer.Add(StaticValues.VolumeUnit());
            int angleUnit = writer.Add(StaticValues.AngleUnit());
            int units = writer.Add(string.Format(CultureInfo.InvariantCulture, StaticValues.UnitAssignment(), lengthUnit, areaUnit, volumeUnit, angleUnit));
            // World axis placement at the origin. The -1 arguments become unset axis and reference
            // direction through Reference.
            int worldPlacement = writer.Add(writer.Add(0.0, 0.0, 0.0), -1, -1);
            int worldContext = writer.Add(string.Format(CultureInfo.InvariantCulture, StaticValues.RepresentationContext(), worldPlacement));
            int worldSubContext = writer.Add(string.Format(CultureInfo.InvariantCulture, StaticValues.BodySubContext(), worldContext));
            int project = writer.Add(string.Format(CultureInfo.InvariantCulture, StaticValues.Project(), writer.NextGlobalId(), ownerHistory, IfcString(options.ProjectName),
                                                     worldContext, units));
            // Each spatial level gets a local placement relative to its parent. The site passes -1
            // (unset) as it has no parent; the building hangs off the site and the storey off the
            // building.
            int sitePlacement = writer.Placement(writer.Add(writer.Add(0.0, 0.0, 0.0), -1, -1), -1);
            int site = writer.Add(string.Format(CultureInfo.InvariantCulture, StaticValues.Site(), writer.NextGlobalId(), ownerHistory, sitePlacement));
            int buildingPlacement = writer.Placement(writer.Add(writer.Add(0.0, 0.0, 0.0), -1, -1), sitePlacement);
            int building = writer.Add(string.Format(CultureInfo.InvariantCulture, StaticValues.Building(), writer.NextGlobalId(), ownerHistory, buildingPlacement));
            int storeyPlacement = writer.Placement(writer.Add(writer.Add(0.0, 0.0, 0.0), -1, -1), buildingPlacement);
            int storey = writer.Add(string.Format(CultureInfo.InvariantCulture, StaticValues.Storey(), writer.NextGlobalId(), ownerHistory, storeyPlacement));
            // Links the levels pairwise as parent then child, giving the project > site > building
            // > storey tree.
            writer.Add(string.Format(CultureInfo.InvariantCulture, StaticValues.Aggregates(), writer.NextGlobalId(), ownerHistory, project, site));
            writer.Add(string.Format(CultureInfo.InvariantCulture, StaticValues.Aggregates(), writer.NextGlobalId(), ownerHistory, site, building));
            writer.Add(string.Format(CultureInfo.InvariantCulture, StaticValues.Aggregates(), writer.NextGlobalId(), ownerHistory, building, storey));

            // One material entity per model material, keyed by the material id.
            Dictionary<int, int> materialInstance = new Dictionary<int, int>();
            // A repeated material id overwrites the dictionary entry, so only the last entity for
            // that id receives associations.
            foreach (Material material in model.Materials)
                materialInstance[material.Id] = writer.Add(StaticValues.MaterialStart() + IfcString(material.Name) + StaticValues.MaterialEnd());

            List<int> memberInstances = new List<int>();
            // Must be set before the loops, since AssignMaterial looks up this dictionary.
            assignments.ElementsByMaterial = new Dictionary<int, List<int>>();

            // Cast throws InvalidCastException while the loop runs if any line element is not a
            // BeamElement; the same applies to area elements and ShellElement below.
            foreach (BeamElement element in model.LineElements.Cast<BeamElement>())
            {
                int representation = AddLineMember(writer, element, worldSubContext, toMetres);
                int localPlacement = writer.Placement(writer.Add(writer.Add(0.0, 0.0, 0.0), -1, -1), storeyPlacement);
                // A member steeper than 45 degrees becomes a column. For example, d = (3, 4, 6)
                // has a horizontal length of 5, and since 6 > 5 it is a column.
                string type = IsVerticalLine(element) ? StaticValues.Column() : StaticValues.Beam();
                string predefined = IsVerticalLine(element) ? StaticValues.ColumnType() : StaticValues.BeamType();
                int instance = writer.Add(string.Format(CultureInfo.InvariantCulture, StaticValues.Element(), type, writer.NextGlobalId(), ownerHistory,
                                                        IfcString(element.Name), localPlacement, Reference(representation), predefined));
                memberInstances.Add(instance);
                // Groups the element number under its material id; the association lines are
                // written only after all elements exist.
                AssignMaterial(element.Property.Material.Id, instance, ref assignments);
            }

            foreach (ShellElement element in model.AreaElements.Cast<ShellElement>())
            {
                int representation = AddShellPlate(writer, element, worldSubContext, toMetres);
                int localPlacement = writer.Placement(writer.Add(writer.Add(0.0, 0.0, 0.0), -1, -1), storeyPlacement);
                // Only a ShellSectionProperty element whose plane is within about 30 degrees of
                // vertical becomes a wall; every other area element becomes a slab.
                bool isWall = element.Property is ShellSectionProperty && IsPlaneVertical(element);
                string type = isWall ? StaticValues.Wall() : StaticValues.Slab();
                string predefined = isWall ? StaticValues.SolidWallType() : StaticValues.FloorType();
                int instance = writer.Add(string.Format(CultureInfo.InvariantCulture, StaticValues.Element(), type, writer.NextGlobalId(), ownerHistory,
                                                        IfcString(element.Name), localPlacement, Reference(representation), predefined));
                memberInstances.Add(instance);
                AssignMaterial(element.Property.Material.Id, instance, ref assignments);
            }

            // The containment line is skipped when there are no elements.
            if (memberInstances.Count > 0)
            {
                // All elements are contained in the storey.
                writer.Add(string.Format(CultureInfo.InvariantCulture, StaticValues.ContainedInStorey(),
                                         writer.NextGlobalId(), ownerHistory, IfcList(memberInstances), storey));
            }
            // One association per material, listing every element number assigned to it.
            foreach (KeyValuePair<int, List<int>> assigned in assignments.ElementsByMaterial)
            {
                // Elements whose material id has no entity from model.Materials stay without an
                // association.
                if (materialInstance.TryGetValue(assigned.Key, out int materialRef))
                {
                    writer.Add(string.Format(CultureInfo.InvariantCulture, StaticValues.AssociatesMaterial(),
                                             writer.NextGlobalId(), ownerHistory, IfcList(assigned.Value), materialRef));
                }
            }

            return writer.Build(options);
        }

        // ---- geometry -------------------------------------------------------------------

        /// <summary>
        /// A member along its node axis: a placement at the start node whose axis is the
        /// element direction, a rectangular profile of the section size, and a solid extruded
        /// over the element length. A zero-length element gets no body.
        /// </summary>
        private static int AddLineMember(Writer writer, BeamElement element, int context, double toMetres)
        {
            // Item2 and Item3 of the resolved section are read as the local y and z sizes in
            // millimetres.
            var section = Sap2000Writer.ResolveBeamSection((element.Property as BeamSectionProperty)?.Section);
            double ySize = section.Item2;
            double zSize = section.Item3;
            // Sizes that are zero or negative fall back to 100 mm. For example, z = 300 and y =
            // 500 give a profile 0.3 m wide and 0.5 m high.
            double width = (zSize > 0 ? zSize : 100.0) * MillimetresToMetres;
            double height = (ySize > 0 ? ySize : 100.0) * MillimetresToMetres;

            Vector3 start = element.Start.Position;
            Vector3 end = element.End.Position;
            Vector3 unit = UnitVector(end - start);
            double lengthMetres = Vector3.Distance(start, end) * toMetres;
            // Returns before any entity is added, so a zero-length element leaves no geometry
            // lines. The caller's Reference(-1) then writes an unset representation.
            if (lengthMetres < 1e-9)
                return -1;

            Vector3 xAxis = unit;
            // Horizontal reference direction perpendicular to the member. For a member along X,
            // Cross((0,0,1), (1,0,0)) = (0,1,0). Within about 8 degrees of vertical the cross
            // product would vanish, so global X is used instead.
            Vector3 up = Math.Abs(xAxis.Z) < 0.99 ? UnitVector(Cross(new Vector3(0, 0, 1), xAxis)) : new Vector3(1, 0, 0);
            int profilePlacement = writer.Add(writer.Add(0.0, 0.0), -1);
            int profileDefinition = writer.Add(string.Format(CultureInfo.InvariantCulture, StaticValues.RectangleProfile(),
                                                             profilePlacement, Format(width), Format(height)));
            // The placement takes the member direction as its axis and the horizontal vector as
            // its reference direction. The extrusion direction (0,0,1) is local to this placement,
            // so the solid runs from the start node along the member.
            int position = writer.Add(writer.Add(start.X * toMetres, start.Y * toMetres, start.Z * toMetres),
                                      writer.Add(xAxis), writer.Add(up));
            // The solid is extruded over the member's full length in metres.
            int solid = writer.Add(string.Format(CultureInfo.InvariantCulture, StaticValues.ExtrudedSolid(),
                                                         profileDefinition, position, writer.Add(new Vector3(0, 0, 1)),
                                                         Format(lengthMetres)));
            return writer.Add(string.Format(CultureInfo.InvariantCulture, StaticValues.ProductShape(),
                                            writer.Add(context, StaticValues.SweptSolid(), solid)));
        }

        /// <summary>
        /// A plate from its corners: a placement anchored at the first corner with the element
        /// normal as axis, a closed polygon profile of the corners in that plane, and a solid
        /// extruded over the element thickness. A degenerate element gets no body.
        /// </summary>
        private static int AddShellPlate(Writer writer, ShellElement shell, int context, double toMetres)
        {
            // The frame carries the origin, in-plane axes, scale and writer that the method-group
            // lambdas ToLocal2D and PointReference need.
            LocalFrame frame = new LocalFrame();
            frame.toMetres = toMetres;
            frame.writer = writer;
            List<Vector3> corners = shell.Nodes.Select(node => node.Position).ToList();
            Vector3 normal = Normal(corners);
            // A missing section or a thickness that is not positive gives 0.2, already in metres
            // at this point.
            double thickness = ((shell.Property as ShellSectionProperty)?.Thickness ?? 0) * MillimetresToMetres;
            if (thickness <= 0)
                thickness = 0.2;
            // The check must come before corners[0] and corners[1] are read: zero or one corner,
            // or collinear corners, give a zero Newell normal and exit here.
            if (normal.Length < 1e-9)
                return -1;

            Vector3 zAxis = UnitVector(normal);
            // Example: the square (0,0,0), (1,0,0), (1,1,0), (0,1,0) has a Newell normal of
            // (0,0,2), so zAxis = (0,0,1), x = (1,0,0) and y = Cross(z, x) = (0,1,0). The local
            // corners are then (0,0), (1,0), (1,1), (0,1) times toMetres.
            frame.origin = corners[0];
            frame.xDirection = UnitVector(corners[1] - frame.origin);
            frame.yDirection = UnitVector(Cross(zAxis, frame.xDirection));
            // Recomputing x from y and z makes it exactly perpendicular to the normal, even when
            // the first edge leaves the averaged plane of a non-planar element.
            frame.xDirection = Cross(frame.yDirection, zAxis);
            List<(double x, double y)> outline = corners.Select(frame.ToLocal2D).ToList();
            // Repeats the first point to close the polyline. PointReference still adds a separate
            // point entity for this repeat.
            outline.Add(outline[0]);
            // Each Select call adds a 2D point entity as it runs. The points are numbered before
            // the polyline that lists them.
            string outlinePoints = string.Join(StaticValues.ListSeparator(), outline.Select(frame.PointReference));
            int outlineCurve = frame.writer.Add(StaticValues.PolylineStart() + outlinePoints + StaticValues.ListEnd());
            int profileDefinition = frame.writer.Add(string.Format(CultureInfo.InvariantCulture, StaticValues.ClosedProfile(), outlineCurve));
            // The normal is passed as the axis and the in-plane x as the reference direction. The
            // plate is extruded from the corner plane to the side the normal points to, which the
            // corner winding decides.
            int position = frame.writer.Add(frame.writer.Add(frame.origin.X * frame.toMetres, frame.origin.Y * frame.toMetres, frame.origin.Z * frame.toMetres),
                                            frame.writer.Add(zAxis), frame.writer.Add(frame.xDirection));
            int solid = frame.writer.Add(string.Format(CultureInfo.InvariantCulture, StaticValues.ExtrudedSolid(),
                                                               profileDefinition, position, frame.writer.Add(new Vector3(0, 0, 1)),
                                                               Format(thickness)));
            return frame.writer.Add(string.Format(CultureInfo.InvariantCulture, StaticValues.ProductShape(),
                                                  frame.writer.Add(context, StaticValues.SweptSolid(), solid)));
        }

        private static bool IsVerticalLine(BeamElement element)
        {
            Vector3 d = element.End.Position - element.Start.Position;
            double horizontal = Math.Sqrt(d.X * d.X + d.Y * d.Y);
            // The line counts as vertical when the vertical rise exceeds the horizontal run. At
            // exactly 45 degrees it is a beam.
            return Math.Abs(d.Z) > horizontal;
        }

        private static bool IsPlaneVertical(ShellElement shell)
        {
            Vector3 n = UnitVector(Normal(shell.Nodes.Select(node => node.Position).ToList()));
            // |n.Z| < 0.5 keeps planes within 30 degrees of vertical. A degenerate shell has a
            // zero normal, which UnitVector leaves at zero, so it fails the length test.
            return n.Length > 0 && Math.Abs(n.Z) < 0.5;
        }

        /// <summary>
        /// Vectors no longer than 1e-12 are returned unchanged rather than divided, so a zero
        /// vector stays zero.
        /// </summary>
        private static Vector3 UnitVector(Vector3 value)
        {
            double length = value.Length;
            return length > 1e-12 ? value * (1.0 / length) : value;
        }

        private static Vector3 Cross(Vector3 a, Vector3 b)
            => new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        private static double Dot(Vector3 a, Vector3 b)
            => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        // Newell's formula: the normal of a (not strictly planar) polygon.
        private static Vector3 Normal(List<Vector3> points)
        {
            // Each edge adds to the normal's components. The result's length is twice the polygon
            // area, and its direction follows the corner winding.
            double x = 0, y = 0, z = 0;
            for (int i = 0; i < points.Count; i++)
            {
                Vector3 a = points[i];
                Vector3 b = points[(i + 1) % points.Count];
                x += (a.Y - b.Y) * (a.Z + b.Z);
                y += (a.Z - b.Z) * (a.X + b.X);
                z += (a.X - b.X) * (a.Y + b.Y);
            }
            return new Vector3(x, y, z);
        }

        /// <summary>
        /// A null value gives an empty quoted string. Quote characters are escaped first and
        /// backslashes second.
        /// </summary>
        private static string IfcString(string value)
            => StaticValues.Quote() + (value ?? string.Empty).Replace(StaticValues.Quote(), StaticValues.EscapedQuote())
                                        .Replace(StaticValues.Backslash(), StaticValues.EscapedBackslash()) + StaticValues.Quote();

        /// <summary>
        /// Numbers that are zero or negative, such as the -1 "none" marker, become the unset token;
        /// any other number becomes an entity reference.
        /// </summary>
        private static string Reference(int value)
            => value <= 0 ? StaticValues.Unset() : StaticValues.ReferenceMark() + value.ToString();

        /// <summary>
        /// Produces the comma-style reference list used inside relationship lines; it adds no
        /// brackets.
        /// </summary>
        private static string IfcList(IEnumerable<int> values)
            => string.Join(StaticValues.ListSeparator(), values.Select((value) => StaticValues.ReferenceMark() + value.ToString()));

        /// <summary>
        /// Creates the material's list on first use, then appends. The element numbers keep the
        /// order in which the elements were written.
        /// </summary>
        private static void AssignMaterial(int materialId, int instance, ref MaterialAssignments assignments)
        {
            if (!assignments.ElementsByMaterial.TryGetValue(materialId, out List<int> bucket))
                assignments.ElementsByMaterial[materialId] = bucket = new List<int>();
            bucket.Add(instance);
        }

        // ---- formatting -----------------------------------------------------------------

        private static string Format(double value)
            => value.ToString(StaticValues.RealFormat(), CultureInfo.InvariantCulture);

        /// <summary>
        /// Encodes the value in 22 base-64 digits taken from the GlobalIdDigits table, filling from
        /// the right.
        /// </summary>
        private static string EncodeId(int value)
        {
            char[] chars = new char[22];
            // The 2^48 offset equals 64^8. For value 1 this gives table index 1 at positions 13
            // and 21 and index 0 everywhere else, so no id is all zero digits.
            ulong work = (ulong)value + (1UL << 48);
            for (int i = 21; i >= 0; i--)
            {
                chars[i] = StaticValues.GlobalIdDigits()[(int)(work % 64)];
                work /= 64;
            }
            return new string(chars);
        }

        // ---- entity model ---------------------------------------------------------------

        /// <summary>Accumulates numbered entity lines.</summary>
        private sealed class Writer
        {
            private readonly List<string> lines = new List<string>();
            /// <summary>
            /// Entity numbers start at 1, so 0 and negative numbers remain free for Reference to
            /// treat as unset.
            /// </summary>
            private int id = 1;
            private int globalIdCounter;

            /// <summary>
            /// Each body gets the next number, and lines keep insertion order, so the file lists
            /// entities in the order they were created.
            /// </summary>
            public int Add(string body)
            {
                int number = id++;
                lines.Add(string.Format(CultureInfo.InvariantCulture, StaticValues.EntityLine(), number, body));
                return number;
            }

            public int Add(double x, double y, double z)
                => Add(StaticValues.CartesianPointStart() + Format(x) + StaticValues.ListSeparator() + Format(y) + StaticValues.ListSeparator() + Format(z) + StaticValues.ListEnd());

            public int Add(double x, double y)
                => Add(StaticValues.CartesianPointStart() + Format(x) + StaticValues.ListSeparator() + Format(y) + StaticValues.ListEnd());

            public int Add(Vector3 direction)
                => Add(StaticValues.DirectionStart() + Format(direction.X) + StaticValues.ListSeparator() + Format(direction.Y) + StaticValues.ListSeparator() + Format(direction.Z) + StaticValues.ListEnd());

            /// <summary>
            /// Builds an axis placement; axis and refDirection pass through Reference, so -1 leaves
            /// them unset.
            /// </summary>
            public int Add(int location, int axis, int refDirection)
                => Add(string.Format(CultureInfo.InvariantCulture, StaticValues.Placement3D(), location, Reference(axis), Reference(refDirection)));

            public int Add(int location, int refDirection)
                => Add(string.Format(CultureInfo.InvariantCulture, StaticValues.Placement2D(), location, Reference(refDirection)));

            /// <summary>
            /// Takes the relative placement first and the parent second, but writes the parent
            /// first; a parent of -1 becomes unset.
            /// </summary>
            public int Placement(int relativePlacement, int placementRelTo)
                => Add(string.Format(CultureInfo.InvariantCulture, StaticValues.LocalPlacement(), Reference(placementRelTo), relativePlacement));

            public int Add(int context, string representationType, int item)
                => Add(string.Format(CultureInfo.InvariantCulture, StaticValues.ShapeRepresentation(), context, representationType, item));

            /// <summary>
            /// Increments before encoding, so the first id in a file encodes 1.
            /// </summary>
            public string NextGlobalId()
            {
                globalIdCounter++;
                return EncodeId(globalIdCounter);
            }

            /// <summary>
            /// Writes the header with the project name and options.Timestamp as given, then every
            /// data line ended by '\n'.
            /// </summary>
            public string Build(IfcWriteOptions options)
            {
                StringBuilder file = new StringBuilder();
                file.Append(StaticValues.IsoStart());
                file.Append(StaticValues.Header());
                file.Append(StaticValues.FileDescription());
                file.Append(StaticValues.FileNameStart() + EscapeComment(options.ProjectName) + StaticValues.FileNameSeparator() + options.Timestamp + StaticValues.FileNameEnd());
                file.Append(StaticValues.FileSchema());
                file.Append(StaticValues.EndSection());
                file.Append(StaticValues.Data());
                foreach (string line in lines)
                    file.Append(line).Append('\n');
                file.Append(StaticValues.EndSection());
                file.Append(StaticValues.IsoEnd());
                return file.ToString();
            }

            /// <summary>
            /// Only quote characters in the project name are escaped for the header.
            /// </summary>
            private static string EscapeComment(string value)
                => (value ?? string.Empty).Replace(StaticValues.Quote(), StaticValues.EscapedQuote());
        }

        /// <summary>A plane frame used to express plate corners in local 2D coordinates.</summary>
        private sealed class LocalFrame
        {
            /// <summary>
            /// These fields are set in AddShellPlate before ToLocal2D or PointReference is used.
            /// </summary>
            public Vector3 origin;
            public Vector3 xDirection;
            public double toMetres;
            public Vector3 yDirection;
            public Writer writer;

            /// <summary>
            /// Projects the point's offset from the origin onto the two in-plane axes and scales it
            /// to metres; any offset along the normal is dropped.
            /// </summary>
            public (double x, double y) ToLocal2D(Vector3 point)
            {
                Vector3 offset = point - origin;
                return (Dot(offset, xDirection) * toMetres, Dot(offset, yDirection) * toMetres);
            }

            /// <summary>
            /// Adds a new 2D point entity and returns its reference text.
            /// </summary>
            public string PointReference((double x, double y) point)
                => StaticValues.ReferenceMark() + writer.Add(point.x, point.y).ToString();
        }

        /// <summary>Model material ids to the element entities assigned to them.</summary>
        private struct MaterialAssignments
        {
            /// <summary>
            /// Keyed by model material id; the values are element entity numbers.
            /// </summary>
            public Dictionary<int, List<int>> ElementsByMaterial;
        }
    }
}
