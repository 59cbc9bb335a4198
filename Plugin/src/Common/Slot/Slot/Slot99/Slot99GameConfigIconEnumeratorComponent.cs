/*
 * Prepares the icon enumerator on game start. When the restored state has free spins left and the
 * next spin is not a gift, the initial reels get the same Slot99Builder.ChangeIcons rewrite used
 * for live spins.
 */
using System.Collections.Generic;

using Plugin.Common.Slot.Factory.Components;

using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot99
{
    internal class Slot99GameConfigIconEnumeratorComponent : GameConfigIconEnumeratorComponent
    {
        protected override void PrepareEnumerator()
        {
            _iconEnumerator.SetSpinedReels(GetSpinedReels);

            List<List<int>> initialReels = GetInitialReels;

            var spinResponse = _responseWrapper.REStartGameResponse;
            if (spinResponse.CurrentFreeSpins > 0 && !spinResponse.SpinResponse.IsNextSpinWillBeGift)
            {
                Slot99Builder.ChangeIcons(initialReels);
            }

            _iconEnumerator.SetInitialReels(initialReels);
        }
    }
}
