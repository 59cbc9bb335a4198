/*
 * Builds and manages lobby game icons as Buttons keyed by game sub-type id, for page, contest or
 * featured locations, plus coming-soon icons. It also adds and removes download, lock-animation
 * and jackpot-pool overlays. Icon makers take a bigIcon flag defaulting to false. CreateIcon also
 * takes forceLocked and addOverlays, which defaults to true.
 */
using Evtero.Scene;
using Evtero.SceneV2.Widgets;

using Slots.Common.Lobby.Model.Games;

namespace BrivaRix.Common.Screens
{
    public enum GameIconLocation
    {
        Page,
        Contest,
        Featured
    }
    public interface IGameIconFactory
    {
        Button GetMachineIcon(int gameSubTypeId, bool bigIcon = false);

        Button CreateIcon(int gameSubTypeId, GameIconLocation gameIconLocation, bool forceLocked, bool addOverlays = true, bool bigIcon = false);

        Button CreateComingSoonIcon(bool bigIcon);

        void AddDownloadIcon(SceneObject icon, bool bigIcon = false);

        void RemoveDownloadIcon(SceneObject icon);

        void DestroyIcon(SceneObject icon);

        void UpdateIconOverlay(int gameSubTypeId);

        void HideLockedAnimation();

        void ShowLockedAnimation(Button icon, GameSubType gameInfo);

        void AddJackpotIconOverlay(int gameSubTypeId);

        void RemoveJackpotIconOverlay(int gameSubTypeId);

        void UpdateJackpotIconOverlay(int gameSubTypeId, string poolString);
    }
}
