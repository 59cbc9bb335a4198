/*
 * Level-up data from DOS, holding LevelRewards.
 */
using Slots.Common.Plugin.Model;

namespace Slots.Common.Lobby.Model.DOS
{
    public class DosLevelUpInfo
    {
        public LevelRewards levelRewards { get; set; }
    }
}
