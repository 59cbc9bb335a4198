/*
 * Holds anticipation state that one stop series shares across engines: a counter array and a lock
 * array, both sized by the largest anticipation icon count, plus a map from reel engine to
 * stop-attempt actions.
 */
using System.Collections.Generic;
using Evtero.Actions;
using ReelsEngine;

namespace Plugin.Common.Slot.MultiEngine.Actions
{
    class MultiAnticipationParameter
    {
        public int[] AllSuccessAttempts;
        public readonly Dictionary<ReelEngine, IEnumerable<AbstractIntervalAction>> StopAttemptsActiovators = new Dictionary<ReelEngine, IEnumerable<AbstractIntervalAction>>();

        private readonly bool[] _isLocked;

        public MultiAnticipationParameter(int maxAnticipationIconsCount)
        {
            AllSuccessAttempts = new int[maxAnticipationIconsCount];
            _isLocked = new bool[maxAnticipationIconsCount];
        }

        public bool IsLocked(int index)
        {
            return _isLocked[index];
        }

        /// <summary>
        /// A lock only goes one way: once an index is true, later calls with false leave it true.
        /// </summary>
        public void TrySetLocked(int index, bool enable)
        {
            if(!_isLocked[index])
            {
                _isLocked[index] = enable;
            }
        }
    }
}
