/*
 * Wraps another icon enumerator and forwards every call to it. It changes only the ids returned:
 * an id at or above the secret entry threshold becomes the secret icon id from GetNext, and its
 * revealed icon from GetInitial.
 */
using System.Collections.Generic;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot102
{
    internal class SecretSymbolIconEnumerator : IIconEnumerator
    {
        private readonly IIconEnumerator _baseEnumerator;
        private readonly ISecretSymbolSlotParameters _parameters;

        public SecretSymbolIconEnumerator(IIconEnumerator baseEnumerator, ISecretSymbolSlotParameters parameters)
        {
            _baseEnumerator = baseEnumerator;
            _parameters = parameters;
        }

        public void SetInitialReels(List<List<int>> initialReels)
        {
            _baseEnumerator.SetInitialReels(initialReels);
        }

        public void SetSpinedReels(List<List<int>> spinedReels)
        {
            _baseEnumerator.SetSpinedReels(spinedReels);
        }

        public int GetNext(int reelIndex, uint entityEnumerationIndex)
        {
            var to = _baseEnumerator.GetNext(reelIndex, entityEnumerationIndex);
            // Example: with SecretIconsEntry 100, a base id of 104 comes back as SecretIconId,
            // while 12 passes through unchanged.
            return to >= _parameters.SecretIconsEntry ? _parameters.SecretIconId : to;
        }

        public int GetInitial(int reelIndex, uint entityEnumerationIndex)
        {
            var to = _baseEnumerator.GetInitial(reelIndex, entityEnumerationIndex);
            // Unlike GetNext, initial reels get the revealed icon, so ids supplied at start never
            // show as the secret icon.
            return to >= _parameters.SecretIconsEntry ? _parameters.SecretToIcon(to) : to;
        }

        public void SetWinTapes(int reel, IEnumerable<int> tapes)
        {
            _baseEnumerator.SetWinTapes(reel, tapes);
        }

        public void SetWinIndex(int reel, int line, int winIndex)
        {
            _baseEnumerator.SetWinIndex(reel, line, winIndex);
        }

        public void SetMappedWinIndex(int reel, int line, uint enumerationId)
        {
            _baseEnumerator.SetMappedWinIndex(reel, line, enumerationId);
        }
    }
}
