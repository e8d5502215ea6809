namespace Valdelio.Core
{
    public enum LicenseEdition
    {
        Commercial,
        Beta,
        Evaluation,
    }
}
