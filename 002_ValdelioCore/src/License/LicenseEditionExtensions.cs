namespace Valdelio.Core
{
    public static class LicenseEditionExtensions
    {
        /// <summary>
        /// The first key segment that marks a key of this edition: the edition's
        /// name, upper case, cut to one segment's five characters.
        /// </summary>
        public static string EditionToken(this LicenseEdition edition)
        {
            var name = edition.ToString().ToUpperInvariant();
            return name.Length > 5 ? name.Substring(0, 5) : name;
        }
    }
}
