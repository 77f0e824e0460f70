namespace SealantTool;

/// <summary>The mod's version.</summary>
internal static class ModVersion
{
    /// <summary>
    /// Bump along with each release.
    /// </summary>
    internal const string Value = "0.3.1";
}
