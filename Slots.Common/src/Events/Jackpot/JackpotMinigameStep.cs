/*
 * One minigame step: a settable, possibly null list of options.
 */
using System.Collections.Generic;

namespace Slots.Common.Events.Jackpot
{
    public class JackpotMinigameStep
    {
        public List<JackpotMinigameOption> options { get; set; }
    }
}
