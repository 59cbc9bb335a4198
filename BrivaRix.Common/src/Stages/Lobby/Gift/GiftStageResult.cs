/*
 * A stage result carrying a flag for opening the free spin chooser, plus an optional exception
 * forwarded to the base result.
 */
using System;

namespace BrivaRix.Common.Stages.Lobby.Gift
{
    public class GiftStageResult : StageResultWithException
    {
        public bool OpenFreeSpinChooser { get; set; }

        public GiftStageResult(bool openFreeSpinChooser, Exception ex = null)
            : base(ex)
        {
            OpenFreeSpinChooser = openFreeSpinChooser;
        }
    }
}
