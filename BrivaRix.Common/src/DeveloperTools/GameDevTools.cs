/*
 * Dev-only game actions: opening the deposit box screen and forcing a daily bonus through a cheat
 * request. Each action first calls EnsureDevMode. Because IsDevMode returns false, that check
 * throws InvalidOperationException and neither action gets past it. The internet, latency and
 * session-test switches are plain settable flags that start as true, zero and false.
 */
namespace BrivaRix.Common.DeveloperTools
{
    using System;
    using System.Threading.Tasks;

    using BrivaRix.Common.Managers.DepositBox;
    using BrivaRix.Common.Screens;
    using BrivaRix.Common.Stages;
    using BrivaRix.Common.Stages.Lobby;
    using Core;
    using Slots.Common.Authentication;
    using Slots.Common.DeveloperTools;
    using Slots.Common.Lobby;
    using Slots.Common.Network;
    using Slots.Common;

    public class GameDevTools : IGameDevTools, IDevTools
    {
        private LobbyService _lobbyService;
        private IStageManager _stageManager;
        private readonly RequestFacade _requestFacade;
        private readonly DepositBoxController _depositBoxController;

        public GameDevTools(
            LobbyService lobbyService,
            IStageManager stageManager,
            RequestFacade requestFacade,
            DepositBoxController depositBoxController)
        {
            this._lobbyService = lobbyService;
            this._stageManager = stageManager;
            this._requestFacade = requestFacade;
            this._depositBoxController = depositBoxController;
            this.IsInternetEnabled = true;
            this.HttpLatency = 0;
        }

        public bool IsInternetEnabled { get; set; }

        public int HttpLatency { get; set; }

        public bool IsSessionTestModeEnabled { get; set; }

        public bool IsDevMode
        {
            get { return false; }
        }

        /// <summary>
        /// Guard placed at the top of each dev action; it throws whenever IsDevMode is false.
        /// </summary>
        public void EnsureDevMode()
        {
            if (!this.IsDevMode)
            {
                throw new InvalidOperationException("Dev calls are prohibited in non-dev build. Check build flags");
            }
        }

        public async Task ShowDepositBoxScreen()
        {
            this.EnsureDevMode();
            await this._depositBoxController.OpenDepositBox();
        }

        public async Task ShowDailyBonus()
        {
            this.EnsureDevMode();
            // Only runs when the current stage is the lobby; on any other stage the call does
            // nothing.
            var lobbyStage = this._stageManager.CurrentStage as LobbyStage;
            if (lobbyStage != null)
            {
                // The global overlay stays up until both awaits finish or fail, and is then
                // disposed.
                using (Static.OverlayManager.ShowGlobalOverlay())
                {
                    try
                    {
                        // SafeCall is given the cheat request together with the lobby screen, and
                        // the lobby then processes the daily bonus. A NoResponseException from
                        // either step is swallowed.
                        await this._requestFacade.SafeCall<object>(() => this._lobbyService.SendDailyBonusCheatAsync(), lobbyStage.Screen);
                        await lobbyStage.ProcessDailyBonus();
                    }
                    catch (NoResponseException)
                    {
                    }
                }
            }
        }
    }
}
