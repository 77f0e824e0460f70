namespace SealantTool.Protection;

/// <summary>
/// Why a piece won't take more sealant. The client checks this before sending; the server checks
/// again and logs the reason when it refuses.
/// </summary>
public enum SealRefusal
{
    /// <summary>
    /// None is the only value that lets a seal go ahead.
    /// </summary>
    None,
    NotNeeded,
    NotPlayerBuilt,
    AlreadySealed,
}
