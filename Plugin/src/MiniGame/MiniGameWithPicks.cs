/*
 * Runs a two-stage pick minigame: a LobbyRound where a room is chosen, then a KabukiRoundWithPicks
 * whose scene number follows that choice. Create starts with the lobby; on restore it either
 * replays the lobby choice or rebuilds the room round directly. ProcessResponse hooks
 * GotoNextRound onto the lobby's finish, and GotoNextRound disposes the lobby, builds the room
 * round and sets its picks counter. m_currRound is the shared state that names the room scene and
 * its music.
 */
namespace Plugin.MiniGame
{
	using System;

	using ValvoRix.Infrastructure.Helpers;

	using Evtero;
	using Evtero.Content;

	using Plugin.Common.Minigame.SmartMiniGameV2;

	using Slots.Common;
	using Slots.Common.Plugin;
	using Slots.Common.Plugin.Model;

	public class MiniGameWithPicks : SmartMiniGamePluginV2
	{
		/// <summary>
		/// When set, the lobby is created through CreateLobby instead of Create.
		/// </summary>
		protected bool m_isNeedInitExecuter;

	    protected MiniGameWithPicks(int gameId, int gameSubId, GameService gameService, StartParams startParams) : base(gameId, gameSubId, gameService, startParams)
		{
		}

		public override void Create(SlotsGame game, IContentManager commonContentManager)
		{
			base.Create(game, commonContentManager);

		    if (this.m_isMinigameRestored)
		    {
		        // Neither icons nor values means the restore is still at the lobby stage. The
		        // chosen room and the fail counts come from the NUMBER_OF_ROOM and FAILS values,
		        // and the lobby's selection animation is replayed so that its finish leads to
		        // GotoNextRound.
		        if (this.m_response.icons == null && this.m_response.values == null)
		        {
		            this.CreateLobbyRound();

                    this.m_currentRound.SetRoundTouchable(false);

		            this.m_response.userSelection = this.m_response.GetAdditionalValue("NUMBER_OF_ROOM", 0);
		            this.m_response.icons = this.m_response.GetAdditionalValueList<int>("FAILS");

		            this.m_currentRound.FinishAnimationCompleted += this.GotoNextRound;
		            this.m_currentRound.StartSelectedAnimation(this.m_response.userSelection, this.m_response);
		        }
                else
                {
                    // Otherwise the room round is rebuilt directly; NUMBER_OF_ROOM 2 gives round 3
                    // and scene3.object.
                    this.m_currRound = this.m_response.GetAdditionalValue("NUMBER_OF_ROOM", 0) + 1;

                    this.CreateRound();
                    this.m_currentRound.Restore(this.m_response);
                }

		        return;
		    }

		    this.CreateLobbyRound();
		}

		private void GotoNextRound(object sender, EventArgs eventArgs)
		{
            // Unsubscribed first so the handler runs once per lobby finish.
            this.m_currentRound.FinishAnimationCompleted -= this.GotoNextRound;

            // Room rounds are numbered from 1, so selection 0 loads scene1.object.
            this.m_currRound = this.m_response.userSelection + 1;

			var round = this.m_currentRound;
            if (round != null)
			{
				this.RemoveFromMainScene(round.Scene, true);
				round.Dispose();
			}

			this.CreateRound();
			var longList = this.m_response.GetAdditionalValueList<int>("FAILS");
			// The picks counter comes from FAILS at the selected room when that list exists,
			// otherwise from icons at the same index.
			this.m_currentRound.SetPicksCounter(longList != null ? longList[this.m_response.userSelection] : this.m_response.icons[this.m_response.userSelection]);

			if (this.m_isMinigameRestored && this.m_response.values != null)
			{
				this.m_currentRound.Restore(this.m_response);
			}
		}

		private void CreateLobbyRound()
		{
            XmlNode config = null;
            if (this.m_configFile != null)
            {
                config = this.m_configFile.Root.Element("intro");
            }
            // Restored games use the recovery scene.
            var round = new LobbyRound(this.m_game, this.m_isMinigameRestored ? @"bonus/intro/scene_recovery.object" : @"bonus/intro/scene.object", config, 1)
			{
				ShareResult = _socialService.IsSharingEnabled(),
				IsSharingActive = _socialService.IsSharingActive
			};
			if (this.m_isNeedInitExecuter)
			{
				round.CreateLobby(this.m_roundContentManager, this.m_response, this.m_soundManager, this.m_startParams, false, true);
			}
			else
			{
				round.Create(this.m_roundContentManager, this.m_response, this.m_soundManager, this.m_startParams);
			}
			this.m_currentRound = round;
			this.m_currentRound.RoundItemSelected += RoundItemSelected;
			this.m_rootScene.AddChild(this.m_currentRound.Scene);

			this.m_soundManager.Play("intro_bg_music", false, false);
		}

		private void CreateRound()
		{
            XmlNode config = null;
            if (this.m_configFile != null)
            {
                config = this.m_configFile.Root.Element("round1");
            }
            // The scene path joins GetRoundPath with the round number; for example, MiniGame32
            // round 3 loads bonus/round/scene3.object.
            this.m_currentRound = new KabukiRoundWithPicks(this.m_game, this.GetRoundPath() + string.Format("scene{0}.object", this.m_currRound), config, this.m_currRound)
			{
				ShareResult = _socialService.IsSharingEnabled(),
				IsSharingActive = _socialService.IsSharingActive
			};
			// Touch stays off while the round is created and attached, and is enabled at the end.
			this.m_currentRound.SetRoundTouchable(false);
			this.m_currentRound.FinishAnimationCompleted += this.CurrentRoundOnFinishAnimationCompleted;
			this.m_currentRound.Create(this.m_roundContentManager, this.m_response, this.m_soundManager, this.m_startParams);
            this.m_currentRound.RoundItemSelected += this.RoundItemSelected;
            this.m_rootScene.AddChild(this.m_currentRound.Scene);
			this.m_currentRound.SetRoundTouchable(true);

            this.m_soundManager.Stop("intro_bg_music");
			// The intro music is stopped and roundN_bg_music is started, where N is m_currRound.
			this.m_soundManager.Play(string.Format("round{0}_bg_music", this.m_currRound), false, false);
		}

		protected override void ProcessResponse(BonusLevelResponse response, int localSelection)
		{
		    // A pick in the lobby records the room and arms GotoNextRound for when the lobby
		    // finishes; picks in a room round go straight to the animation.
		    if (this.m_currentRound is LobbyRound)
		    {
		        this.m_currRound = localSelection;
		        this.m_currentRound.FinishAnimationCompleted += this.GotoNextRound;
		    }

		    this.m_currentRound.StartSelectedAnimation(localSelection, response, this.m_isMinigameFinished);
		}
	}
}
