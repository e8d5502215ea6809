namespace Valdelio.Core.Connectors.Etabs
{
    /// <summary>
    /// A point object's assignment to a story, including any restraint (support) and spring.
    /// </summary>
    public sealed class EtabsPointAssign
    {
        /// <summary>
        /// Creates the assignment. Restraint and SpringProp may both be null.
        /// </summary>
        public EtabsPointAssign(
            string point,
            string story,
            string restraint,
            string springProp = null)
        {
            // Nothing is checked here, so an assignment with neither restraint nor spring is still
            // a valid object that only records the story.
            Point = point;
            Story = story;
            Restraint = restraint;
            SpringProp = springProp;
        }

        /// <summary>The point object's name.</summary>
        public string Point { get; }

        public string Story { get; }

        /// <summary>
        /// The restraint name; null when none was assigned.
        /// </summary>
        public string Restraint { get; }

        /// <summary>
        /// The spring property name; null when the assignment has no point-object spring.
        /// </summary>
        public string SpringProp { get; }
    }
}
