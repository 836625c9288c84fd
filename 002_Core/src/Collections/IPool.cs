using Microsoft.Xna.Framework;

namespace Core.Collections
{
    #region Inferface IPool
    /// <summary>
    /// Interface used from the Pool system. It permit to clear, get stats, etc.
    /// </summary>
    public interface IPool
    {
        /// <summary>
        /// Common contract for pools, so their stats can be read and they can be cleared without
        /// knowing the item type.
        /// </summary>
        void Reset();
        int GetEffectiveSize();
        int GetReallocCount();
    }
    #endregion
}
