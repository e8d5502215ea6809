namespace Valdelio.Core.Model
{
    /// <summary>A structural property with an optional stable identity.</summary>
    public abstract class Property
    {
        protected Property(string id, string name)
        {
            // Null id or name becomes empty, so both are non-null after construction; the setters
            // still accept null.
            Id = id ?? string.Empty;
            Name = name ?? string.Empty;
        }

        /// <summary>
        /// Stable handle of the property. Empty when it has none.
        /// </summary>
        public string Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// A beam-type property with an optional cross section and material.
    /// </summary>
    public sealed class BeamProperty : Property
    {
        /// <summary>
        /// Defaults give no stable identity and the name "Beam".
        /// </summary>
        public BeamProperty(string id = "", string name = "Beam")
            : base(id, name)
        {
        }

        public Valdelio.Core.Sections.CrossSection Section { get; set; }
        public Material Material { get; set; }
        public BeamType Type { get; set; }

        public override string ToString() => "[Beam Sect. " + Name + "]";
    }
}
