/*
 * Lists the license editions as an enum; Commercial is zero, the default value.
 */
namespace Valdelio.Core
{
    public enum LicenseEdition
    {
        Commercial,
        Beta,
        Evaluation,
        Maestria,
        JALDALIA,
    }
}
