/*
 * Holds six immutable release flags, three for translations and three for rotations, with preset
 * combinations and a compact text form.
 */
namespace Valdelio.Core.Properties
{
    public readonly struct BeamRelease
    {
        public BeamRelease(bool tx, bool ty, bool tz, bool rx, bool ry, bool rz)
        {
            Tx = tx; Ty = ty; Tz = tz; Rx = rx; Ry = ry; Rz = rz;
        }

        public bool Tx { get; }
        public bool Ty { get; }
        public bool Tz { get; }
        public bool Rx { get; }
        public bool Ry { get; }
        public bool Rz { get; }

        /// <summary>Fully fixed — no DOF released.</summary>
        public static BeamRelease None => new BeamRelease(false, false, false, false, false, false);

        /// <summary>Rotations released.</summary>
        public static BeamRelease Pinned => new BeamRelease(false, false, false, true, true, true);

        /// <summary>
        /// Releases only Ry and Rz; Rx and all three translations stay fixed.
        /// </summary>
        public static BeamRelease Moment => new BeamRelease(false, false, false, false, true, true);

        public bool Any => Tx || Ty || Tz || Rx || Ry || Rz;

        public override string ToString()
        {
            if (!Any) return "None";
            // Each flag prints its letter when set and a dash otherwise, in Tx..Rz order, so
            // Pinned prints ---RRR and Moment prints ----RR.
            return (Tx ? "T" : "-") + (Ty ? "T" : "-") + (Tz ? "T" : "-") + (Rx ? "R" : "-") + (Ry ? "R" : "-") + (Rz ? "R" : "-");
        }
    }
}
