namespace Valdelio.Core.Connectors.Etabs
{
    /// <summary>
    /// A story (level) as defined in the ETABS model.
    /// </summary>
    /// <remarks>
    /// A story may be defined by height or by an explicit elevation; <see cref="Elevation"/>
    /// starts unset and is filled in once the whole story list has been read.
    /// </remarks>
    public sealed class EtabsStory
    {
        /// <summary>
        /// Creates a story. <see cref="Elevation"/> is supplied later, once the ordered story
        /// list has been walked.
        /// </summary>
        public EtabsStory(string name, double? height, double? elevation)
        {
            Name = name;
            Height = height;
            // Height and elevation are both optional and not cross-checked. Elevation stays 0
            // until it is set, so reading it before the story list is walked gives zero rather
            // than the real level.
            ExplicitElevation = elevation;
        }

        /// <summary>The story name exactly as it appears in the model.</summary>
        public string Name { get; }

        /// <summary>The story height when it was defined by height; <c>null</c> otherwise.</summary>
        public double? Height { get; }

        /// <summary>The explicit elevation, when one was given.</summary>
        public double? ExplicitElevation { get; }

        /// <summary>
        /// The absolute elevation of the story. Set after construction.
        /// </summary>
        public double Elevation { get; internal set; }
    }
}
