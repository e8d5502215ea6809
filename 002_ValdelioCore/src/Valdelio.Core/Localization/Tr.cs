namespace Valdelio.Core.Sections
{
    /// <summary>Texts of the section drawings and of the default section materials.</summary>
    public static class Tr
    {
        /// <summary>Dimension labels of <see cref="SectionDrawing"/> and its placeholder for a missing name.</summary>
        public static class Helpers
        {
            public const string Na = "n/a";
            public const string Height = "h";
            public const string Width = "b";
            public const string FlangeThickness = "tf";
            public const string WebThickness = "tw";
            public const string WallThickness = "t";
            public const string Diameter = "Ø";
            public const string SizeY = "Y";
            public const string SizeZ = "Z";
            public const string LegVertical = "L";
        }

        /// <summary>Names of the default materials of <see cref="SectionDefaults"/>.</summary>
        public static class MaterialNames
        {
            public const string Steel = "Steel";
            public const string Concrete = "Concrete";
        }
    }
}
