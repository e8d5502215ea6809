namespace Valdelio.Core.Connectors.Strand7
{
    /// <summary>The solver option line of the Strand7 deck that asks for the support reactions.</summary>
    public static class SupportsPropertyText
    {
        /// <summary>
        /// Exact spelling matters, since both words go into the deck's solver option line.
        /// </summary>
        public const string Compute = "Compute";
        public const string Reaction = "Reactions";
    }
}
