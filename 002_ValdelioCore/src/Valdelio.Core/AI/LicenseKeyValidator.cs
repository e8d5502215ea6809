/*
 * Checks product key shape and builds a LicenseInfo from a valid key. Parse calls IsWellFormed
 * first and then picks the edition from the key's leading token.
 */
using System;
using System.Linq;

namespace Valdelio.Core;

public static class LicenseKeyValidator
{
    private const int KeySegments = 4;
    private const int SegmentLength = 5;

    /// <summary>
    /// The key is trimmed and uppercased before the check, so "abcde-12345-fghij-67890" passes. It
    /// must split on '-' into exactly four parts of five ASCII letters or digits each.
    /// </summary>
    public static bool IsWellFormed(string productKey)
    {
        if (string.IsNullOrWhiteSpace(productKey))
        {
            return false;
        }

        var parts = productKey.Trim().ToUpperInvariant().Split('-');
        return parts.Length == KeySegments
            && parts.All(p => p.Length == SegmentLength && p.All(c => (c is >= 'A' and <= 'Z') || (c is >= '0' and <= '9')));
    }

    public static LicenseInfo? Parse(string productKey)
    {
        // A malformed key yields null rather than an exception.
        if (!IsWellFormed(productKey))
        {
            return null;
        }

        var normalized = productKey.Trim().ToUpperInvariant();
        // The comparison is ordinal on the uppercased key, and any key without the Maestria token
        // falls to JALDALIA.
        var edition = normalized.StartsWith(LicenseEdition.Maestria.EditionToken(), StringComparison.Ordinal)
            ? LicenseEdition.Maestria
            : LicenseEdition.JALDALIA;
        return new LicenseInfo(normalized, edition);
    }
}
