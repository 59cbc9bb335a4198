/*
 * The state of one progressive as SpinResult lists them: its checkpoints, current progress against
 * size, coin prize pool, and two separately settable active flags.
 */
using System.Collections.Generic;

namespace Slots.Common.Plugin.Model
{
    public class ProgressiveState
    {
        public int id { get; set; }
        public List<ProgressiveCheckpoint> checkpoints { get; set; }
        public int currentProgress { get; set; }
        public int progressiveSize { get; set; }
        public double coinsPrizePool { get; set; }
        public bool isActive { get; set; }
        public bool active { get; set; }
    }
}
