namespace SealantTool.Protection;

/// <summary>
/// A sealant's effect on a piece. Each sealed piece stores one of these as a ZDO bool.
/// Names are for the console and the highlight logic - the ZDO key is <see cref="ProtectionStore.Key"/>.
/// </summary>
public enum ProtectionFlag
{
    /// <summary>
    /// Stored as an int over the network; keep existing values when adding more.
    /// </summary>
    Wet,
}
