/*
 * Base plugin for version-two smart minigames. Create builds the root scene, sound manager and
 * round content manager, and advances the loading screen. When the game starts restored, it
 * handles the saved message before any of that. Server responses go to the current round. At the
 * end, Finish stores the result, hooks the round's popup events, and shows the finish screen after
 * a delay. The popup's close request then sends an optional share and fires the plugin's close
 * request. Destroy unhooks those events and disposes the round.
 */
using System;
using ValvoRix.Infrastructure.Helpers;
using ValvoRix.Infrastructure.Sound;
using ValvoRix.Infrastructure.State;
using Evtero.Content;
using Evtero.Scene;
using Plugin.MiniGame;
using Slots.Common;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Minigame.SmartMiniGameV2
{
	public abstract class SmartMiniGamePluginV2 : SmartMiniGamePlugin
    {
        /// <summary>
        /// Result from the last Finish; the close handler sends it when a share was requested.
        /// </summary>
        private FinishResult m_result;
        protected bool m_needsSceneReposition = true;

		protected SmartMiniGamePluginV2(int gameId, int subGameId, GameService gameService, StartParams startParams) :
			base(gameId, subGameId, gameService, startParams)
		{ }

		protected virtual bool NeedCenterStartScreen { get { return true; } }

		protected virtual bool NeedCenterRound { get { return true; } }

        protected virtual void RoundItemSelected(object sender, RoundItemSelectedEventArgs e)
        {
            OnItemSelected(e.SelectedIndex);
        }

        public override void Create(SlotsGame game, IContentManager commonContentManager)
        {
            m_game = game;
            InitializeConfig(game);

            // The restored state is handled between the two loading-screen steps, before the root
            // scene and sound manager exist.
            m_loadingScreen.Advance(30);
            if (m_startParams.IsRestored)
                HandleRestore(m_bonusStartGameMessage);

            Log.Debug("MiniGame.Create: gameId=" + m_gameId + ", subGameId=" + m_subGameId + (m_startParams.IsRestored ? ", is restored" : ""));
            m_loadingScreen.Advance(50);

            m_globalContentManager = commonContentManager;
            m_rootScene = new SceneObject(game, commonContentManager);

            AddFooterBorder();

            // The sound package name is the common package name plus ".zip", loaded under "bonus".
            m_soundManager = ValvoRix.Infrastructure.Sound.BaseSoundManager.Manager(game, StateType.MiniGame,
                new PackageInfo(GetGameCommonPacakgeName() + ".zip", "bonus"));

            Utils.AddColorModultnEffect(m_rootScene, game);

            Scene.BlendState = m_game.RenderSupport.BlendStatesManager.NonPremultAlphaBlend;

            UpdateTotalWinText();

            m_mainScene = m_rootScene;
            // Later uses of m_response, such as building the finish result, read the start message
            // unless m_response is assigned again.
            m_response = m_bonusStartGameMessage;
            m_roundContentManager = CreateManagedContentManager(m_game.Platform, m_globalContentManager, this.GetPackageName());
            m_game.FramePulsate += OnBeforeUpdateFrame;
        }

        protected override void ProcessResponse(BonusLevelResponse response, int localSelection)
        {
            // Passes along whether the minigame has finished, so the round can queue its finish
            // animation after this pick.
            m_currentRound.StartSelectedAnimation(localSelection, response, m_isMinigameFinished);
        }

        protected virtual void GoToRound(BonusLevelResponse response, int localSelection)
        { }

        protected void CurrentRoundOnCloseRequest(object sender, CloseRequestEventArgs closeRequestEventArgs)
        {
            if (closeRequestEventArgs.IsShareEventSended)
                SendShareRequest(m_result);

            FireCloseRequest(closeRequestEventArgs);
            m_popupOpened = PopupOpened.Closed;
        }

		public override void Start()
		{
			// Rounds that set IsNeedBgMusicNotStart skip base.Start unless the minigame was
			// restored. Every other case, including no current round, starts normally.
			if (m_currentRound != null && m_currentRound.IsNeedBgMusicNotStart)
			{
				if (m_isMinigameRestored)
					base.Start();
			}
			else
				base.Start();
		}

        protected override void Finish(FinishResult result, double delay = 2000)
        {
			Finish(result, null, delay);
        }

		/// <summary>
		/// A null result closes the minigame right away, with false passed to
		/// CloseRequestEventArgs, and shows no popup.
		/// </summary>
		protected virtual void Finish(FinishResult result, int? finishStateIndex, double delay = 2000)
		{
			EnableControls(false);

			if (result != null)
			{
				m_result = result;

				m_totalWin = result.totalWin;

				OnGameFinished(result.totalWin);
				// The popup handlers are attached before the delay, so they are in place when the
				// finish screen opens.
				m_currentRound.PopupRound.CloseRequestPopup += CurrentRoundOnCloseRequest;
				m_currentRound.PopupRound.OnPlayFinishSound += PopupRoundOnOnPlayFinishSound;

				BuildDelayedAction(() =>
				{
					// The delayed action checks IsDisposed, so it does nothing if the plugin was
					// disposed while it waited.
					if (IsDisposed)
						return;

					ResultingWin = (int) result.totalWin;
					m_currentRound.PopupRound.ShowFinishScreen(result, finishStateIndex);
					m_popupOpened = PopupOpened.Finish;
				}, delay);
			}
			else
			{
				FireCloseRequest(new CloseRequestEventArgs(false));
			}
		}

        private void PopupRoundOnOnPlayFinishSound(object sender, FinishResult finishResult)
        {
            // Rounds with their own sound manager stop all sounds and play the win or lose popup
            // music. Otherwise the Oriental sub-game calls the virtual PlayFinishSound, and the
            // others call the base implementation directly.
            if (m_currentRound.IsSoundManagerFromRound())
            {
                m_soundManager.StopAll();
                m_soundManager.Play(finishResult.isWinning ? "bg_music_popup_win" : "bg_music_popup_lose");
            }
            else
                if (SubGameId == (int)MiniGameRoundType.Oriental)
                PlayFinishSound(finishResult);
            else
                base.PlayFinishSound(finishResult);
        }

        protected virtual void CurrentRoundOnFinishAnimationCompleted(object sender, EventArgs e)
		{
			// Unsubscribes first so the round's finish can start Finish only once. The result is
			// built from the response totals and whether the round was won.
			m_currentRound.FinishAnimationCompleted -= CurrentRoundOnFinishAnimationCompleted;
			Finish(new FinishResult(m_response.totalWin, m_response.totalbet, m_currentRound.IsWon, true), 2000d);
		}

		public override void Destroy()
		{
			if (m_currentRound != null)
			{
				// The round is marked destroyed before its handlers are removed and it is
				// disposed.
				m_currentRound.IsDestroyed = true;

				if (m_currentRound.PopupRound != null)
				{
					m_currentRound.PopupRound.CloseRequestPopup -= CurrentRoundOnCloseRequest;
					m_currentRound.PopupRound.OnPlayFinishSound -= PopupRoundOnOnPlayFinishSound;
				}

				m_currentRound.RoundItemSelected -= RoundItemSelected;
				m_currentRound.Dispose();
				m_currentRound = null;
			}

			base.Destroy();
		}
	}
}
