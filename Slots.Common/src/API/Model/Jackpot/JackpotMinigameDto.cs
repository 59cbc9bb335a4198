/*
 * Mini game state: the version that PlayMinigame takes, plus the list of steps.
 */
using System.Collections.Generic;
using Slots.Common.Events.Jackpot;

namespace Slots.Common.API.Model.Jackpot
{
    public class JackpotMinigameDto
    {
        public int version { get; set; }
        public List<JackpotMinigameStep> steps { get; set; }
    }
}
