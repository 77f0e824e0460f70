using System;

namespace SealantTool.Protection
{
    /// <summary>
    /// Persists seal state on the piece's ZDO (a per-kind true in the flag's
    /// hashed key). An absent key reads as unsealed.
    /// </summary>
    public static class ProtectionStore
    {
        /// <summary>
        /// Indexed by the enum's integer value, so ProtectionFlag values must run 0..n-1 without
        /// gaps.
        /// </summary>
        private static readonly int[] s_keys = new int[Enum.GetValues(typeof(ProtectionFlag)).Length];
        private static readonly bool[] s_hashed = new bool[s_keys.Length];

        public static string KeyName(ProtectionFlag flag) => $"SealantTool.{flag}Sealed";

        /// <summary>
        /// Hashes each flag's key name lazily, once; for example Wet uses "SealantTool.WetSealed".
        /// </summary>
        public static int Key(ProtectionFlag flag)
        {
            int i = (int)flag;
            if (!s_hashed[i])
            {
                s_keys[i] = KeyName(flag).GetStableHashCode();
                s_hashed[i] = true;
            }
            return s_keys[i];
        }

        /// <summary>
        /// A missing or invalid view reads as unsealed rather than failing.
        /// </summary>
        public static bool Has(WearNTear piece, ProtectionFlag flag) =>
            piece && piece.m_nview && piece.m_nview.IsValid()
            && piece.m_nview.GetZDO().GetBool(Key(flag));

        /// <summary>The piece's sealant of this moment, if any.</summary>
        public static ProtectionFlag? SealantOf(ZDO zdo)
        {
            // Returns the first sealed flag in enum order; later ones are not reported.
            for (int i = 0; i < s_keys.Length; i++)
                if (zdo.GetBool(Key((ProtectionFlag)i)))
                    return (ProtectionFlag)i;
            return null;
        }
    }
}
