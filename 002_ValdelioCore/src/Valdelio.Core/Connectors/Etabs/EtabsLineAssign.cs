using System.Collections.Generic;

namespace Valdelio.Core.Connectors.Etabs
{
    /// <summary>
    /// A line object's assignment to a story with a section.
    /// </summary>
    public sealed class EtabsLineAssign
    {
        /// <summary>
        /// One instance is handed to every line and area assignment that has no modifiers, so
        /// writing to it through a cast would show up in all of them.
        /// </summary>
        internal static readonly IReadOnlyDictionary<string, double> EmptyModifiers =
            new Dictionary<string, double>();

        /// <summary>
        /// Only line, story and section are passed positionally; the rest default to no cardinal
        /// point, a zero angle, no release and empty modifiers.
        /// </summary>
        public EtabsLineAssign(
            string line,
            string story,
            string section,
            int? cardinalPoint = null,
            double angle = 0.0,
            string release = null,
            IReadOnlyDictionary<string, double> modifiers = null)
        {
            Line = line;
            Story = story;
            Section = section;
            CardinalPoint = cardinalPoint;
            Angle = angle;
            Release = release;
            Modifiers = modifiers ?? EmptyModifiers;
        }

        /// <summary>The line object's name.</summary>
        public string Line { get; }

        public string Story { get; }

        /// <summary>
        /// The frame (or tendon) section property name, when one was given.
        /// </summary>
        public string Section { get; }

        /// <summary>
        /// The cardinal point, when one was given.
        /// </summary>
        public int? CardinalPoint { get; }

        /// <summary>Rotation angle, in degrees; zero when none was given.</summary>
        public double Angle { get; }

        /// <summary>
        /// The release specification, verbatim, when one was given.
        /// </summary>
        public string Release { get; }

        /// <summary>
        /// The modifier values; empty when none were given.
        /// </summary>
        public IReadOnlyDictionary<string, double> Modifiers { get; }
    }
}
