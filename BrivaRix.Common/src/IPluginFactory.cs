using Plugin;
using Plugin.MiniGame;
using Slots.Common.Lobby.Model.Games;

namespace BrivaRix.Common
{
    /// <summary>
    /// Builds the slot and bonus game plugins for a game subtype.
    /// </summary>
    public interface IPluginFactory
    {
        bool IsSlotSupported(GameSubType gameInfo);

        IPlugin CreateSlot(GameSubType gameInfo);

        bool ContainsSlotGame(GameSubType gameInfo);

        bool IsBonusGameSupported(int gameSubTypeId);

        IPlugin CreateBonusGame(GameSubType gameInfo, StartParams startParams);

        string GetSlotName(int gameSubTypeId);
    }
}
