using System;
using System.Collections.Generic;
using Valdelio.Core.Loads;

namespace Valdelio.Core.Sap2000
{
    /// <summary>
    /// Unit configuration of a SAP2000 <c>.s2k</c> file. SAP stores every
    /// coordinate and load value in the units of the file.
    /// </summary>
    public sealed class Sap2000Units
    {
        /// <summary>
        /// Builds the unit system from the file's unit tokens.
        /// </summary>
        /// <param name="length">Length unit token as written in the file.</param>
        /// <param name="force">Force unit token as written in the file.</param>
        public Sap2000Units(string length, string force = "KN")
        {
            // The token is stored as given, untrimmed and in its original case. Normalisation
            // happens only when a conversion factor is read, so Length still echoes the file. A
            // null length falls back to metres.
            this.Length = length ?? "M";
            // The "KN" default value covers an omitted argument only. An explicit null would
            // otherwise pass through, so it is replaced here too.
            this.Force = force ?? "KN";
        }

        /// <summary>Length unit token as written in the file.</summary>
        public string Length { get; }

        /// <summary>Force unit token as written in the file.</summary>
        public string Force { get; }

        /// <summary>Factor converting file lengths to millimetres.</summary>
        public double LengthToMillimetres
        {
            get
            {
                // Length is never null after construction, but the guard keeps this getter from
                // throwing if that changes. Trimming and invariant upper-casing let tokens such as
                // "mm" or " Ft " match the cases below.
                switch ((Length ?? string.Empty).Trim().ToUpperInvariant())
                {
                    // Millimetres are the target unit, so the factor is 1.
                    case "MM":
                        return 1.0;
                    case "CM":
                        return 10.0;
                    case "M":
                        return 1000.0;
                    // An inch is exactly 25.4 mm, so both inch tokens share this factor.
                    case "IN":
                        return 25.4;
                    case "IN_US":
                        return 25.4;
                    // A foot is 12 × 25.4 = 304.8 mm exactly.
                    case "FT":
                        return 304.8;
                    // Any unrecognised or empty token is treated as metres, the same fallback the
                    // constructor uses for a null length. A misspelt token therefore scales
                    // lengths by 1000 rather than raising an error.
                    default:
                        return 1000.0;
                }
            }
        }

        /// <summary>Factor converting file lengths to metres.</summary>
        public double LengthToMetres
        {
            // Derived from the millimetre factor, so both factors always agree. For example, "CM"
            // gives 10 / 1000 = 0.01 and "FT" gives 304.8 / 1000 = 0.3048.
            get { return LengthToMillimetres / 1000.0; }
        }


        /// <summary>Factor converting file forces to kilonewtons.</summary>
        public double ForceToKilonewtons
        {
            // Recomputed on every read from the stored token, so the conversion rules live in
            // ForceUnits alone.
            get { return ForceUnits.ToKilonewtons(Force); }
        }
    }

    /// <summary>
    /// One joint (node) of the analytical model.
    /// </summary>
    public readonly struct SapJoint
    {
        /// <summary>Joint label.</summary>
        public string Id { get; }

        /// <summary>X coordinate in file units.</summary>
        public double X { get; }

        /// <summary>Y coordinate in file units.</summary>
        public double Y { get; }

        /// <summary>Z coordinate in file units.</summary>
        public double Z { get; }

        /// <summary>
        /// No validation is done. default(SapJoint) has a null Id and all coordinates at zero, so
        /// code that reads joints should not assume an Id is present.
        /// </summary>
        public SapJoint(string id, double x, double y, double z)
        {
            this.Id = id;
            this.X = x;
            this.Y = y;
            this.Z = z;
        }
    }

    /// <summary>
    /// One frame (beam or column) seen as an I-J joint pair.
    /// </summary>
    public sealed class SapFrame
    {
        /// <summary>Frame label.</summary>
        public string Name { get; }

        /// <summary>First end joint label.</summary>
        public string JointI { get; }

        /// <summary>Second end joint label.</summary>
        public string JointJ { get; }

        /// <summary>
        /// No checks are made here. Null labels, or a frame whose two ends name the same joint, are
        /// stored as given.
        /// </summary>
        public SapFrame(string name, string jointI, string jointJ)
        {
            this.Name = name;
            this.JointI = jointI;
            this.JointJ = jointJ;
        }
    }

    /// <summary>
    /// One area (wall or slab panel) defined by its corner joints.
    /// </summary>
    public sealed class SapArea
    {
        /// <summary>Area label.</summary>
        public string Name { get; }

        /// <summary>Corner joint labels in boundary order.</summary>
        public IReadOnlyList<string> Joints { get; }

        /// <summary>
        /// The list is kept by reference. Later changes made through the caller's list show up in
        /// Joints. A null list is stored as null.
        /// </summary>
        public SapArea(string name, IReadOnlyList<string> joints)
        {
            this.Name = name;
            this.Joints = joints;
        }
    }

    /// <summary>
    /// One shape of a SD (section designer) outline, placed on the section's
    /// local frame.
    /// </summary>
    public sealed class SapSdShape
    {
        /// <summary>True for a plate shape.</summary>
        public bool IsPlate { get; internal set; }

        /// <summary>Horizontal centre of the shape in section units.</summary>
        public double XCenter { get; internal set; }

        /// <summary>Vertical centre of the shape in section units.</summary>
        public double YCenter { get; internal set; }

        /// <summary>Rotation of the shape.</summary>
        public double Rotation { get; internal set; }

        /// <summary>Shape height.</summary>
        public double Height { get; internal set; }

        /// <summary>Top width.</summary>
        public double TopWidth { get; internal set; }

        /// <summary>Top thickness.</summary>
        public double TopThick { get; internal set; }

        /// <summary>Web thickness.</summary>
        public double WebThick { get; internal set; }

        /// <summary>Bottom width.</summary>
        public double BotWidth { get; internal set; }

        /// <summary>Bottom thickness.</summary>
        public double BotThick { get; internal set; }

        /// <summary>Plate width.</summary>
        public double PlateWidth { get; internal set; }

        /// <summary>Plate thickness.</summary>
        public double PlateThick { get; internal set; }
    }

    /// <summary>
    /// One frame section: a predefined shape with its outer dimensions, or a
    /// SD section whose outline shapes are gathered into <see cref="SdShapes" />.
    /// </summary>
    public sealed class SapFrameSection
    {
        /// <summary>Section label as written in the file.</summary>
        public string Name { get; internal set; } = string.Empty;

        /// <summary>Material of the shape.</summary>
        public string Material { get; internal set; }

        /// <summary>Shape code as written in the file.</summary>
        public string Shape { get; internal set; }

        /// <summary>Outer depth in file units; null when not reported.</summary>
        public double? Depth { get; internal set; }

        /// <summary>Outer width or diameter in file units; null when not reported.</summary>
        public double? Width { get; internal set; }

        /// <summary>Flange thickness in file units; null when not reported.</summary>
        public double? FlangeThickness { get; internal set; }

        /// <summary>Web thickness in file units; null when not reported.</summary>
        public double? WebThickness { get; internal set; }

        /// <summary>Outline shapes of a SD section; empty for predefined shapes.</summary>
        public List<SapSdShape> SdShapes { get; } = new List<SapSdShape>();

        /// <summary>
        /// Only Name and SdShapes start non-null: Name is empty and the shape list is empty.
        /// Material, Shape and the dimensions stay null until the reader fills them through the
        /// internal setters.
        /// </summary>
        public SapFrameSection()
        {
        }
    }

    /// <summary>
    /// One area section: deck, slab or wall shell properties.
    /// </summary>
    public sealed class SapAreaSection
    {
        /// <summary>Section label.</summary>
        public string Name { get; internal set; } = string.Empty;

        /// <summary>Material of the section.</summary>
        public string Material { get; internal set; }

        /// <summary>Shell type as written in the file.</summary>
        public string Type { get; internal set; }

        /// <summary>Shell thickness in file units.</summary>
        public double? Thickness { get; internal set; }
    }

    /// <summary>
    /// One frame-section insertion point: how a frame is anchored on its line.
    /// </summary>
    public sealed class SapInsertion
    {
        /// <summary>Frame this insertion belongs to.</summary>
        public string Frame { get; internal set; } = string.Empty;

        /// <summary>Cardinal point on the section, or null when not given.</summary>
        public int? CardinalPoint { get; internal set; }

        /// <summary>X offset at end I, file units.</summary>
        public double OffsetXI { get; internal set; }

        /// <summary>Y offset at end I, file units.</summary>
        public double OffsetYI { get; internal set; }

        /// <summary>Z offset at end I, file units.</summary>
        public double OffsetZI { get; internal set; }

        /// <summary>X offset at end J, file units.</summary>
        public double OffsetXJ { get; internal set; }

        /// <summary>Y offset at end J, file units.</summary>
        public double OffsetYJ { get; internal set; }

        /// <summary>Z offset at end J, file units.</summary>
        public double OffsetZJ { get; internal set; }
    }

    /// <summary>
    /// Joint restraint pattern: which translations and rotations a joint fixes.
    /// </summary>
    public sealed class SapRestraint
    {
        /// <summary>Joint label.</summary>
        public string Joint { get; internal set; } = string.Empty;

        /// <summary>True when translation along X is fixed.</summary>
        public bool U1 { get; internal set; }

        /// <summary>True when translation along Y is fixed.</summary>
        public bool U2 { get; internal set; }

        /// <summary>True when translation along Z is fixed.</summary>
        public bool U3 { get; internal set; }

        /// <summary>True when rotation about X is fixed.</summary>
        public bool R1 { get; internal set; }

        /// <summary>True when rotation about Y is fixed.</summary>
        public bool R2 { get; internal set; }

        /// <summary>True when rotation about Z is fixed.</summary>
        public bool R3 { get; internal set; }
    }

    /// <summary>
    /// One material: its stiffness and mass properties.
    /// </summary>
    public sealed class SapMaterial
    {
        /// <summary>Material label.</summary>
        public string Name { get; internal set; } = string.Empty;

        /// <summary>Material type as written in the file.</summary>
        public string Type { get; internal set; }

        /// <summary>Young's modulus in file force units per file length squared.</summary>
        public double? E { get; internal set; }

        /// <summary>Poisson's ratio.</summary>
        public double? Poisson { get; internal set; }

        /// <summary>Unit weight in file units.</summary>
        public double? UnitWeight { get; internal set; }

        /// <summary>Display colour.</summary>
        public string Color { get; internal set; }
    }

    /// <summary>
    /// One term of a load combination: a load case and its scale factor.
    /// </summary>
    public sealed class SapComboComponent
    {
        /// <summary>Name of the included load case.</summary>
        public string CaseName { get; internal set; } = string.Empty;

        /// <summary>Scale factor applied to the case results.</summary>
        public double ScaleFactor { get; internal set; }
    }

    /// <summary>
    /// One load combination. The <see cref="Type" /> keeps SAP wording.
    /// </summary>
    public sealed class SapCombo
    {
        /// <summary>Combination name the result cases refer to.</summary>
        public string Name { get; internal set; } = string.Empty;

        /// <summary>Combination type as SAP wrote it.</summary>
        public string Type { get; internal set; }

        /// <summary>Case components with their scale factors.</summary>
        public List<SapComboComponent> Components { get; } = new List<SapComboComponent>();

        /// <summary>
        /// Components starts empty and has no setter. Terms are added to this one list and never
        /// replace it, so a combo with no parsed terms keeps an empty list rather than null.
        /// </summary>
        public SapCombo()
        {
        }
    }

    /// <summary>
    /// One distributed load assigned to a frame, in file units.
    /// </summary>
    public sealed class SapFrameLoad
    {
        /// <summary>Frame the load is assigned to.</summary>
        public string Frame { get; internal set; } = string.Empty;

        /// <summary>Load pattern the load belongs to.</summary>
        public string LoadPat { get; internal set; } = string.Empty;

        /// <summary>Coordinate system of the load.</summary>
        public string CoordSys { get; internal set; }

        /// <summary>Load direction as written in the file.</summary>
        public string Dir { get; internal set; }

        /// <summary>Force per file length at the load start.</summary>
        public double FOverLA { get; internal set; }

        /// <summary>Force per file length at the load end.</summary>
        public double FOverLB { get; internal set; }

        /// <summary>Start of the loaded segment as a fraction of frame length.</summary>
        public double RelDistA { get; internal set; }

        /// <summary>End of the loaded segment as a fraction of frame length.</summary>
        public double RelDistB { get; internal set; }
    }

    /// <summary>
    /// One uniform area load on an area object.
    /// </summary>
    public sealed class SapAreaLoad
    {
        /// <summary>Area object the load is assigned to.</summary>
        public string Area { get; internal set; } = string.Empty;

        /// <summary>Load pattern the load belongs to.</summary>
        public string LoadPat { get; internal set; } = string.Empty;

        /// <summary>Load direction as written in the file.</summary>
        public string Dir { get; internal set; }

        /// <summary>Uniform load intensity in file units.</summary>
        public double UnifLoad { get; internal set; }

        /// <summary>Load distribution type as written in the file.</summary>
        public string DistType { get; internal set; }
    }

    /// <summary>
    /// One concentrated force assigned to a joint.
    /// </summary>
    public sealed class SapJointForce
    {
        /// <summary>Joint the force is assigned to.</summary>
        public string Joint { get; internal set; } = string.Empty;

        /// <summary>Load pattern the force belongs to.</summary>
        public string LoadPat { get; internal set; } = string.Empty;

        /// <summary>Force along global X in file units.</summary>
        public double F1 { get; internal set; }

        /// <summary>Force along global Y in file units.</summary>
        public double F2 { get; internal set; }

        /// <summary>Force along global Z in file units.</summary>
        public double F3 { get; internal set; }
    }

    /// <summary>
    /// One temperature load applied to a frame or an area object.
    /// </summary>
    public sealed class SapTemperatureLoad
    {
        /// <summary>Frame or area object the load is assigned to.</summary>
        public string Object { get; internal set; } = string.Empty;

        /// <summary>Load pattern the load belongs to.</summary>
        public string LoadPat { get; internal set; } = string.Empty;

        /// <summary>Temperature value as written in the file.</summary>
        public double Temp { get; internal set; }

        /// <summary>True for area objects, false for frames.</summary>
        public bool IsArea { get; internal set; }
    }
}
