/*
 * Reply to a DOS collect, carrying level-up info.
 */
namespace Slots.Common.Lobby.Model.DOS
{
    public class DOSCollectResponse
    {
        public DosLevelUpInfo dosLevelUpInfo { get; set; }
    }
}
