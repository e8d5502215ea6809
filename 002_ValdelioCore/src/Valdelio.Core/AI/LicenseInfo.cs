/*
 * Immutable pair of a normalized key and its edition; ToString puts the edition in brackets before
 * the key.
 */
namespace Valdelio.Core;

public sealed class LicenseInfo
{
    public LicenseInfo(string normalizedKey, LicenseEdition edition)
    {
        NormalizedKey = normalizedKey;
        Edition = edition;
    }

    public string NormalizedKey { get; }

    public LicenseEdition Edition { get; }

    public override string ToString() => $"[{Edition}] {NormalizedKey}";
}
