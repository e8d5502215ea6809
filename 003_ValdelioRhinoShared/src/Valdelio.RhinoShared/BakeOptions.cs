/*
 * Holds the bake settings: a name prefix and four on/off switches. KeyPrefix falls back to the
 * table default when the prefix is blank, and appends the table suffix once.
 */
using Localization;

namespace Valdelio.RhinoShared;

public sealed class BakeOptions
{
	public const string DefaultPrefix = "Valdelio";

	public string Prefix { get; set; } = StringTable.GetString112();

	public bool ByType { get; set; }

	public bool PropertyLayer { get; set; }

	public bool SolidSweep { get; set; }

	public bool ShellsAsSurfaces { get; set; }

	public string KeyPrefix()
	{
		string prefix = string.IsNullOrWhiteSpace(Prefix) ? StringTable.GetString112() : Prefix.Trim();
		// The ordinal check keeps the suffix from doubling, so an already suffixed prefix comes
		// back unchanged.
		if (!prefix.EndsWith(StringTable.GetString113(), StringComparison.Ordinal))
			return prefix + StringTable.GetString113();
		return prefix;
	}
}
