/*
 * Runs a mini-game whose lobby offers three picks, each revealing a multiplier from the server
 * response. After a reveal animation, the chosen index selects one of three sub-game types, which
 * plays the remaining rounds. A restored session can skip the lobby: HandleRestore reads the saved
 * room and its multiplier, BuildMainScene requests that room's state, and the response starts the
 * sub-game directly. A hole-shaped transition effect is built during Create and played on the
 * start button, on Start and on any sub-game transition. m_subId, m_coefficent and
 * m_restoreSubGame carry the pick or restore forward into the sub-game, the finish path and the
 * finish formula.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ValvoRix.Infrastructure.Helpers;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Scene;
using Evtero.Scene.Resource;
using Slots.Common;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Plugin.BonusGame9;
using Slots.Common.Network.ApiRequests;

namespace Plugin.MiniGame
{
	public class MiniGame9 : SmartMiniGamePlugin
	{
		/// <summary>
		/// True until the lobby reveal ends or a restore skips the lobby; it routes GetRoundPath,
		/// OnItemSelected and ProcessResponse.
		/// </summary>
		private bool			m_isInLobby;
		/// <summary>
		/// Value meaning no room is being restored, so the lobby is shown and its music played.
		/// </summary>
		private const int		RESTORE_LOBBY_ID = -1;

		private bool m_showResult;
		
		/// <summary>
		/// Null until StartSubGame runs.
		/// </summary>
		private ISubGame9 m_subGame;
		private ActionActivator m_actionActivator;
		/// <summary>
		/// Once set, Transition returns early, so the hole effect is built at most once and reused.
		/// </summary>
		private ActionActivator m_actionActivatorForHole;

		public MiniGame9(GameService gameService, StartParams startParams)
			: base(1, 9, gameService, startParams)
		{
			m_isInLobby = true;
			m_currRound = 0;
		}

		protected override string GetRoundPath()
		{
			if(m_isInLobby) 
				return m_bonusPath + @"/lobby/";
			
			return m_subGame.ContentPath;
		}

		protected override string GetSelectionsPattern(int forRound)
		{
			return "{0}.button";
		}

		protected override int GetSelectionsAvailable(int forRound)
		{
			return 3;
		}

		/// <summary>
		/// For a restored bonus, the room number becomes the sub-game to restore and indexes the
		/// MULTIPLIERS list; e.g. room 2 with [2,3,5] gives m_coefficent 5. Otherwise the start is
		/// treated as fresh.
		/// </summary>
		protected override void HandleRestore(BonusLevelResponse bonusStartGameMessage)
		{
			if (bonusStartGameMessage.GetAdditionalValue<bool>("IS_BONUS_GAME_RESTORED"))
			{
				m_restoreSubGame = bonusStartGameMessage.GetAdditionalValue<int>("NUMBER_OF_ROOM");
				var temp = bonusStartGameMessage.GetAdditionalValueList<int>("MULTIPLIERS");
				m_coefficent = temp[m_restoreSubGame];
			}
			else
			{
				m_startParams.IsRestored = false;
			}
		}

		protected override void UpdateTotalWinText()
		{
		}

		protected override SceneObject BuildMainScene()
		{
			// Restoring into a room skips the lobby scene. A round content manager is created, the
			// room's state is requested, and m_mainScene is returned. StartSubGame fills
			// m_mainScene from the sub-game's scene when it is still null during a restore.
			if (m_startParams.IsRestored && m_restoreSubGame != RESTORE_LOBBY_ID) {
				m_isInLobby = false;
				this.m_roundContentManager = this.CreateManagedContentManager(this.m_game.Platform, this.m_globalContentManager, PluginExtensions.GetPackageName(this));
				SendSubgameRestoreRequest(m_restoreSubGame);
				return m_mainScene;
			}

			return base.BuildMainScene();
		}

		/// <summary>
		/// Left empty, so the base class's handling of the restore parameter does not run here.
		/// </summary>
		protected override void SetRestoreParam(bool restore) {}

		/// <summary>
		/// R is half the screen diagonal, a radius that reaches every corner from the center; e.g.
		/// 960x640 gives sqrt(480²+320²) ≈ 576.9. The begin object is centered and drawn below
		/// everything, the end object above everything. The begin object's radius follows each
		/// interpolated value under a t*t time function. Both objects are added when the action
		/// begins and removed when it is done. The activator is only created here, not started.
		/// </summary>
		private void Transition(object sender, EventArgs e)
		{
			if(m_actionActivatorForHole != null)
				return;
			
			var size = new Size(Utils.CoordinateSystem.Width, Utils.CoordinateSystem.Height);
			var R = (float)(Math.Sqrt(Math.Pow(size.Width/2d, 2) + Math.Pow(size.Height/2d, 2)));
			var holeBegin = new HoleTransitionEffectBeginSceneObject(m_game, m_globalContentManager);
			var pos = this.m_rootScene.Model.Position;
			pos = Vector2D.Zero;
			holeBegin.Model.Position = new Vector2D(size.Width/2f+pos.X, size.Height/2f+pos.Y);
			holeBegin.R = R;
			var holeEnd = new HoleTransitionEffectEndSceneObject(m_game, m_globalContentManager);
			holeBegin.DrawOrder = int.MinValue;
			holeEnd.DrawOrder = int.MaxValue;
			var actHoleBegin = new InterpolateAction<float>().WithParameters(600, 4, R, MathHelper.LinearInterpolation);
			actHoleBegin.TimeFunction = (t, min, max) => t*t;

			actHoleBegin.ValueChange += v => { holeBegin.R = v; };

			actHoleBegin.Beginning += () =>
			{
				m_rootScene.AddChild(holeBegin);
				m_rootScene.AddChild(holeEnd);
			};

			m_actionActivatorForHole = new ActionActivator(this.m_game, actHoleBegin);
			actHoleBegin.Done += () =>
			{
				this.m_rootScene.RemoveChild(holeBegin, ComponentRemoveMode.Optimized);
				this.m_rootScene.RemoveChild(holeEnd, ComponentRemoveMode.Optimized);
			};
		}

		protected override void OnStartBtnPressed()
		{
			base.OnStartBtnPressed();
			// The hole effect built during Create plays when the start button is pressed.
			m_actionActivatorForHole.Start();
		}
		
		protected override SceneObject CenterScene(SceneObject scene)
		{
			// On the finish screen of sub-game 1 in a 480-high coordinate system, the scene is
			// pinned at x=65 instead of being centered.
			if(m_isMinigameFinished && m_subId == 1 && Utils.CoordinateSystem.Height == 480) {
				scene.Model.Position = new Vector2D(65, scene.Model.Position.Y);
				Utils.FixSlotCoordinateSystemPosition(scene);
				return scene;
			}

			return base.CenterScene(scene);
		}

		public override void Create(SlotsGame game, IContentManager commonContentManager)
		{
			base.Create(game, commonContentManager);
			// Builds the transition here so OnStartBtnPressed and Start have an activator to run.
			Transition(this, EventArgs.Empty);
		}

		public override void Start()
		{
			// Lobby music plays only when no room is being restored.
			if(m_restoreSubGame == RESTORE_LOBBY_ID)
				m_soundManager.Play("bg_music", true);
			
			if(m_actionActivatorForHole != null)
			{
				// A one-shot Done handler lets a SubGame3 restore its results after the effect
				// ends; other sub-game types do nothing then.
				Utils.SubscribeFireOnceEvent(
					a => m_actionActivatorForHole.Action.Done += a,
					a => m_actionActivatorForHole.Action.Done -= a,
					() =>
					{
						var sg3 = m_subGame as SubGame3;
						if(sg3 != null)
							sg3.RestoreResults();
					});
				m_actionActivatorForHole.Start();
			}
		}
		
		const string TEXT_PATTERN = "{0}.text";
		const string TEXT_SELECTED_PATTERN = "{0}selected.text";
		const string TEXT_SELECTED_BORDER_PATTERN = "{0}2selected.text";

		protected override void OnItemSelected(int selection)
		{
			MiniGamePlugin.Log.Debug(string.Format("OnItemSelected: selection={0}{1}", selection, m_cheatOnNextSelection ? " (cheating)" : ""));
			if(m_isInLobby) {
				EnableControls(false);
				m_soundManager.Play("item_win");
				// The lobby pick becomes the sub-game type used by StartSubGame and GetFinishPath.
				m_subId = selection;
			}
			base.OnItemSelected(selection);
		}
		
		/// <summary>
		/// Called for a restored room. It disables controls, removes any lobby scene and calls
		/// BonusActionAsync for the room, repeating while it fails and blocking on Result. The
		/// response goes to OnResponse with the room as the selection. An AggregateException from
		/// the wait is caught, and then no response is passed on.
		/// </summary>
		private void SendSubgameRestoreRequest(int subId)
		{
			EnableControls(false);
			if (m_showResult) {
				coefficients();
			}

			if (m_mainScene != null) {
				RemoveFromMainScene(m_mainScene, true);
			}

			try {
				var boi = _requestFacade.CallAndRepeatWhileFails(() => _gameService.BonusActionAsync<BonusLevelResponse>(subId, m_startParams.LinesCount, m_startParams.Bet.id, (int)m_startParams.Bet.value, m_gameId, m_subGameId, BonusAction.None, ApiRequest.Cheat.None), CancellationToken).Result;
				
				OnResponse(boi, subId);
			} catch (AggregateException) {
			}
		}

		protected override void RollbackSelectionChanges(int userSelection, int localSelection)
		{
			if (m_subGame != null) {
				m_subGame.RollbackSelectionChanges(userSelection, localSelection);
			}
		}

		private int m_coefficent;
		/// <summary>
		/// int.MinValue until a lobby pick or a restore sets it.
		/// </summary>
		private int m_subId = int.MinValue;
		private int m_restoreSubGame = RESTORE_LOBBY_ID;
		
		protected override void ProcessResponse(BonusLevelResponse response, int localSelection)
		{
			// The reveal runs in order. First, the chosen pick's text and border play the text
			// tween for 1000, showing its multiplier. Next, the border flashes. Then the other two
			// picks show their multipliers in parallel for 1500. Last comes a 2000 pause, after
			// which the lobby is removed and the sub-game starts, unless the plugin was disposed
			// meanwhile.
			if(m_isInLobby) {
				EnableControls(false);
				Animation text = m_roundContentManager.Load<Animation[]>(GetRoundPath()+"text.tween", null)[0];
				Animation flashing = m_roundContentManager.Load<Animation[]>(GetRoundPath()+"flashing.tween", null)[0];
				var actions = new List<AbstractIntervalAction>(2);
				AbstractIntervalAction aSelected = null;
				AbstractIntervalAction aSelectedBorder = null;
				AbstractIntervalAction aFlashing = null;
				for(int i=0;i<3;++i) {
					if(i==localSelection) {
						// The chosen icon's value is the multiplier passed to the sub-game and
						// used in the finish formula; e.g. icons [2,5,3] with selection 1 gives
						// x5.
						m_coefficent = response.icons[localSelection];
						var selectedText = Scene.FindById<TextSceneObject>(String.Format(TEXT_SELECTED_PATTERN, localSelection+1));
						var selectedTextBorder = Scene.FindById<TextSceneObject>(String.Format(TEXT_SELECTED_BORDER_PATTERN, localSelection+1));
						aSelected = BuildAction(selectedText, text);
						aSelected.Duration = 1000;
						aSelected.Beginning += () => selectedText.Text = "x"+m_coefficent;
						aSelectedBorder = BuildAction(selectedTextBorder, text);
						aSelectedBorder.Duration = 1000;
						aSelectedBorder.Beginning += () => selectedTextBorder.Text = "x"+m_coefficent;
						aFlashing = BuildAction(selectedTextBorder, flashing);
					} else {
						var targetScObj = Scene.FindById<TextSceneObject>(String.Format(TEXT_PATTERN, i+1));
						var action = BuildAction(targetScObj, text);
						// Copied so each Beginning handler reads its own index rather than the
						// shared loop variable's final value.
						int index = i;
						action.Beginning += () => {
							targetScObj.Text = "x"+response.icons[index];
						};
						action.Duration = 1500;
						actions.Add(action);
					}
				}
				var otherAction = new ParallelAction(actions);
				var endAction = new EmptyAction();
				endAction.Duration = 2000;
				endAction.Done += () =>
				{
					if(m_actionActivator != null)
					{
						m_actionActivator.Stop();
						m_actionActivator = null;
						
						RemoveFromMainScene(m_mainScene, true);
					}
					m_isInLobby = false;
					if(!IsDisposed)
					{
						StartSubGame(response, localSelection);
					}
				};
				
				m_actionActivator = new ActionActivator(this.m_game, new SequenceAction(new ParallelAction(aSelected, aSelectedBorder), new ParallelAction(aFlashing), otherAction, endAction));
				m_actionActivator.Start();
			} else {
				// On restore, the first response creates the sub-game directly, using the
				// response's selection as the sub-game type.
				if (m_startParams.IsRestored && m_subGame == null) {
					m_subId = localSelection;
					StartSubGame(response, localSelection);
					return;
				}
				// The finish is hooked before ShowResult starts the animation, so it follows the
				// result animation with a 3000 delay.
				if(m_isMinigameFinished) {
					m_subGame.AnimationFinished += (sender, args) => Finish(new FinishResult(response.totalWin, response.totalbet, true, true), 3000);
				}
				m_subGame.ShowResult(response, localSelection);
			}
		}
		
		private void StartSubGame(BonusLevelResponse response, int localSelection)
		{
			ISubGame9 sg = null;
			// m_subId picks the type: 0 gives SubGame1, 1 gives ThimbleGame (told the selection),
			// 2 gives SubGame3.
			switch(m_subId) {
				case 0: sg = new SubGame1(); break;
				case 1: sg = new ThimbleGame(localSelection); break;
				case 2: sg = new SubGame3(); break;
			}
			
			// The round number is the selection plus one, so selection 0 becomes round 1.
			m_currRound = localSelection+1;
			m_subGame = sg;
			sg.ItemSelected += (s, e) => OnItemSelected(e.Selection);
			sg.AnimationTransition += Transition;
			sg.Create(m_game, m_roundContentManager, response, m_startParams, m_coefficent);
			if (m_startParams.IsRestored && m_mainScene == null) {
				m_mainScene = sg.Scene;
			}
			
			// The sub-game scene is centered only on iPad or in a 960-wide coordinate system.
			if(Utils.IsIPad || Utils.CoordinateSystem.Width == 960)
			{
				Utils.CenterScene(sg.Scene, m_game);
				Utils.FixSlotCoordinateSystemPosition(sg.Scene);
			}
			
			m_rootScene.AddChild(sg.Scene);
			// On restore the music is left as is; otherwise the lobby music stops before the
			// sub-game starts.
			if (!m_startParams.IsRestored) {
				m_soundManager.Stop("bg_music");
			}
			sg.Start();
		}

		protected override void ShowFinishScreen(FinishResult result)
		{
			// The sub-game's own music is stopped before the finish screen appears.
			if(m_subGame.Manager != null){
				m_subGame.Manager.Stop("bg_music");
			}
			base.ShowFinishScreen(result);
		}
		
		private AbstractIntervalAction BuildAction(SceneObject targetScObj, Animation targetAnimation)
		{
			return Utils.BuildAction(targetScObj, targetAnimation, new ActionBuilder(), Scene.Game);
		}

		protected override string GetFinishPath(int forRound, bool isWinning)
		{
			const string mainPath = "bonus/round{0}/win/";
			// Finish content is per sub-game; e.g. m_subId 0 gives "bonus/round1/win/".
			int round = m_subId+1;
			
			return String.Format(mainPath, round);
		}
		
		private void coefficients(){
			m_showResult = true;
		}

		public override void Destroy()
		{
			base.Destroy();
			if (m_subGame != null) {
				m_subGame.Destroy();
			}
		}

		/// <summary>
		/// Shows base win x multiplier x bet = total; e.g. totalWin 600, bet 20 and multiplier 5
		/// give "30 x 5 x 20 = 600"... the base is 600 / (20 x 5) = 6, so "6 x 5 x 20 = 600".
		/// Nothing is written when the bet is zero.
		/// </summary>
		protected override void FillFininshScreenFormula(FinishResult result, TextSceneObject textFormula)
		{
			if (Math.Abs(result.initialBet) > 0) {
				textFormula.Text = Plugin.Common.StringFormater.StringSeparatedByCommaFromNumber(result.totalWin / (result.initialBet * m_coefficent)) + " x " + Plugin.Common.StringFormater.StringSeparatedByCommaFromNumber(m_coefficent) + " x " + Plugin.Common.StringFormater.StringSeparatedByCommaFromNumber(result.initialBet) + " = " + Plugin.Common.StringFormater.StringSeparatedByCommaFromNumber(result.totalWin);
			}
		}
	}
	
	/// <summary>
	/// Carries the index picked inside a sub-game; MiniGame9 forwards Selection to OnItemSelected.
	/// </summary>
	public class ItemSelectedEventArgs : EventArgs
	{
		public int Selection { get; private set; }
		
		public ItemSelectedEventArgs(int index)
		{
			Selection = index;
		}
	}
}
