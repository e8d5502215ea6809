/*
 * Declares the connector's enums for length and force units, line and shell kinds, and load
 * targets, each numbered from zero.
 */
namespace Valdelio.Core.Connectors.Etabs
{
    public enum EtabsLengthUnit { Millimeters, Centimeters, Meters, Inches, Feet }

    public enum EtabsForceUnit { Newton, Kilonewton, Pound, Kip }

    public enum EtabsLineType { Beam, Column, Brace, Other }

    public enum EtabsShellKind { Slab, Wall, Deck, Unknown }

    public enum EtabsLoadTarget { Frame, Area, Point }
}
