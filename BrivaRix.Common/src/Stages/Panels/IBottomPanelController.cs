/*
 * Bottom panel contract that attaches to a lobby stage, updates every frame and switches
 * visibility and decoration. It also clears and updates the gift counter, toggles promotion
 * indicators and is disposable.
 */
using System;
using BrivaRix.Common.Stages.Lobby;
using Evtero;

namespace BrivaRix.Common.Stages.Panels
{
    public interface IBottomPanelController : IDisposable
    {
        bool IsPanelVisible { get; set; }
        void Attach(LobbyStage lobbyStage);
        void ClearGiftCounter();
        void HideDecoration();
        void ShowDecoration();
        void Unload();
        void Update(GameTime time);
        void UpdateGiftCounter();
        void ChangePromotionIndicatorsVisibility(bool hyperPowerIndicatorEnabled, bool recentPayer);
    }
}
