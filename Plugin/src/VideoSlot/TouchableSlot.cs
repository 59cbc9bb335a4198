/*
 * Runs a touch-driven scatter mini-game over the reels. StartScatterAnimation places a looping
 * "choose" video on each scatter icon, optionally preceded by a one-shot initial video, and
 * records each touch handler with its control. A touch stores the selection, detaches every
 * recorded handler and raises OnSelectScatterSlot. ShowScatterResult then reads the server's
 * possibleWins, plays a win video or text for the chosen slot and reveal videos or texts for the
 * rest, and chains them through action activators. ScatterFinished restores the reel icons,
 * removes everything collected in m_scatterObjectsToHide and raises OnScatterFinished; m_disposed
 * stops deferred callbacks from touching the scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Input;
using Evtero.Scene;
using Evtero.Scene.Resource;
using Evtero.Video;
using Plugin.Common;
using Slots.Common;
using Slots.Common.Plugin.Model;
using Plugin.Windows.Plugins;
using ConfigurationSectionType = Plugin.Windows.Plugins.Plugin.ConfigurationSectionType;

namespace Plugin.VideoSlot
{
	public class TouchableSlot : Slot, ITouchableSlot
	{
		#region fields
		/// <summary>
		/// Shared draw order for every scatter video; the win text wrappers use int.MaxValue - 100
		/// so they draw above them.
		/// </summary>
		protected const int DRAWORDER_VIDEO = 1000;
		/// <summary>
		/// Default icon id returned by FreeSpinIconId; scatter win lines containing this id get no
		/// mini-game.
		/// </summary>
		private const int FREE_SPIN_ID = 1;

		/// <summary>
		/// Set at the start of Dispose; IsSafeToChangeScene and RemoveFromMainScene read it so
		/// video and action callbacks that fire afterwards do nothing.
		/// </summary>
		private bool m_disposed;

		/// <summary>
		/// Holds the same instance as the common content manager given to the constructor, so
		/// Unload and Dispose here act on that shared manager.
		/// </summary>
		protected IContentManager m_scatterContentMngr;

		protected IScattterAction m_scatterAction;

		/// <summary>
		/// Used by MakeTextAppear to turn a tween Animation into a runnable action.
		/// </summary>
		private ActionBuilder m_actionBuilder;

		/// <summary>
		/// The first player created for each video kind is kept and passed to later
		/// VideoSceneObjects, so only the first instance sets VideoName and calls Initialize; both
		/// are reset at each StartScatterAnimation.
		/// </summary>
		private VideoPlayer m_initialScatterVideo;
		private VideoPlayer m_chooseScatterVideo;
		#endregion


		public event EventHandler<SelectedScatterEventArgs> OnSelectScatterSlot;

		public event EventHandler<ScatterFinishedEventArgs> OnScatterFinished;

		public event EventHandler OnChooseAnimationStarted;

		#region fields
		/// <summary>
		/// Stays -1 until a choose video is touched; ShowScatterResult compares each m_addedVideos
		/// key against it to find the selected slot.
		/// </summary>
		private int m_scatterSelection = -1;
		/// <summary>
		/// Every object created for the mini-game that ScatterFinished must remove; Dispose
		/// disposes whatever is still listed.
		/// </summary>
		protected readonly List<SceneObject> m_scatterObjectsToHide = new List<SceneObject>();

		/// <summary>
		/// Parallel lists: the delegate at index i belongs to the control at index i, and
		/// Unsubscribe relies on that pairing.
		/// </summary>
		private List<Action<SceneObject, Touch>> m_tmpSelectionDelegates = new List<Action<SceneObject, Touch>>();
		private List<SceneObject> m_tmpSelectionControls = new List<SceneObject>();

		/// <summary>
		/// Keyed by the value from GetSelection. Dictionary.Add throws on a repeated key, so
		/// selections must be unique across all scatter win lines handled in one round.
		/// </summary>
		protected Dictionary<int, VideoSceneObject> m_addedVideos = new Dictionary<int, VideoSceneObject>();

		private readonly Vector2D[] m_textScales = new Vector2D[4]
		{
			new Vector2D(1, 1),
			new Vector2D(0.9f, 0.9f),
			new Vector2D(0.8f, 0.8f),
			new Vector2D(0.65f, 0.65f)
		};
		#endregion
		
		public virtual int FreeSpinIconId
		{
			get { return FREE_SPIN_ID; }
		}

		public TouchableSlot(SlotsGame game, IContentManager commonContentManager)
			: base(game, commonContentManager)
		{
			m_scatterContentMngr = commonContentManager;
			m_actionBuilder = new ActionBuilder();
		}

		public override void Unload()
		{
			base.Unload();
			m_scatterContentMngr.UnLoad();
		}

		/// <summary>
		/// Sets the disposed flag before disposing anything, so callbacks raised while objects are
		/// torn down see IsSafeToChangeScene as false.
		/// </summary>
		public override void Dispose()
		{
			m_disposed = true;

			foreach (var item in m_scatterObjectsToHide)
			{
				item.Dispose();
			}

			m_scatterObjectsToHide.Clear();

			base.Dispose();

			m_scatterContentMngr.Dispose();
			m_scatterContentMngr = null;

			// Unsubscribe runs before the lists are nulled because it needs them to detach the
			// handlers.
			Unsubscribe();
			m_tmpSelectionDelegates = null;
			m_tmpSelectionControls = null;

			foreach (var item in m_addedVideos)
			{
				item.Value.Dispose();
			}
			m_addedVideos.Clear();
			m_addedVideos = null;

			m_actionBuilder = null;
		}

		/// <summary>
		/// Must run before ShowScatterResult; it fills m_addedVideos, which ShowScatterResult
		/// iterates.
		/// </summary>
		public virtual void StartScatterAnimation(SpinResult spinResult, IScattterAction action)
		{
			m_scatterAction = action;

			var winLines = spinResult.winLines;
			var game = m_game;
			// Container id comes from the ScatterMap config, with "container" as the fallback.
			var components = Scene.FindById<SceneObject>(Configuration.GetValue(ConfigurationSectionType.ScatterMap, "container") ?? "container");
			// Clears the previous round's state so the first BuildScatterAnimation call creates
			// fresh players.
			m_addedVideos.Clear();
			m_initialScatterVideo = null;
			m_chooseScatterVideo = null;

			foreach (var resultWinLine in winLines)
			{
				if (resultWinLine.scatter && !IsFreeSpinWinLine(spinResult, resultWinLine))
				{
					if (IsNeedSortResultWinLine())
					{
						// Orders icons by column ascending, and within a column by row descending.
						// With ReelsCount 5, index 12 (column 2, row 2) sorts before 7 (column 2,
						// row 1), and both come before 3 (column 3, row 0).
						resultWinLine.icons.Sort((obj1, obj2) =>
							{
								var index1 = obj1;
								var index2 = obj2;

								var posX1 = index1 % ReelsCount;
								var posY1 = index1 / ReelsCount;

								var posX2 = index2 % ReelsCount;
								var posY2 = index2 / ReelsCount;

								if (posX1 < posX2)
								{
									return -1;
								}
								if (posX1 > posX2)
								{
									return 1;
								}

								if (posY1 < posY2)
								{
									return 1;
								}
								if (posY1 > posY2)
								{
									return -1;
								}
								return 0;
							});
					}
					// The icon's position in the possibly sorted list is what GetSelection turns
					// into the selection key.
					for (var j = 0; j < resultWinLine.icons.Count; j++)
					{
						BuildScatterAnimation(resultWinLine, j, game, components);
					}
				}
			}

			// Casts every listed object to VideoSceneObject, so at this point the list must hold
			// only the choose and initial videos added by BuildScatterAnimation.
			if (IsNeedHideStartObjects())
			{
				foreach (var inst in m_scatterObjectsToHide)
				{
					((VideoSceneObject)inst).VideoPlayer.Start(0);
				}
			}
		}

		/// <summary>
		/// True when any icon of the line shows FreeSpinIconId on the visible reels.
		/// </summary>
		public virtual bool IsFreeSpinWinLine(SpinResult spinResult, WinLineResult resultWinLine)
		{
			return resultWinLine.icons.Any(
				icon =>
					{
						return GetIconIdByIndex(spinResult.viewReels, icon) == FreeSpinIconId;
					});
		}

		protected virtual bool IsNeedSortResultWinLine()
		{
			return false;
		}

		protected virtual bool IsNeedHideStartObjects()
		{
			return true;
		}

		/// <summary>
		/// Creates the choose video for one scatter icon and registers it as a selectable control,
		/// adding it to the scene either immediately or after an initial video finishes.
		/// </summary>
		protected virtual void BuildScatterAnimation(WinLineResult resultWinLine, int iconIndex, Slots.Common.SlotsGame game, SceneObject components)
		{
			var index = resultWinLine.icons[iconIndex];
			// Cell from the flat index: row = index / ReelsCount, column = index % ReelsCount;
			// with ReelsCount 5, index 13 is column 3, row 2.
			var slotPosY = index / ReelsCount;
			var slotPosX = index % ReelsCount;
			var selection = GetSelection(resultWinLine, iconIndex);

			var placeholder = GetScatterPlaceholder(slotPosX, slotPosY);
			var placeholderModel = placeholder.Model;
			// Centre of the placeholder in parent space: position minus origin plus half size.
			// Position (100,50), origin (0,0) and size 120x80 give (160,90).
			var refCenter = placeholderModel.Position - new Vector2D(placeholderModel.Origin) +
				new Vector2D(placeholderModel.Size.Width / 2f, placeholderModel.Size.Height / 2f);

			var videoChoose = new VideoSceneObject(m_game, m_scatterContentMngr, m_chooseScatterVideo);
			if (m_chooseScatterVideo == null)
			{
				m_chooseScatterVideo = videoChoose.VideoPlayer;
				videoChoose.VideoName = Configuration.GetValue(ConfigurationSectionType.ScatterMap, "scatter_choose") ?? "slot/scatter/scatter_choose.bik";
				videoChoose.Initialize();
			}
			m_addedVideos.Add(selection, videoChoose);
			videoChoose.DrawOrder = DRAWORDER_VIDEO;
			videoChoose.VideoPlayer.Loop = true;

			// Every choose video is sized from the shared player's frame, whichever instance
			// loaded it.
			var videoDescription = m_chooseScatterVideo.VideoDecoder.Description;
			videoChoose.Model.Size = new Size((int) videoDescription.FrameWidth, (int) videoDescription.FrameHeight);
			// Centres the frame on refCenter; a 200x160 frame around (160,90) is placed at
			// (60,10).
			videoChoose.Model.Position = new Vector2D((int)(refCenter.X - videoDescription.FrameWidth * 0.5f), (int)(refCenter.Y - videoDescription.FrameHeight * 0.5f));

			// Touch handler: records the selection and detaches all handlers, so only the first
			// touch counts. It then raises OnSelectScatterSlot.
			Action<SceneObject,Touch> choose = (a, b) =>
			{
				m_scatterSelection = selection;
				Unsubscribe();
				OnSelectionScatterSlot(selection);
			};

			Utils.BuildButton(videoChoose, choose, false);

			// The delegate is kept with its control so Unsubscribe can later remove it from that
			// control's Touch event.
			m_tmpSelectionDelegates.Add(choose);
			m_tmpSelectionControls.Add(videoChoose);

			m_scatterObjectsToHide.Add(videoChoose);

			// With an initial video, the choose video is not added to the scene until the initial
			// video's Done callback.
			if (IsNeedInitialVideo())
			{
				var videoInitial = new VideoSceneObject(m_game, m_scatterContentMngr, m_initialScatterVideo);
				if (m_initialScatterVideo == null)
				{
					m_initialScatterVideo = videoInitial.VideoPlayer;
					videoInitial.VideoName = Configuration.GetValue(ConfigurationSectionType.ScatterMap, "scatter_initial") ?? "slot/scatter/scatter_initial.bik";
					videoInitial.Initialize();
				}
				videoInitial.DrawOrder = DRAWORDER_VIDEO;
				videoInitial.VideoPlayer.Loop = false;

				videoDescription = m_initialScatterVideo.VideoDecoder.Description;
				videoInitial.Model.Position = new Vector2D((int)(refCenter.X - videoDescription.FrameWidth*0.5f),
					(int)(refCenter.Y - videoDescription.FrameHeight*0.5f));
				videoInitial.Model.CalculateWorldParams(Scene.FindById<SceneObject>("container").Model);

				// The reel icon under the cell is hidden only when the initial video actually
				// starts, so the icon stays visible until it is covered.
				videoInitial.VideoPlayer.Started +=
					() =>
						{
							HideReelsSceneObject(slotPosX, slotPosY);
						};

				// Swaps the finished initial video for the choose video, skipped once the slot is
				// disposed.
				videoInitial.VideoPlayer.Done +=
					() =>
						{
							if (!IsSafeToChangeScene())
							{
								return;
							}
							AddVideoChooseToScene(components, videoChoose);
							m_scatterObjectsToHide.Remove(videoInitial);
							RemoveFromMainScene(videoInitial);
						};

				m_scatterObjectsToHide.Add(videoInitial);
				components.AddChild(videoInitial);
				// The scatter line is hidden while initial videos play; ScatterFinished shows it
				// again.
				if (m_scatterAction.Line != null)
				{
					m_scatterAction.Line.IsVisible = false;
				}
			}

			else
			{
				// Without an initial video the icon is hidden at once and the choose video goes
				// straight into the container.
				HideReelsSceneObject(slotPosX, slotPosY);
				components.AddChild(videoChoose);
			}
		}

		protected void OnSelectionScatterSlot(int selection)
		{
			if (OnSelectScatterSlot != null)
			{
				OnSelectScatterSlot(this, new SelectedScatterEventArgs(selection));
			}
		}

		/// <summary>
		/// Hides the icon in both the scatter action (when one is set) and the reel scene object
		/// for that column.
		/// </summary>
		protected void HideReelsSceneObject(int slotPosX, int slotPosY)
		{
			if (m_scatterAction != null)
			{
				m_scatterAction.SetIconVisible(slotPosX, slotPosY, false);
			}
			
			ReelsSceneObjects[slotPosX].SetIconVisible(slotPosY, false);
		}

		private void AddVideoChooseToScene(SceneObject components, VideoSceneObject videoChoose)
		{
			components.AddChild(videoChoose);
			m_scatterObjectsToHide.Add(videoChoose);
		}

		protected virtual SceneObject GetScatterPlaceholder(int x, int y)
		{
			return GetIconPlaceholder(x, y);
		}

		/// <summary>
		/// Subclass hooks; the defaults here give a choose-only flow: no initial video, no final
		/// videos, and the win video stays on screen.
		/// </summary>
		protected virtual bool IsNeedInitialVideo()
		{
			return false;
		}

		protected virtual bool IsNeedHideLastVideo()
		{
			return false;
		}

		protected virtual bool IsNeedFinalVideo()
		{
			return false;
		}

		protected virtual bool IsNeedStartFinalVideo()
		{
			return true;
		}

		protected virtual bool IsNeedToHideSelectedText()
		{
			return false;
		}

		/// <summary>
		/// Called for each unselected choose video once the result arrives; a no-op here.
		/// </summary>
		protected virtual void ChangeVideoAfterResponse(VideoSceneObject videoInitial)
		{
		}

		/// <summary>
		/// Called when the main win action finishes, before the reveal actions start; a no-op here.
		/// </summary>
		protected virtual void StopChangingVideos()
		{
		}

		/// <summary>
		/// Default key is the icon's position within its win line.
		/// </summary>
		protected virtual int GetSelection(WinLineResult resultWinLine, int iconIndex)
		{
			return iconIndex;
		}

		/// <summary>
		/// Reveals the outcome of every slot. possibleWins is indexed by the same keys as
		/// m_addedVideos, and -1 marks the bonus game while any other value is an amount.
		/// </summary>
		public virtual void ShowScatterResult(ScatterMiniGameMessage response)
		{
			if (!IsSafeToChangeScene())
			{
				return;
			}
			var components = Scene.FindById<SceneObject>(Configuration.GetValue(ConfigurationSectionType.ScatterMap, "container") ?? "container");
			var game = m_game;
			var totalVariants = response.possibleWins;

			// Takes the first animation of each tween file; both keys fall back to the same file.
			var appearAnimation = m_scatterContentMngr.Load<Animation[]>(Configuration.GetValue(ConfigurationSectionType.ScatterMap, "appearAnimation") ?? "slot/scatter/appear.tween")[0];
			var appearNotSelectedAnimation = m_scatterContentMngr.Load<Animation[]>(Configuration.GetValue(ConfigurationSectionType.ScatterMap, "appearNotSelectedAnimation") ?? "slot/scatter/appear.tween")[0];

			AbstractIntervalAction mainBonusAction = null;
			var emptyBonusActions = new List<AbstractIntervalAction>();

			var userWonBonus = false;
			long userWin = 0;
			foreach (var kvp in m_addedVideos)
			{
				VideoSceneObject video = null;
				var prevVideo = kvp.Value;
				if (prevVideo != null)
				{
					// Centre of the slot's choose video, used to centre the videos and text that
					// replace it.
					var place = prevVideo.Model.Position + new Vector2D(prevVideo.Model.Size.Width / 2f, prevVideo.Model.Size.Height / 2f);
					var roll = totalVariants[kvp.Key];
					// A roll of 2500 is not a bonus, so it becomes a text reveal formatted by
					// StringFormater; a roll of -1 plays a bonus video instead.
					var bonus = roll == -1;
					// Uses a different config key for the selected slot and the others; when the
					// key is missing the value is null and no final video is built.
					var videoFinishedName =
						Configuration.GetValue(
							ConfigurationSectionType.ScatterMap,
							kvp.Key == m_scatterSelection ? "final_selected" : "final_not_selected");
					if (IsNeedFinalVideo() && videoFinishedName != null)
					{
						video = new VideoSceneObject(m_game, m_scatterContentMngr)
						{
							VideoName = videoFinishedName
						};
						video.Initialize();
						video.DrawOrder = DRAWORDER_VIDEO;
						video.VideoPlayer.Loop = false;
						var videoDesc = video.VideoPlayer.VideoDecoder.Description;
						video.Model.Position = new Vector2D(place.X - videoDesc.FrameWidth / 2f, place.Y - videoDesc.FrameHeight / 2f);

						m_scatterObjectsToHide.Add(video);
						components.AddChild(video);

						// Final videos join the reveal actions that run in parallel after the main
						// action, and each hides its choose video as it begins.
						var finalVideo = new VideoAction(video.VideoPlayer) as AbstractIntervalAction;
						finalVideo.Beginning += () =>
							{
								prevVideo.Visible = false;
							};
						emptyBonusActions.Add(finalVideo);
					}

					if (kvp.Key == m_scatterSelection)
					{
						userWonBonus = bonus;
						userWin = roll;
						// Stops the looping choose video on its first frame before the win video
						// takes its place.
						prevVideo.VideoPlayer.Stop();
						prevVideo.VideoPlayer.PresentFrame(0);

						var winVideo = new VideoSceneObject(game, m_scatterContentMngr);
						winVideo.VideoName = bonus
							? Configuration.GetValue(ConfigurationSectionType.ScatterMap, "scatter_bonuswin") ?? "slot/scatter/scatter_bonuswin.bik"
							: Configuration.GetValue(ConfigurationSectionType.ScatterMap, "scatter_win") ?? "slot/scatter/scatter_win.bik";
						winVideo.Initialize();
						winVideo.DrawOrder = DRAWORDER_VIDEO;
						winVideo.VideoPlayer.Loop = false;
						var winDescription = winVideo.VideoPlayer.VideoDecoder.Description;
						winVideo.Model.Position = new Vector2D(place.X - winDescription.FrameWidth / 2f, place.Y - winDescription.FrameHeight / 2f);

						m_scatterObjectsToHide.Add(winVideo);
						components.AddChild(winVideo);

						var winVideoAction = new VideoAction(winVideo.VideoPlayer);

						// Hides the choose video as the win video begins and raises
						// OnChooseAnimationStarted.
						winVideoAction.Beginning += () =>
						{
							Utils.SetVisibility(prevVideo, false);
							if (OnChooseAnimationStarted != null)
							{
								OnChooseAnimationStarted(this, EventArgs.Empty);
							}
						};

						// Captures this slot's final video, which may be null, so the Done handler
						// can start it and remove the win video once it plays.
						var videoNobodyChoosen = video;
						winVideoAction.Done += () =>
							{
								if (!IsSafeToChangeScene())
								{
									return;
								}

								if (IsNeedToHideSelectedText())
								{
									var selectedText = Scene.FindById<TextSceneObject>("scatterSelected.text");
									if (selectedText != null)
									{
										Utils.SetVisibility(selectedText, false);
									}
								}

								if (videoNobodyChoosen != null)
								{
									videoNobodyChoosen.VideoPlayer.Started += () =>
										{
											m_scatterObjectsToHide.Remove(winVideo);
											RemoveFromMainScene(winVideo);
										};
									if (IsNeedStartFinalVideo())
									{
										videoNobodyChoosen.VideoPlayer.Start(0);
									}
								}

								if (IsNeedHideLastVideo())
								{
									Utils.SetVisibility(prevVideo, true);
									m_scatterObjectsToHide.Remove(winVideo);
									RemoveFromMainScene(winVideo);
								}
							};

						// A bonus plays only the win video; an amount also shows its text through
						// CreateWinVideoAction.
						if (bonus)
						{
							mainBonusAction = winVideoAction;
						}
						else
						{
							var textAppear = MakeTextAppear(StringFormater.StringSeparatedByCommaFromNumber(roll), true, appearAnimation, components, place);
							mainBonusAction = CreateWinVideoAction(winVideoAction, textAppear);
						}
					}
					else
					{
						ChangeVideoAfterResponse(prevVideo);

						if (bonus)
						{
							var emptyBonusVideo = new VideoSceneObject(game, m_scatterContentMngr);
							emptyBonusVideo.VideoName = Configuration.GetValue(ConfigurationSectionType.ScatterMap, "scatter_bonus_not_selected") ?? "slot/scatter/scatter_bonus_not_selected.bik";
							emptyBonusVideo.Initialize();
							emptyBonusVideo.DrawOrder = DRAWORDER_VIDEO;
							emptyBonusVideo.VideoPlayer.Loop = false;
							var emptyBonusDescription = emptyBonusVideo.VideoPlayer.VideoDecoder.Description;
							emptyBonusVideo.Model.Position = new Vector2D(place.X - emptyBonusDescription.FrameWidth / 2f, place.Y - emptyBonusDescription.FrameHeight / 2f);

							m_scatterObjectsToHide.Add(emptyBonusVideo);
							components.AddChild(emptyBonusVideo);
							emptyBonusActions.Add(new VideoAction(emptyBonusVideo.VideoPlayer));
						}
						else
						{
							var emptyTextAppear = MakeTextAppear(StringFormater.StringSeparatedByCommaFromNumber(roll), false, appearNotSelectedAnimation, components, place);
							emptyBonusActions.Add(emptyTextAppear);
						}
					}
				}
			}
			// After the main action, all reveals run in parallel and are followed by a
			// GetFinalDelay-long pause; ScatterFinished runs only when that sequence ends.
			var empty = new EmptyAction()
				{
					Duration = GetFinalDelay()
				};
			var pal = new ParallelAction(emptyBonusActions);

			var resultingAction = new SequenceAction(pal, empty);

			// Chaining the second activator from the first action's Done keeps the reveals from
			// starting until the selected slot's animation is over.
			mainBonusAction.Done += () =>
				{
					StopChangingVideos();
					AddActivator(new ActionActivator(game, resultingAction), true);
				};
			resultingAction.Done += () =>
				{
					ScatterFinished(userWonBonus, userWin, response);
				};
			AddActivator(new ActionActivator(game, mainBonusAction), true);
		}

		/// <summary>
		/// Duration given to the trailing EmptyAction after the reveals.
		/// </summary>
		protected virtual float GetFinalDelay()
		{
			return 2000;
		}

		/// <summary>
		/// Runs the win video and the text together, with the text delayed by an EmptyAction of
		/// duration 1000.
		/// </summary>
		protected virtual AbstractIntervalAction CreateWinVideoAction(AbstractIntervalAction winVideoAction, AbstractIntervalAction textAppear)
		{
			var empty = new EmptyAction()
				{
					Duration = 1000
				};
			return new ParallelAction(
				winVideoAction,
				new SequenceAction(empty, textAppear));
		}

		/// <summary>
		/// Both branches read the same font key; the selected text differs only in its fallback
		/// font and its id "scatterSelected.text", which the win video's Done handler looks up.
		/// </summary>
		private AbstractIntervalAction MakeTextAppear(string text, bool userSelection, Animation animAppear, SceneObject components, Vector2D refCenter)
		{
			TextSceneObject sceneText = null;
			if (userSelection)
			{
				sceneText = new TextSceneObject(m_game, m_scatterContentMngr,
					Configuration.GetValue(ConfigurationSectionType.FreespeenMap, "freespinsFont") ?? "slot/scatter/free_spins_selection.fnt")
					{
						Id = "scatterSelected.text"
					};
			}
			if (sceneText == null)
			{
				sceneText = new TextSceneObject(m_game, m_scatterContentMngr,
					Configuration.GetValue(ConfigurationSectionType.FreespeenMap, "freespinsFont") ?? "slot/scatter/free_spins.fnt");
			}
			sceneText.TextLineRenderer.HorizontalAlignment = HAlignment.Center;
			sceneText.TextLineRenderer.VerticalAlignment = VAlignment.Center;
			sceneText.Text = text;
			sceneText.Model.Scale = GetScale(text);

			// The text is centred on the wrapper's origin, and the wrapper sits at the slot centre
			// with a draw order above the videos.
			var winTextWrapper = new SceneObject(m_game, m_scatterContentMngr)
								{
									DrawOrder = int.MaxValue - 100
								};
			winTextWrapper.Model.Position = new Vector2D(refCenter);

			winTextWrapper.AddChild(sceneText);
			// Kept invisible until the appear animation begins.
			Utils.SetVisibility(winTextWrapper, false);
			m_scatterObjectsToHide.Add(winTextWrapper);
			components.AddChild(winTextWrapper);

			var anim = Utils.BuildAction(winTextWrapper, animAppear, m_actionBuilder, m_game);
			anim.Beginning += () =>
				{
					Utils.SetVisibility(winTextWrapper, true);
				};
			return anim;
		}

		/// <summary>
		/// Makes every icon visible again on every reel, restores the scatter line, removes and
		/// disposes every listed object, then reports the selected slot's outcome.
		/// </summary>
		protected virtual void ScatterFinished(bool wonBonusGame, long totalWin, ScatterMiniGameMessage response)
		{
			if (!IsSafeToChangeScene())
			{
				return;
			}
			var objectsToHide = m_scatterObjectsToHide;
			foreach (var item in ReelsSceneObjects)
			{
				for (var i = 0; i < IconsCount; i++)
				{
					item.SetIconVisible(i, true);
				}
			}
			// Icon visibility on the scatter action is restored only when it has a line.
			if (m_scatterAction.Line != null)
			{
				m_scatterAction.Line.IsVisible = true;
				m_scatterAction.SetIconsVisible(true);
			}
			
			foreach (var inst in objectsToHide)
			{
				RemoveFromMainScene(inst);
			}
			objectsToHide.Clear();
			if(OnScatterFinished != null)
			{
				OnScatterFinished(this, new ScatterFinishedEventArgs(wonBonusGame, totalWin, response));
			}
		}

		/// <summary>
		/// Detaches each recorded delegate from its control's Touch event, then empties both lists;
		/// it tolerates the lists being null after Dispose.
		/// </summary>
		private void Unsubscribe()
		{
			if (m_tmpSelectionDelegates != null && m_tmpSelectionControls != null)
			{
				for (var i = 0; i < m_tmpSelectionDelegates.Count; i++)
				{
					m_tmpSelectionControls[i].Touch -= m_tmpSelectionDelegates[i];
				}
			}
			if(m_tmpSelectionDelegates != null)
			{
				m_tmpSelectionDelegates.Clear();
			}
			if (m_tmpSelectionControls != null)
			{
				m_tmpSelectionControls.Clear();
			}
		}

		protected bool IsSafeToChangeScene()
		{
			return !m_disposed;
		}

		/// <summary>
		/// Detaches the object from its parent, or from the scene root when it has none, and
		/// disposes it unless dispose is false.
		/// </summary>
		private void RemoveFromMainScene(SceneObject obj, bool dispose = true)
		{
			if (m_disposed)
			{
				return;
			}
			if (obj != null)
			{
				if (obj.SceneParent != null)
				{
					obj.SceneParent.RemoveChild(obj);
				}
				else
				{
					Scene.RemoveChild(obj);
				}

				if (dispose)
				{
					obj.Dispose();
				}
			}
		}
		
		public virtual void OnScatterAppeared(int reelIndex)
		{

		}

		/// <summary>
		/// Shrinks longer text: "2,500" (5 chars) gets 0.9, "12,500" (6) gets 0.8, "1,250,000" (9)
		/// gets 0.65, and null or empty text gets 1.
		/// </summary>
		protected Vector2D GetScale(string text)
		{
			if (string.IsNullOrEmpty(text) || text.Length <= 3)
			{
				return m_textScales[0];
			}
			if (text.Length <= 5)
			{
				return m_textScales[1];
			}
			if (text.Length <= 7)
			{
				return m_textScales[2];
			}
			return m_textScales[3];
		}

		/// <summary>
		/// viewReels is indexed [row][column]; with ReelsCount 5, index 7 reads viewReels[1][2].
		/// </summary>
		private int GetIconIdByIndex(List<List<int>> viewReels, int index)
		{
			var m_slotPosX = index % ReelsCount;
			var m_slotPosY = index / ReelsCount;
			return viewReels[m_slotPosY][m_slotPosX];
		}
	}
}
