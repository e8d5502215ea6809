namespace Valdelio.Core.Localization
{
    /// <summary>Default texts of the ETABS export options.</summary>
    public static class Strings
    {
        /// <summary>Title written in the .e2k header.</summary>
        public const string EtabsTitle1 = "Exported from Valdelio";

        /// <summary>Live load reduction method: live loads are not reduced.</summary>
        public const string IdNotReducible = "Not Reducible";
    }
}
