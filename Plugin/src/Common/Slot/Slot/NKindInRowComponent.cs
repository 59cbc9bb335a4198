/*
 * Looks at a finished spin's win lines and, when a line scores high enough, sends an NKindeInRow
 * message carrying the awaiter, that score and a fixed scene path. It does nothing when any of the
 * three components checked in CanRun has a stored message, or when the spin reports free spins.
 * Each line with more than three positions is scored by looking up every position's icon in the
 * visible reels, and icons from a fixed list count two; only the best line's score is used. Load
 * must run before Run, because it sets the column count that turns positions into reel
 * coordinates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Plugin.Common.Slot.Events.ExtraWinEvents;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot
{
    class NKindInRowComponent : BaseExtraWinComponent
    {
        /// <summary>
        /// Icons listed here add two to a line's score instead of one.
        /// </summary>
        private readonly List<int> _doubleIconIndexes = new List<int> { 12, 13, 14, 15, 16, 17 };
        private const string SCENE_PATH = "five_of_a_kind/scene.object";

        private int _slotColumnsCount;

        /// <summary>
        /// Lowest score that sends the message; for example, five positions holding two listed
        /// icons score 5 + 2 = 7 and qualify.
        /// </summary>
        private const int MIN_COUNT_OF_KIND = 7;

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _slotColumnsCount = context.SlotParams.SlotColumns;
        }

        public override void Run(Awaiter<bool> awaiter)
        {
            var wins = _responseWrapper.SpinResult.winLines;

            if (wins != null)
            {
                if (CanRun)
                {
                    if (_responseWrapper.SpinResult.freeSpins == 0)
                    {
                        var maxKindEqualIcons = wins
                            .Where(winLineResult => winLineResult.icons.Count > 3)
                            .Select(winLineResult => winLineResult.icons)
                            .ToList();

                        if (maxKindEqualIcons.Count > 0)
                        {
                            int maxKindCount = 0;
                            foreach (var maxKindEqualIcon in maxKindEqualIcons)
                            {
                                int count = 0;
                                foreach (var i in maxKindEqualIcon)
                                {
                                    // Positions are row-major: with 5 columns, position 7 gives
                                    // column 7 % 5 = 2 and row 7 / 5 = 1, read as viewReels[1][2].
                                    var x = i % _slotColumnsCount;
                                    var y = i/_slotColumnsCount;
                                    var iconIndex = _responseWrapper.SpinResult.viewReels[y][x];

                                    if (_doubleIconIndexes.Contains(iconIndex))
                                    {
                                        count += 2;
                                    }
                                    else
                                    {
                                        count++;
                                    }
                                }
                                if (maxKindCount < count)
                                {
                                    maxKindCount = count;
                                }
                            }
                       

                            if (maxKindCount >= MIN_COUNT_OF_KIND)
                            {
                                awaiter.AddRef();
                                MachineEnvironment.EventAggregator.SendMessage(new NKindeInRow(awaiter, maxKindCount, SCENE_PATH));
                            }
                        }
                    }
                }
            }
        }

        private bool CanRun
        {
            get { return CommunicationComponentsManager.GetMessage("MegaWinComponent") == null && CommunicationComponentsManager.GetMessage("BigWinComponent") == null && CommunicationComponentsManager.GetMessage("CustomExtraWinComponent") == null; }
        }
    }
}
