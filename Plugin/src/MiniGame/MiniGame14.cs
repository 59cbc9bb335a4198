/*
 * Runs a bonus mini-game that opens on a lobby of game buttons and then swaps to one of three
 * sub-games picked by the player. The constructor sums each game's progress and cumulative unlock
 * terms. FillSelectionControls and ShowTooltip use those sums to enable or lock buttons and to
 * explain what a locked game needs. A lobby pick sends a sub-game start request off the game
 * thread and marshals the response back through OnResponse; OnSelectionResponse, still in lobby
 * state, then builds the sub-game scene and removes the lobby. Inside a sub-game, picks are sent
 * one at a time and queued while a reply is pending. A restored session with a stored sub-game id
 * skips the lobby and requests that sub-game directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using ValvoRix.Infrastructure.Sound;
using Evtero;
using Evtero.Actions;
using Evtero.Audio;
using Evtero.Content;
using Evtero.Scene;
using Evtero.Scene.Resource;
using Evtero.Scene.Widgets;
using Evtero.Storage;
using Slots.Common;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Plugin.Windows.Plugins.Plugin;
using System.Threading;
using Evtero.Video;
using System.Linq;

namespace Plugin.MiniGame
{
	public class StartParams14 : StartParams
	{
		public int		userLevel;
		/// <summary>
		/// Defaults to int.MinValue, which lies below RESTORE_LOBBY_ID, so a restored session with
		/// no stored sub-game falls back to building the lobby.
		/// </summary>
		public int      restoreSubGameId = int.MinValue;
		public List<BonusGameInfo> bonusLobbyInfo;
	}
	
	public class MiniGame14 : MiniGamePlugin
	{
		/// <summary>
		/// A stored restore id must be above this value and below MINI_GAMES_AVAILABLE, which also
		/// caps the lobby buttons that may be enabled to indices 0..2, the same ids StartSubGame
		/// maps to sub-game classes.
		/// </summary>
		private const int RESTORE_LOBBY_ID = -1;
		private const int MINI_GAMES_AVAILABLE = 3;

		private PluginConfiguration m_configuration;
		private bool m_isInLobby;
		/// <summary>
		/// Set by SendSubgameStartRequest and read later by StartSubGame to pick which sub-game
		/// class to build.
		/// </summary>
		private int m_subId = int.MinValue;
		private ISubGame14 m_subGame;
		/// <summary>
		/// Holds sub-game picks made while a selection reply is outstanding; OnSelectionResponse
		/// sends them one per reply, in order.
		/// </summary>
		private readonly Queue<int> m_selectionQueue = new Queue<int>(4);
		private readonly int m_userLevel;
		/// <summary>
		/// Sum of userProgress over every lobby entry, compared against cumulative termToOpen
		/// thresholds to unlock games.
		/// </summary>
		private readonly int m_userProgress;
		private readonly List<BonusGameInfo> m_bonusLobbyInfo;
		/// <summary>
		/// Incremented by the private SendSelectionRequest and decremented only in the sub-game
		/// branch of OnSelectionResponse.
		/// </summary>
		private int m_responsesPending;
		private ActionActivator m_tooltipActivator;
		private ActionActivator m_lobbyActivator;
		/// <summary>
		/// Arrow videos created in FillSelectionControls; Start plays each once and then drops the
		/// list.
		/// </summary>
		private List<VideoSceneObject> m_lobbyVideos;
		private SceneObject m_containerScene;
		
		bool isHackEnabled = false;
		
		/// <summary>
		/// Road object names and animation paths take a road part number and a step count; part 2
		/// with 3 steps gives "R2" and "bonus/lobby/road/2_move3".
		/// </summary>
		private const string PATTERN_NAME_ROAD = "R{0}";
		private const string PATTERN_ANIMATION_ROAD_MOVE = "bonus/lobby/road/{0}_move{1}";
		private const string PATTERN_ANIMATION_ROAD_LIGHT = "bonus/lobby/road/{0}_light{1}";
		private const string PATTERN_ANIMATION_STEPS = "bonus/lobby/road/{0}_step{1}";
		
		int m_countSteps;
		/// <summary>
		/// Starts at -1 so that, after GetLegth counts the thresholds already passed, it holds the
		/// index of the road part currently being filled.
		/// </summary>
		int m_countPartRoadFull = -1;
		/// <summary>
		/// Each tuple holds one game's own userProgress and the running total of termToOpen up to
		/// and including that game.
		/// </summary>
		readonly List<Tuple<int,int>> m_userProgressForEveryGame = new List<Tuple<int, int>>();
		bool m_restoredSubGame;
		bool m_hasRoad;
		VideoPlayer m_videPlayer;
		Vector2D m_rootScenePosition;
		
		/// <summary>
		/// Casting startParams to StartParams14 throws InvalidCastException for any other type.
		/// Entries with termToOpen 0, 5, 10 and userProgress 2, 3, 0 give m_userProgress 5 and
		/// tuples (2,0), (3,5), (0,15).
		/// </summary>
		public MiniGame14(GameService gameService, StartParams startParams) : base(1, 14, gameService, startParams)
		{
			m_isInLobby = true;
			m_currRound = 0;
			var userLevel = ((StartParams14) startParams).userLevel;
			var bonusLobbyInfo = ((StartParams14) startParams).bonusLobbyInfo;
			m_userLevel = userLevel;
			m_bonusLobbyInfo = bonusLobbyInfo;
			var userProgress = 0;
			int termToOpen = 0;
			// With null lobby info, progress stays 0 and the per-game list stays empty.
			if (bonusLobbyInfo != null)
				foreach (var bonusGameInfo in bonusLobbyInfo)
				{
					userProgress += bonusGameInfo.userProgress;
					termToOpen += bonusGameInfo.termToOpen;
					m_userProgressForEveryGame.Add(new Tuple<int,int>(bonusGameInfo.userProgress,termToOpen));
				}
			m_userProgress = userProgress;
			Log.Debug($"MiniGame14: userProgress={userProgress}, userLevel={userLevel}");
		}

		/// <summary>
		/// The configuration is read from game14_common.zip and assigned before base.Create runs.
		/// </summary>
		public override void Create(SlotsGame game, IContentManager commonContentManager)
		{
			PackageInfo configResource = new PackageInfo("game14_common.zip", "");
			ZipFileStorage config = new ZipFileStorage(ZipFile.CreateZipFile(CompositeContentManager.GetStorage(game.Platform, configResource.PackageName), configResource.PackageName, false),string.Empty);
			m_configuration = new PluginConfiguration(config);

			base.Create(game, commonContentManager);
		}

		/// <summary>
		/// Returns an empty response with no network call; the real request goes out per sub-game
		/// from SendSubgameStartRequest.
		/// </summary>
		protected override Task<BonusLevelResponse> StartRequest()
		{
			return Task.FromResult(new BonusLevelResponse());
		}

		protected override string GetRoundPath()
		{
			// Outside the lobby this depends on m_subGame, which StartSubGame assigns right after
			// clearing m_isInLobby.
			return m_isInLobby ? m_bonusPath + "/lobby/" : m_subGame.GetContentPath();
		}

		protected override string GetFinishPath(int forRound, bool isWinning)
		{
			return null;
		}

		protected override int GetSelectionsAvailable(int forRound)
		{
			return 6;
		}

		protected override string GetSelectionsPattern(int forRound)
		{
			return "button{0}.button";
		}

		protected override void HandleRestore(BonusLevelResponse bonusStartGameMessage)
		{
		}

		protected override SceneObject BuildStartScene(IContentManager globalContentMngr)
		{
			return null;
		}

		/// <summary>
		/// Each arrow video starts from frame 0, and the list is then cleared so a later Start does
		/// not restart them.
		/// </summary>
		public override void Start()
		{
			base.Start();
			if (m_lobbyVideos != null)
			{
				foreach (var lobbyVideo in m_lobbyVideos)
				{
					lobbyVideo.VideoPlayer.Start(0);
				}
				m_lobbyVideos = null;
			}
			if (m_lobbyActivator != null)
			{
				m_lobbyActivator.Start();
				
			}
		}

		/// <summary>
		/// A restored sub-game returns no lobby scene; the round content manager is created here
		/// because StartSubGame hands it to the sub-game when the response arrives.
		/// </summary>
		protected override SceneObject BuildMainScene()
		{
			// Only a stored restoreSubGameId above RESTORE_LOBBY_ID and below MINI_GAMES_AVAILABLE
			// passes this check.
			m_restoredSubGame = m_startParams.IsRestored && ((StartParams14)m_startParams).restoreSubGameId > RESTORE_LOBBY_ID
			                     && ((StartParams14)m_startParams).restoreSubGameId <MINI_GAMES_AVAILABLE;
			if (m_restoredSubGame)//if game restored in subgame
			{
				var subGameId = ((StartParams14) m_startParams).restoreSubGameId;
				m_roundContentManager = CreateManagedContentManager(m_game.Platform, m_globalContentManager, this.GetPackageName());
				// directly=true makes the request block this thread until the reply comes back.
				SendSubgameStartRequest(subGameId, true);
				return null;
			}
			var scene = base.BuildMainScene();
			// The container receives the extra lock buttons and lock sprites from EnableGameBtn
			// and the road animation targets.
			m_containerScene = scene.FindById("container");
			
			// Tooltip parts start hidden; ShowTooltip shows and fades them.
			MiniGamePlugin.SetVisibility(scene.FindById("arr1.sprite"), false);
			MiniGamePlugin.SetVisibility(scene.FindById("stepsneed.sprite"), false);
			MiniGamePlugin.SetVisibility(scene.FindById("stepsneed.textsprite"), false);
			MiniGamePlugin.SetVisibility(scene.FindById("opendoors.textsprite"), false);
			MiniGamePlugin.SetVisibility(scene.FindById("paint.textsprite"), false);
			MiniGamePlugin.SetVisibility(scene.FindById("winin.textsprite"), false);
			m_hasRoad = false;
			// Only the first animation in each tween file is used; the four actions run together
			// in a repeating loop that Start launches.
			var pinkAnim = m_roundContentManager.Load<Animation[]>(GetRoundPath() + "pick_pink.tween")[0];
			var yellowAnim = m_roundContentManager.Load<Animation[]>(GetRoundPath() + "pick_yellow.tween")[0];
			var builder = new ActionBuilder();
			var actionYellowText = builder.BuildAction(scene.FindById("pickyellow.textsprite"), pinkAnim);
			var actionYellowSpite = builder.BuildAction(scene.FindById("pickyellow.sprite"), pinkAnim);
			var actionpinkText = builder.BuildAction(scene.FindById("pickpink.textsprite"), yellowAnim);
			var actionPinkSpite = builder.BuildAction(scene.FindById("pickpink.sprite"), yellowAnim);
			m_lobbyActivator = new ActionActivator(m_game, new RepeatAction(new ParallelAction(new[] {actionYellowText, actionYellowSpite, actionpinkText, actionPinkSpite })));
			return scene;
		}

		/// <summary>
		/// For each road part already passed plus the current one, plays a move animation and a
		/// step animation side by side. A passed part uses the next game's termToOpen as its step
		/// count, and the current part uses m_countSteps.
		/// </summary>
		void SetLenghRoad()
		{
			GetLegth();
			for (int i = 0; i < m_countPartRoadFull + 1; i++)
			{
				var actionsLeft = new List<AbstractIntervalAction>();
				var countStepsThisTime = m_countPartRoadFull == i ? m_countSteps : m_bonusLobbyInfo[i+1].termToOpen;
				actionsLeft.AddRange(Utils.BuildItemActions(m_containerScene,
				                                            string.Format(PATTERN_NAME_ROAD, i + 1),
				                                            string.Format(PATTERN_ANIMATION_ROAD_MOVE,i + 1, countStepsThisTime)));
				AbstractIntervalAction actionRoad = new ParallelAction(actionsLeft);
				
				var actionsRight = new List<AbstractIntervalAction>();
				actionsRight.AddRange(Utils.BuildItemActions(m_containerScene,
				                                            string.Format(PATTERN_NAME_ROAD, i + 1),
				                                            string.Format(PATTERN_ANIMATION_STEPS,i + 1, countStepsThisTime)));
				AbstractIntervalAction actionSteps = new ParallelAction(actionsRight);
				
				AddActivator(new ActionActivator(m_game, new ParallelAction(actionRoad, actionSteps)), true);		
			}
		}
		
		/// <summary>
		/// Thresholds 0, 5, 15 with progress 8: i=0 and i=1 fail and raise the part count to 1,
		/// then at i=2 15≥8 gives m_countSteps = 8 − 5 = 3. With progress 0 the test never holds
		/// and every entry raises the count.
		/// </summary>
		void GetLegth()
		{
			for (var i = 0; i < m_userProgressForEveryGame.Count; i++)
			{
				if (m_userProgressForEveryGame[i].Item2 >= m_userProgress && m_userProgress != 0)
				{
					m_countSteps = m_userProgress - m_userProgressForEveryGame[i - 1].Item2;
					break;
				}
				m_countPartRoadFull ++;
			}
		}

		/// <summary>
		/// With lobby info, a button is enabled only when the cumulative term is reached, the user
		/// level meets availableFromlevel and its index is below three; buttons past the info list
		/// are locked. Without info, every button only gets a tooltip handler.
		/// </summary>
		protected override void FillSelectionControls(SceneObject scene)
		{
			base.FillSelectionControls(scene);
			if (m_bonusLobbyInfo != null)
			{
				var container = scene.FindById("container");
				var lockSpriteName = GetRoundPath() + "_i_lock.spr";
				var term = 0;
				for (int i = 0; i < m_selectionControls.Count; i++)
				{
					if (i >= m_bonusLobbyInfo.Count)
					{
						EnableGameBtn(i, false, lockSpriteName, container);
					}
					else
					{
						var bonusGameInfo = m_bonusLobbyInfo[i];
						term += bonusGameInfo.termToOpen;
						EnableGameBtn(i, m_userProgress >= term && m_userLevel >= bonusGameInfo.availableFromlevel && i < MINI_GAMES_AVAILABLE, lockSpriteName, container);
						// Only an open game whose own userProgress is still 0 gets a looping arrow
						// video, and only if its arrow placeholder exists.
						if (m_userProgress >= term && m_userLevel >= bonusGameInfo.availableFromlevel
						    && i< MINI_GAMES_AVAILABLE && bonusGameInfo.userProgress == 0)
						{
							var placeholder = scene.FindById(String.Format("arrow{0}.placeholder", (i + 1)));
						if (placeholder != null)
						{
							var video = new VideoSceneObject(m_game, m_roundContentManager, null)
							{
								VideoName = GetRoundPath()+"arrow.bik",
								VideoPlayer ={Loop = true}
							};
							placeholder.AddChild(video);
							if (m_lobbyVideos == null)
							{
								m_lobbyVideos = new List<VideoSceneObject>(1);
							}
							m_lobbyVideos.Add(video);
						}
						}
					}
				}
			}
			else for (var i = 0; i < m_selectionControls.Count; i++)
			{
				var button = (Button)m_selectionControls[i];
				var choise = i;
				button.StateChanged += (b, down) =>
				{
					if (down)
						ShowTooltip(choise);
				};
			}
		}

		/// <summary>
		/// Enabled buttons show the tooltip on press. A disabled button gets a second Button laid
		/// over it, one draw order higher, with the same area and position, so a press still shows
		/// the tooltip. A lock sprite is added if "{n}lock.placeholder" exists.
		/// </summary>
		void EnableGameBtn(int index, bool enable, string lockSpriteName,SceneObject container)
		{
			var selectionControl = (Button) m_selectionControls[index];
			selectionControl.Enable = enable;
			if (enable)
			{
				selectionControl.StateChanged += (b, down) =>
				{
					if (down)
						ShowTooltip(index);
				};
			}
			else
			{
				var button = new Button(m_game, m_roundContentManager);
				button.DrawOrder = selectionControl.DrawOrder + 1;
				button.TouchableArea = selectionControl.TouchableArea;
				button.Model.Position = selectionControl.Model.Position;
				button.StateChanged += (b, down) =>
				{
					if (down)
						ShowTooltip(index);
				};
				container.AddChild(button);
				var lockPlaceholder = container.FindById(String.Format("{0}lock.placeholder", (index + 1)));
				if (lockPlaceholder != null)
				{
					var spLock = new SpriteSceneObject(m_game, m_roundContentManager, lockSpriteName);
					spLock.Initialize();
					lockPlaceholder.AddChild(spLock);
				}
			}
		}

		/// <summary>
		/// Recomputes the cumulative term for this game. Open games at index three or more show
		/// nothing. One tooltip group is moved to this game's placeholder, shown for 2000 ms, faded
		/// from alpha 255 to 0 over 500 ms, then hidden.
		/// </summary>
		void ShowTooltip(int selection)
		{
			if(m_bonusLobbyInfo == null)
				return;
			if (selection < m_bonusLobbyInfo.Count)
			{
				int term = 0;
				for (var i = 0; i <= selection; i++)
				{
					term += m_bonusLobbyInfo[i].termToOpen;
				}
				var bonusGameInfo = m_bonusLobbyInfo[selection];
				var isAvailable = m_userProgress >= term && m_userLevel >= bonusGameInfo.availableFromlevel;
				if (isAvailable && selection >= MINI_GAMES_AVAILABLE)
						return;

				var scene = m_mainScene;
				var placeholder = scene.FindById(String.Format("tooltip{0}.placeholder", (selection + 1)));
				var stepsSprite = scene.FindById("stepsneed.sprite");
				var availableSprite = scene.FindById("stepsneed.textsprite");
				var steps = (TextSceneObject)scene.FindById("steps.text");
				var level = (TextSceneObject)scene.FindById("need.text");

				// Ends a tooltip still running so a new press replaces it.
				if (m_tooltipActivator != null)
				{
					m_tooltipActivator.End();
				}
				
				// Shifting all four parts by the offset between the placeholder and
				// stepsneed.sprite keeps their layout relative to each other.
				var offset = placeholder.Model.Position - stepsSprite.Model.Position;
				stepsSprite.Model.Position += offset;
				availableSprite.Model.Position += offset;
				steps.Model.Position += offset;
				level.Model.Position += offset;
				SceneObject[] tooltipObjects;
				if (!isAvailable)
				{
					// Term 15 with progress 8 shows 7; a negative result is clamped to 0.
					var neededSteps = term - m_userProgress;
					if(neededSteps < 0)
						neededSteps = 0;
					steps.Text = neededSteps + "";
					level.Text = bonusGameInfo.availableFromlevel + "";
					tooltipObjects = new[] {stepsSprite, availableSprite, steps, level};
				}
				else
				{
					// Open games reaching here have index 0..2, because index three or more
					// returned earlier; each gets its own description text if found.
					SceneObject ph = null;
					switch (selection)
					{
						case 0:
							{
								ph = scene.FindById("opendoors.textsprite");
								break;
							}
						case 1:
							{
								ph = scene.FindById("paint.textsprite");
								break;
							}
						case 2:
							{
								ph = scene.FindById("winin.textsprite");
								break;
							}
					}
					tooltipObjects = ph != null ? new[] { stepsSprite,ph} : new[] { stepsSprite };
				}
				var fullColor = new Color(255, 255, 255, 255);
				var transparentColor = new Color(255, 255, 255, 0);
				var visibility = new InterpolateAction<Color>().WithParameters(500f, fullColor, transparentColor, Color.LinearInterpolation);
				visibility.ValueChange += v =>
				{
					foreach (var tooltipObject in tooltipObjects)
					{
						tooltipObject.Model.Color = v;
					}
				};
				var delay = new EmptyAction {Duration = 2000f};
				var sequenceAction = new SequenceAction(delay, visibility);
				sequenceAction.Done += () =>
				{
					foreach (var tooltipObject in tooltipObjects)
					{
						SetVisibility(tooltipObject, false);
					}
					m_tooltipActivator = null;
				};
				foreach (var tooltipObject in tooltipObjects)
				{
					SetVisibility(tooltipObject, true);
					tooltipObject.Model.Color = fullColor;
				}
				m_tooltipActivator = new ActionActivator(m_game, sequenceAction);
				m_tooltipActivator.Start();
			}
		}

		protected override void UpdateTotalWinText()
		{
		}

		/// <summary>
		/// Picks are ignored while controls are disabled. In the lobby the pick becomes the
		/// sub-game id, after an optional road animation. In a sub-game it is sent at once or
		/// queued.
		/// </summary>
		protected override void OnItemSelected(int selection)
		{
			if (!m_sceneControlsEnabled)
				return;
			Log.Debug("OnItemSelected: selection=" + selection + (m_cheatOnNextSelection ? " (cheating)" : ""));
		    if (m_isInLobby)
		    {
		        if (m_hasRoad)
		        {
		            var actionsLeft = new List<AbstractIntervalAction>();
		            actionsLeft.AddRange(Utils.BuildItemActions(m_containerScene,
		                string.Format(PATTERN_NAME_ROAD, m_countPartRoadFull + 1),
		                string.Format(PATTERN_ANIMATION_ROAD_MOVE, m_countPartRoadFull + 1, m_countSteps + 1)));
		            AbstractIntervalAction actionRoad = new ParallelAction(actionsLeft);

		            var actionsRight = new List<AbstractIntervalAction>();
		            actionsRight.AddRange(Utils.BuildItemActions(m_containerScene,
		                string.Format(PATTERN_NAME_ROAD, m_countPartRoadFull + 1),
		                string.Format(PATTERN_ANIMATION_STEPS, m_countPartRoadFull + 1, m_countSteps + 1)));
		            AbstractIntervalAction actionSteps = new ParallelAction(actionsRight);

		            var actionsLight = new List<AbstractIntervalAction>();
		            for (int i = 0; i < m_countPartRoadFull + 1; i++)
		            {
		                var actionsLeft31 = new List<AbstractIntervalAction>();
		                var countStepsThisTime = m_countPartRoadFull == i
		                    ? m_countSteps + 1
		                    : m_bonusLobbyInfo[i + 1].termToOpen;
		                actionsLeft31.AddRange(Utils.BuildItemActions(m_containerScene,
		                    string.Format(PATTERN_NAME_ROAD, i + 1),
		                    string.Format(PATTERN_ANIMATION_ROAD_LIGHT, i + 1, countStepsThisTime)));
		                AbstractIntervalAction actionLight = new ParallelAction(actionsLeft31);
		                actionsLight.Add(actionLight);
		            }

		            // Moves the road, then flashes every lit part three times, and only then
		            // requests the sub-game, unless the plugin was disposed meanwhile.
		            var finishAction = new SequenceAction(new AbstractIntervalAction[]
		{
		new ParallelAction(actionRoad, actionSteps),
		new RepeatAction(new ParallelAction(actionsLight), 3)
		});
		            finishAction.Done += () =>
		            {
		                if (!IsDisposed)
		                {
		                    m_lobbyActivator = null;
		                    m_soundManager.Stop("bg_music");
		                    SendSubgameStartRequest(selection);
		                }
		            };
		            AddActivator(new ActionActivator(m_game, finishAction), true);
		        }
		        else
		        {
		            SendSubgameStartRequest(selection);
		            m_lobbyActivator = null;
		            m_soundManager.Stop("bg_music");

		        }
		    }
		    else if (m_selectionQueue.Count > 0 || m_responsesPending > 0)
				m_selectionQueue.Enqueue(selection);
			else
				SendSelectionRequest(selection);
		}

		/// <summary>
		/// Controls are disabled before the request, which sends bet id, coin value truncated to
		/// int and line count, retrying failures until the token is cancelled.
		/// </summary>
		private void SendSubgameStartRequest(int subId, bool directly = false)
		{
		    m_subId = subId;
			EnableControls(false);

			int betValue = m_startParams.Bet.id;
			int coinValue = (int) m_startParams.Bet.value;
			int linesValue = m_startParams.LinesCount;

            Func<Task<BonusLevelResponse>> bonusAction = () =>
                _requestFacade.CallAndRepeatWhileFails(() => _gameService.BonusActionAsync<BonusLevelResponse>(subId, linesValue, betValue, coinValue, m_gameId, m_subGameId), CancellationToken);

			try
			{
                // The direct path blocks on Result; a faulted or cancelled task surfaces as
                // AggregateException, which ends the call with no response.
                if (directly)
                {
                    Task<BonusLevelResponse> bonusTask = bonusAction();
                    BonusLevelResponse bonusResponse = null;

                    try
                    {
                        bonusResponse = bonusTask.Result;
                    }
                    catch (AggregateException)
                    {
                        return;
                    }

                    ContextMarshaller.MarshalAsync(m_game, () => OnResponse(bonusResponse, subId));
                }
                else
                {
                    // The request runs on the thread pool, and only a successful completion
                    // marshals OnResponse back to the game context.
                    Task.Run(bonusAction).ContinueWith((t) =>
                    {
                        ContextMarshaller.MarshalAsync(m_game, () => OnResponse(t.Result, subId));
                    }, TaskContinuationOptions.OnlyOnRanToCompletion);
                }
			}
			catch (OperationCanceledException)
			{
			}
		}

		/// <summary>
		/// Counts the request as pending before the base class sends it.
		/// </summary>
		private void SendSelectionRequest(int selection)
		{
			m_responsesPending++;
			base.SendSelectionRequest(selection);
		}

		/// <summary>
		/// While in the lobby, this reply is the sub-game start. Otherwise it is a pick result. A
		/// CLOSED state, matched case-insensitively, keeps controls off and finishes after the
		/// sub-game's animation with its popup delay.
		/// </summary>
		protected override void OnSelectionResponse(BonusLevelResponse response, int localSelection)
		{
			m_totalWin = response.amount;
			if (m_isInLobby)
			{
				StartSubGame(response);
			}
			else
			{
				m_responsesPending--;
				var levelClosed = response.bonusState != null && response.bonusState.ToUpperInvariant().Equals("CLOSED");
    		    m_subGame.ShowResult(response, localSelection);
				if(levelClosed)
				{
					
					EnableControls(false);
					m_subGame.AnimationFinished += () =>
                        						{
                        							Finish(new FinishResult(response.totalWin, response.totalbet, true, true), m_subGame.GetWinningPopupDelay());
                        						};
				}
				else if (m_selectionQueue.Count > 0)
				{
					// The next queued pick goes out only once nothing is pending and the plugin is
					// still alive.
					if (m_responsesPending <= 0 && !IsDisposed)
					{
						SendSelectionRequest(m_selectionQueue.Dequeue());
					}
				}
			}
		}

		/// <summary>
		/// m_subId 0, 1 and 2 map to SubGame1, SubGame2 and SubGame3; the first also has the
		/// response values sorted before Create sees them.
		/// </summary>
		private void StartSubGame(BonusLevelResponse response)
		{
			m_isInLobby = false;
			ISubGame14 subGame = null;
			switch (m_subId)
			{
				case 0:
					{
						subGame = new Plugin.MiniGame.BonusGame14.SubGame1();
						response.values.Sort();
						break;
					}
				case 1:
					{
						subGame = new Plugin.MiniGame.BonusGame14.SubGame2();
						break;
					}
				case 2:
					{
						subGame = new Plugin.MiniGame.BonusGame14.SubGame3();
						break;
					}
			}
			m_subGame = subGame;
			subGame.ItemSelected += OnItemSelected;
			subGame.AnimationFinished += () => { EnableControls(true); };
			subGame.ControlsEnabled += EnableControls;
			subGame.Create(m_game, m_roundContentManager, response, m_startParams, m_rootScene);
		    // A fresh start centres the sub-game scene; a restored one is positioned below after
		    // it becomes the main scene.
		    if (!m_restoredSubGame)
		    {
		        Utils.CenterScene(subGame.Scene, m_game);
                Utils.FixSlotCoordinateSystemPosition(subGame.Scene);
		    }
		    m_rootScene.AddChild(subGame.Scene);
			if (m_mainScene != null)
			{
				RemoveFromMainScene(m_mainScene, true);
			}
			// When restoring straight into a sub-game, its scene becomes the main scene and shifts
			// left by half the first child's excess width over Width + 2·X of the coordinate
			// system. A 1400-wide child with Width 1280 and X 0 shifts 60.
			if (m_startParams.IsRestored && m_mainScene == null)
			{
				m_mainScene = m_subGame.Scene;
				var scene = m_mainScene.Components.All[0] as SceneObject;
				if (scene != null)
				{
					m_mainScene.Model.Position = new Vector2D(
						m_mainScene.Model.Position.X - (scene.Model.Size.Width - (Utils.CoordinateSystem.Width + Utils.CoordinateSystem.X * 2)) * 0.5f,
						m_mainScene.Model.Position.Y);
					Utils.CenterScene(m_mainScene, m_game);
					Utils.FixSlotCoordinateSystemPosition(m_mainScene);
				}
				AddFooterBorder();
                
			}
			// The start video draws above everything, and the root position is saved so
			// VideoOnDone can restore it.
			var video = subGame.GetStartVideo();
            if (video != null)
            {
                m_videPlayer = video.VideoPlayer;
                m_rootScenePosition = m_rootScene.Model.Position;
                m_videPlayer.Done += VideoOnDone;
                Utils.FixSlotCoordinateSystemPosition(video);
                video.Model.Origin = video.Model.Origin + m_rootScene.Model.Position - video.Model.Position;
                video.DrawOrder = int.MaxValue;
                m_rootScene.AddChild(video);
            }
			// Only a restored session enables controls here; otherwise the sub-game's
			// AnimationFinished or ControlsEnabled events turn them on.
			EnableControls(m_startParams.IsRestored);
			subGame.Start();
		}

		private void VideoOnDone()
		{
			// Unsubscribing makes this handler run only once per video.
			m_videPlayer.Done -= VideoOnDone;
			m_videPlayer = null;
			// This puts the root back to m_rootScenePosition, which is stored when the start
			// video is added.
			m_rootScene.Model.Position = m_rootScenePosition;
		}

		/// <summary>
		/// Needs m_subGame, because the winning popup comes from the active sub-game.
		/// </summary>
		protected override SceneObject BuildFinishScene(bool isWinning)
		{
			if (m_soundManager != null)
			{
				m_soundManager.Stop("bg_music");
			}
			var winningPopup = m_subGame.GetWinningPopup();
			return CenterScene(winningPopup);
		}

		/// <summary>
		/// The looping lobby animation is stopped before base teardown, and the sub-game is
		/// destroyed last.
		/// </summary>
		public override void Destroy()
		{
			if (m_lobbyActivator != null)
			{
				m_lobbyActivator.Stop();
				m_lobbyActivator = null;
			}
			base.Destroy();
			if (m_subGame != null)
				m_subGame.Destroy();
		}
	}
}
