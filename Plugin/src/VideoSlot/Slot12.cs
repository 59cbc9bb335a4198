/*
 * Adds a free spins mode to a video slot: during free spins some reel icons are swapped for
 * alternates, cannon and blast videos turn special wild cells into another icon, and scatter or
 * bonus wins get framed backgrounds. Init(packageName) builds the free spins scene, Load creates
 * sprites and backgrounds, and Init(config) then wraps the scene and collects the per-reel cannon
 * actions and videos. SetFreeSpinsMode(true) plays the intro and attaches the free spins scene.
 * SetFreeSpinsMode(false) detaches it and stores the outro, which OnFreeSpinsPopupClosed later
 * starts. The shared flags m_freeSpinsRunning and m_freeSpinsIconsSwitched steer Load, Stop,
 * FillVideos and the icon swap.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene;
using Newtonsoft.Json.Linq;
using Slots.Common;
using Slots.Common.Plugin.Model;
using Evtero.Scene.Resource;
using Evtero.Video;


namespace Plugin.VideoSlot
{
	/// <summary>
	/// Slot 12 machine plugin with free spins mode.
	/// </summary>
	public class Slot12 : Slot
	{
		/// <summary>The icon identifier of free spins special wild</summary>
		private const int FREE_SPINS_SPECIAL_WILD_ICON_ID = 3;
		
		/// <summary>The icon identifier of free spins wild replacement</summary>
		private const int FREE_SPINS_WILD_REPLACEMENT_ICON_ID = 2;

		/// <summary>The icon identifier when the wild won additionaly on free spins</summary>
		private const int FREE_SPINS_WILD_WON_EXTRAICON_ID = 2;
		/// <summary>
		/// Set only by SetFreeSpinsMode; Load, Stop, FillVideos and ResumeFromMiniGame use it to
		/// choose free spins behaviour.
		/// </summary>
		private bool m_freeSpinsRunning;
		/// <summary>
		/// Guards SwitchFreeSpinsIcons so a swap is applied once until SetFreeSpinsMode clears it
		/// again.
		/// </summary>
		private bool m_freeSpinsIconsSwitched;
		/// <summary>
		/// First holds the scene built from the resource; Init(config) replaces it with a new root
		/// that wraps that scene.
		/// </summary>
		private SceneObject m_freeSpinsScene;
		private SceneObject m_mainSceneContainer;
		/// <summary>
		/// One sprite per entry of m_icons, all sharing the border frame sheet; handed to the reels
		/// as extra sprites while free spins run.
		/// </summary>
		private Sprite[] m_freeSpinsIconBackgrnds;
		/// <summary>
		/// One border object per reel cell (ReelsCount * IconsCount), parented to the icon
		/// placeholders in the same order as m_iconPlaceholders during the intro and outro videos.
		/// </summary>
		private SpriteSceneObject[] m_freeSpinsIconSprScObjcts;
		/// <summary>
		/// Reel-major list of every icon placeholder, filled in Init(config); its order must match
		/// m_freeSpinsIconSprScObjcts index for index.
		/// </summary>
		private List<SceneObject> m_iconPlaceholders;
		private AbstractIntervalAction m_freeSpinsCannonMoveAction;
		/// <summary>
		/// One shot action per reel, indexed by reel number.
		/// </summary>
		private AbstractIntervalAction[] m_freeSpinsCannonShotActions;
		/// <summary>
		/// The outro video action prepared by SetFreeSpinsMode(false) and started by
		/// OnFreeSpinsPopupClosed.
		/// </summary>
		private AbstractIntervalAction m_freeSpinsFinishAction;
		private AbstractIntervalAction m_freeSpinsFooterDimAction;

		/// <summary>
		/// Three alternate icon sprites that SwitchFreeSpinsIcons exchanges with entries 1, 2 and 3
		/// of m_icons.
		/// </summary>
		private Sprite[] m_additionalIcons;
		private VideoSceneObject m_freeSpinsBlastVideo;
		private VideoSceneObject[] m_freeSpinsCannonShotVideos;
		/// <summary>
		/// Whichever cannon shot video is playing now, so Pause can reach it; null between shots.
		/// </summary>
		private VideoSceneObject m_freeSpinsCurrCannonShotVideo;
		/// <summary>
		/// Activator of the running cannon sequence, kept so Pause can pause it.
		/// </summary>
		private ActionActivator m_freeSpinsActvtr;

		private const string BORDER_SPRITE_NAME = "slot/_i_machinefree.spr";
		/// <summary>
		/// Number of bonus backgrounds; AddBonusBackgrnd maps a reel index into the range 0 to 2.
		/// </summary>
		private const int m_bonusCountIcons = 3;

		/// <summary>
		/// Created lazily by FillVideos the first time a scatter icon of id 1 is shown in free
		/// spins.
		/// </summary>
		private VideoPlayer m_freeSpinsScatterPlayer;
		/// <summary>
		/// Hidden border sprites shown under scatter or bonus icons; filled once by Load.
		/// </summary>
		private List<SpriteSceneObject> m_bonusBackgrnds = new List<SpriteSceneObject>();

		/// <summary>
		/// Occurs when free spins classifier introduction finshed.
		/// </summary>
		public event Action FreeSpinsIntroFininshed;

		/// <summary>
		/// Occurs when free spins classifier outro finshed.
		/// </summary>
		public event Action FreeSpinsOutroFininshed;

		public SceneObject FreeSpinsScene
		{
			get { return m_freeSpinsScene; }
		}

		public Slot12(SlotsGame game, IContentManager commonContentManager)
			: base (game, commonContentManager)
		{
		}

		public override void Init(string packageName, int gameSubTypeId)
		{
			// The base must run first so Scene and its content manager exist.
			base.Init(packageName, gameSubTypeId);
			var contentMngr = Scene.ContentManager;
			var parent = Scene.FindById<SceneObject>("container");
			m_mainSceneContainer = parent;
			var sceneBuilder = new Evtero.Scene.SceneBuilder();
			// The built scene is not attached to any parent here; SetFreeSpinsMode adds it to the
			// given root once the intro video is done.
			m_freeSpinsScene = sceneBuilder
				.BuildScene(m_game, contentMngr, contentMngr.Load<SceneResource>("slot/free-spins/scene.object"));
		}

		public override void Init(StartGameResponse config, int subGameId)
		{
			base.Init(config, subGameId);
			var contentMngr = Scene.ContentManager;
			SceneObject rootScene = m_freeSpinsScene;
			// The new wrapper root copies the position and size of the slot scene's parent, so the
			// free spins scene is laid out in the same frame.
			SceneObjectModel origRootModel = ((SceneObject)Scene.Parent).Model;
			// The size comes from the child with the full resource id, or from the one with the
			// short id when the first is absent.
			Size size = (rootScene.FindById<SceneObject>("slot/free-spins/scene.object") ?? rootScene.FindById<SceneObject>("scene.object")).Model.Size;
			rootScene.Model.Size = new Size(size.Width, size.Height);
			SceneObject newRoot = new SceneObject(m_game, contentMngr);
			newRoot.Model.Position = new Vector2D(origRootModel.Position);
			newRoot.Model.Size = new Size(origRootModel.Size.Width, origRootModel.Size.Height);
			newRoot.AddChild(rootScene);
			// Center and bottom alignment anchor the free spins scene inside the wrapper.
			rootScene.Model.HPositionAlignment = Evtero.Graphics.HAlignment.Center;
			rootScene.Model.VPositionAlignment = Evtero.Graphics.VAlignment.Bottom;
			m_freeSpinsScene = newRoot;
			var cannonShotActions = new AbstractIntervalAction[ReelsCount];
			var cannonMoveActions = new List<AbstractIntervalAction>();
			var cannonShotVideos = new VideoSceneObject[ReelsCount];
			for (int i = 0; i < ReelsCount; i++)
			{
				SceneObject obj = rootScene.FindById<SceneObject>("cannon_" + i);
				// All actions named cannon_shot on this reel's cannon run together as one shot.
				cannonShotActions[i] = new ParallelAction(Utils.GetObjectActions(obj, "cannon_shot"));

				var mvActions = Utils.GetObjectActions(obj, "slot/free-spins/cannon_move");
				// Falls back to the short action name when none carry the full path; the move
				// actions of all reels are pooled into one parallel action below.
				if (mvActions.Count == 0)
				{
					mvActions = Utils.GetObjectActions(obj, "cannon_move");
				}
				cannonMoveActions.AddRange(mvActions);

				// Takes the first matching video, so each cannon must contain at least one video
				// named gun.bik.
				cannonShotVideos[i] = GetVideos(obj, "slot/free-spins/gun.bik")[0];
			}
			m_freeSpinsCannonShotActions = cannonShotActions;
			m_freeSpinsCannonMoveAction = new ParallelAction(cannonMoveActions);
			m_freeSpinsFooterDimAction = new ParallelAction(Utils.GetObjectActions(rootScene, "dimmed"));
			m_freeSpinsCannonShotVideos = cannonShotVideos;
			// m_freeSpinsIconSprScObjcts must already be filled by Load here, since its Length
			// sizes this list.
			var iconPlaceholders = new List<SceneObject>(m_freeSpinsIconSprScObjcts.Length);
			int? draworder = null;
			foreach (var r in ReelsSceneObjects)
			{
				for (int i = 0; i < IconsCount; i++)
				{
					SceneObject iconPlaceholder = r.GetIconPlaceholder(i);
					iconPlaceholders.Add(iconPlaceholder);
					// The first placeholder's draw order is copied to every other one, so every
					// icon draws at one level; the fake and bonus backgrounds placed one below
					// then sit under every icon.
					if (draworder == null)
					{
						draworder = iconPlaceholder.DrawOrder;
					}
					else
					{
						iconPlaceholder.DrawOrder = draworder.Value;
					}
				}
			}
			m_iconPlaceholders = iconPlaceholders;
		}

		public bool GetFreespinsRunning()
		{
			return m_freeSpinsRunning;
		}

		public override void Load()
		{
			// Each block below is guarded by a null or empty check, so a second Load reuses what
			// exists and only rebuilds what Unload cleared.
			base.Load();
			var contentMngr = Scene.ContentManager;
			var game = m_game;
			if (m_additionalIcons == null)
			{
				var n = 3;
				var arr = new Sprite[n];
				for (int i = 0; i < arr.Length; i++)
				{
					var sprite = new Sprite();
					// Loads frames _i_13, _i_14 and _i_15 for i = 0, 1 and 2.
					var frames = contentMngr.Load<SpriteFrameSheet>(string.Format("slot/_i_{0:D2}.spr", i + 13));
					sprite.SpriteFrameSheet = frames;
					arr[i] = sprite;
				}
				m_additionalIcons = arr;
			}
			if (m_freeSpinsIconSprScObjcts == null)
			{
				var n = ReelsCount * IconsCount;
				var arr = new SpriteSceneObject[n];
				for (int i = 0; i < arr.Length; i++)
				{
					var newSceneEl = new SpriteSceneObject(game, contentMngr, BORDER_SPRITE_NAME);
					newSceneEl.Initialize();
					arr[i] = newSceneEl;
				}
				m_freeSpinsIconSprScObjcts = arr;
			}
			// When Load runs while free spins are already running, the scene is reinitialised, the
			// icons are swapped again and the cannons move back into place.
			if (m_freeSpinsRunning)
			{
				m_freeSpinsScene.Initialize();
				// Cleared first because a fresh base Load may have rebuilt m_icons, so the swap
				// must be applied again.
				m_freeSpinsIconsSwitched = false;
				SwitchFreeSpinsIcons();
				AddActivator(new ActionActivator(m_game, m_freeSpinsCannonMoveAction), true);
			}
			if (m_freeSpinsIconBackgrnds == null && m_icons != null)
			{
				var arr = new Sprite[m_icons.Length];
				var frames = contentMngr.Load<SpriteFrameSheet>(BORDER_SPRITE_NAME);
				for (int i = 0; i < arr.Length; i++)
				{
					arr[i] = new Sprite
					{
						SpriteFrameSheet = frames,
					};
				}
				m_freeSpinsIconBackgrnds = arr;
			}
			// Only fills the list when empty, so repeated Loads do not add more children to the
			// container.
			if (m_bonusBackgrnds.Count == 0)
			{
				for (int i = 0; i < m_bonusCountIcons; i++)
				{
					var spr = new SpriteSceneObject (game, contentMngr, BORDER_SPRITE_NAME);
					spr.Visible = false;
					m_bonusBackgrnds.Add (spr);
					m_mainSceneContainer.AddChild (spr);
				}
			}
		}

		public override void Unload()
		{
			base.Unload();
			// Nulling the arrays below makes the next Load recreate them.
			if (m_freeSpinsScene != null)
			{
				m_freeSpinsScene.Deinitialize();
			}
			if (m_additionalIcons != null)
			{
				foreach (var s in m_additionalIcons)
				{
					if (s != null && s.SpriteFrameSheet != null)
					{
						s.SpriteFrameSheet.Dispose();
						s.SpriteFrameSheet = null;
					}
				}
				m_additionalIcons = null;
			}
			if (m_freeSpinsIconSprScObjcts != null)
			{
				foreach (var s in m_freeSpinsIconSprScObjcts)
				{
					if (s != null && s.Sprite.SpriteFrameSheet != null)
					{
						s.Sprite.SpriteFrameSheet.Dispose();
						s.Sprite.SpriteFrameSheet = null;
					}
				}
				m_freeSpinsIconSprScObjcts = null;
			}
			if (m_freeSpinsIconBackgrnds != null)
			{
				foreach (var s in m_freeSpinsIconBackgrnds)
				{
					if (s.SpriteFrameSheet != null)
					{
						s.SpriteFrameSheet.Dispose();
					}
					s.SpriteFrameSheet = null;
				}
				m_freeSpinsIconBackgrnds = null;
			}
		}

		/// <summary>
		/// Pauses or resumes the cannon sequence, the blast video and the current cannon shot
		/// video; null members are skipped.
		/// </summary>
		public void Pause(bool pause)
		{
			if (m_freeSpinsActvtr != null)
			{
				m_freeSpinsActvtr.Pause = pause;
			}
			if (m_freeSpinsBlastVideo != null)
			{
				m_freeSpinsBlastVideo.VideoPlayer.Pause = pause;
			}
			if (m_freeSpinsCurrCannonShotVideo != null)
			{
				m_freeSpinsCurrCannonShotVideo.VideoPlayer.Pause = pause;
			}
		}

		/// <summary>
		/// Exchanges m_icons[2], [1] and [3] with m_additionalIcons[0], [1] and [2]. Each exchange
		/// is its own inverse, so a second run after the flag is cleared restores the original
		/// icons; SetFreeSpinsMode(false) relies on this. Nothing happens while either array is
		/// null, and the flag then stays false.
		/// </summary>
		private void SwitchFreeSpinsIcons()
		{
			if (!m_freeSpinsIconsSwitched)
			{
				if (m_icons != null && m_additionalIcons != null)
				{
					Sprite temp = m_additionalIcons[0];
					m_additionalIcons[0] = m_icons[2];
					m_icons[2] = temp;

					temp = m_additionalIcons[1];
					m_additionalIcons[1] = m_icons[1];
					m_icons[1] = temp;

					temp = m_additionalIcons[2];
					m_additionalIcons[2] = m_icons[3];
					m_icons[3] = temp;
					m_freeSpinsIconsSwitched = true;
				}
			}
		}

		//hack for fs win fe
		public override void Stop(SpinResult result, bool force)
		{
			// In free spins the icons are swapped first, and any cell whose extraIconsStatus
			// equals 2 has its viewReels value set to 2 before the base stops the reels. For
			// example a status of 2 at reel 1, row 0 writes 2 into viewReels[1][0].
			if (m_freeSpinsRunning)
			{
				SwitchFreeSpinsIcons();
				if (result != null)
				{
					List<List<int>> extraIconsStatus = result.extraIconsStatus;
					if (extraIconsStatus != null)
					{
						List<List<int>> viewReels = result.viewReels;
						for (int i = 0; i < extraIconsStatus.Count; i++)
						{
							List<int> statusReel = extraIconsStatus[i];
							// viewReels must have at least as many reels as extraIconsStatus,
							// since both are indexed with i.
							List<int> viewReel = viewReels[i];
							for (int j = 0; j < statusReel.Count; j++)
							{
								int status = statusReel[j];
								if (status == FREE_SPINS_WILD_WON_EXTRAICON_ID)
								{
									viewReel[j] = FREE_SPINS_WILD_WON_EXTRAICON_ID;
								}
							}
						}
					}
				}
			}
			base.Stop(result, force);
		}

		public void HideBonusBackgrounds()
		{
			foreach (var spr in m_bonusBackgrnds) {
				spr.Visible = false;
			}
		}

		/// <summary>
		/// Outside free spins the base decides. In free spins, a scatter or bonus line gets a video
		/// and a bonus background, and every other line gets a plain sprite icon.
		/// </summary>
		protected override void FillVideos(ref List<IDrawableIcon> videos, int icon, int pos, WinLineResult resultWinLine, List<List<int>> viewReels)
		{
			if (m_freeSpinsRunning)
			{
				if(resultWinLine.scatter || resultWinLine.bonus)
				{
					// pos runs row by row: with 5 reels, pos 7 gives reel 2, row 1.
					int x = pos % ReelsCount;
					int y = pos / ReelsCount;
					IconVideo bonusBgVid;
					if (icon == 1)
					{
						if (m_freeSpinsScatterPlayer == null){
							LoadFreeSpinsScatterVideo();
						}
						bonusBgVid = CreateFreeSpinsScatterVideo(icon, x, y);
					}
					else
					{
						bonusBgVid = CreateIconVideo(icon, pos);
					}
					// When no video is made, nothing is added to the list for this icon.
					if(bonusBgVid != null)
					{
						AddBonusBackgrnd (x, y, resultWinLine.scatter);
						videos.Add(bonusBgVid);
						return;
					}
				}
				else
				{
					videos.Add(CreateSpriteIcon(icon, pos));
					return;
				}
			}
			else
			{
				base.FillVideos(ref videos, icon, pos, resultWinLine, viewReels);
			}
		}

		protected IconVideo CreateFreeSpinsScatterVideo(int icon, int x, int y)
		{
			// Positions the scatter video at the cell's world position plus the offset of icon 1.
			Vector2D posInScene = ReelsSceneObjects[x].GetIconWorldPosition(y) + IconsOffsets[1];
			return new IconVideo(m_freeSpinsScatterPlayer, m_game, icon, x, y, posInScene);
		}

		/// <summary>
		/// Centers one of the three bonus backgrounds on the cell, one draw level below it. A
		/// scatter maps reel x to x / 2 (reel 4 gives 2), any other win maps it to x - 1 (reel 3
		/// gives 2), so the result must fall in 0 to 2.
		/// </summary>
		void AddBonusBackgrnd (int x, int y, bool scatter)
		{
			var spr = GetIconPlaceholder (x, y);
			if (scatter) {
				x /= 2;
			} else {
				x--;
			}
			var size = spr.Model.Size;
			// The placeholder position plus half its size is the cell center; the origin set below
			// at half the frame size centers the sprite on that point.
			m_bonusBackgrnds[x].Model.Position = spr.Model.Position + new Vector2D(size.Width /2.0f, size.Height /2.0f);
			var fm = m_bonusBackgrnds[x].Sprite.SpriteFrameSheet.GetFrames () [0];
			var hw = fm.Dimension.Width;
			var hh = fm.Dimension.Height;
			m_bonusBackgrnds [x].Model.Origin = new Vector2D(hw / 2.0f, hh / 2.0f);
			m_bonusBackgrnds[x].DrawOrder = spr.DrawOrder - 1;
			m_bonusBackgrnds[x].Visible = true;
		}

		private void LoadFreeSpinsScatterVideo()
		{
			var freeSpinsStream = Scene.ContentManager.OpenStream("slot/7 spins.bik");
			// If the stream does not open, the player stays null and FillVideos tries again on the
			// next scatter.
			if (freeSpinsStream != null)
			{
				m_freeSpinsScatterPlayer = new VideoPlayer(m_game.Platform, m_game);
				m_freeSpinsScatterPlayer.VideoDecoder = m_game.Platform.ContentProviderFactory.GetVideoDecoder(freeSpinsStream);
			}
		}

		/// <summary>
		/// Switches free spins on or off and prepares the matching transition video on the first
		/// icon placeholder. The flag changes at once, but scene changes wait for video callbacks,
		/// which return early when Scene is null.
		/// </summary>
		public void SetFreeSpinsMode(bool freeSpins, SceneObject rootScene, SoundManager sounds)
		{
			var game = m_game;
			m_freeSpinsRunning = freeSpins;
			m_freeSpinsIconsSwitched = false;
			// Locals are captured by the delegates so they use the objects current at this call.
			var iconPlaceholders = m_iconPlaceholders;
			var fakeBackgrnds = m_freeSpinsIconSprScObjcts;
			var video = new VideoSceneObject(m_game, Scene.ContentManager);
			video.VideoPlayer.Loop = false;
			var videoPlaceholder = iconPlaceholders[0];
			if (freeSpins)
			{
				// The blast video is built once per free spins session: sized from its decoder
				// frame, centered, drawn above everything and hidden until a cannon fires.
				if (m_freeSpinsBlastVideo == null)
				{
					m_freeSpinsBlastVideo = new VideoSceneObject(game, Scene.ContentManager);
					m_freeSpinsBlastVideo.VideoName = "slot/video_15.bik";
					m_freeSpinsBlastVideo.VideoPlayer.Loop = false;
					m_freeSpinsBlastVideo.Initialize();
					m_freeSpinsBlastVideo.TextureRenderer.DimensionSource = DimensionSource.Video;
					m_freeSpinsBlastVideo.Model.Size = new Size((int)m_freeSpinsBlastVideo.VideoPlayer.VideoDecoder.Description.FrameWidth,
					                                          (int)m_freeSpinsBlastVideo.VideoPlayer.VideoDecoder.Description.FrameHeight);
					m_freeSpinsBlastVideo.Model.Origin = new Vector2D(
						m_freeSpinsBlastVideo.Model.Size.Width * 0.5f,
						m_freeSpinsBlastVideo.Model.Size.Height * 0.5f);
					m_freeSpinsBlastVideo.DrawOrder = Int32.MaxValue;
					m_freeSpinsBlastVideo.Visible = false;
					m_mainSceneContainer.AddChild(m_freeSpinsBlastVideo);
				}
				video.VideoName = "slot/free-spins/bg_up.bik";
				video.Initialize();
				videoPlaceholder.AddChild(video);
				// The fake borders go one draw level below the transition video so they show under
				// it.
				var iconTempBackDrawOrder = video.DrawOrder - 1;
				var videoAction = new VideoAction(video.VideoPlayer);
				videoAction.Beginning += delegate
				{
					if (Scene == null)
					{
						return ;
					}
					sounds.PlayStreamedSound("free_spins_start_end", false);
					AddFakeIconsBackgrnds(iconPlaceholders, fakeBackgrnds, iconTempBackDrawOrder);
				};
				videoAction.Done += delegate
				{
					video.Dispose();
					if (Scene == null)
					{
						return ;
					}
					// The free spins scene and the extra sprites appear only once the intro video
					// is done.
					rootScene.AddChild(m_freeSpinsScene);
					videoPlaceholder.RemoveChild(video, ComponentRemoveMode.Deinitialize);
					foreach (var r in ReelsSceneObjects)
					{
						r.SetExtraSprites(m_freeSpinsIconBackgrnds);
					}
				};
				// The intro runs the video, then the cannon move, then the footer dimming; only
				// after all three are the fake borders removed and FreeSpinsIntroFininshed raised.
				var action = new SequenceAction(videoAction, m_freeSpinsCannonMoveAction, m_freeSpinsFooterDimAction);
				action.Done += delegate
				{
					if (Scene != null)
					{
						RemoveFakeIconsBackgrnds(iconPlaceholders, fakeBackgrnds);
					}
					FreeSpinsIntroFininshed();
				};
				AddActivator(new ActionActivator(m_game, action), true);
			}
			else
			{
				// Flag was cleared above, so this call exchanges the icons again and restores the
				// normal set.
				SwitchFreeSpinsIcons();
				// Expects an earlier intro call to have created the blast video.
				m_freeSpinsBlastVideo.Dispose();
				m_freeSpinsBlastVideo = null;
				video.VideoName = "slot/free-spins/bg_down.bik";
				video.Initialize();
				videoPlaceholder.AddChild(video);
				var iconTempBackDrawOrder = video.DrawOrder - 1;
				var videoAction = new VideoAction(video.VideoPlayer);
				videoAction.Beginning += delegate
				{
					if (Scene == null)
					{
						return ;
					}
					sounds.PlayStreamedSound("free_spins_start_end", false);
					AddFakeIconsBackgrnds(iconPlaceholders, fakeBackgrnds, iconTempBackDrawOrder);
					foreach (var r in ReelsSceneObjects)
					{
						r.SetExtraSprites(null);
					}
				};
				videoAction.Done += delegate
				{
					video.Dispose();
					if (Scene == null)
					{
						return ;
					}
					FreeSpinsOutroFininshed();
					HideBonusBackgrounds();
					videoPlaceholder.RemoveChild(video, ComponentRemoveMode.Deinitialize);
					RemoveFakeIconsBackgrnds(iconPlaceholders, fakeBackgrnds);
					m_freeSpinsCurrCannonShotVideo = null;
				};
				// The free spins scene is removed right away, while the outro video is only stored
				// and started by OnFreeSpinsPopupClosed.
				rootScene.RemoveChild(m_freeSpinsScene, ComponentRemoveMode.Deinitialize);
				m_freeSpinsFinishAction = videoAction;
			}
		}

		public override void ResumeFromMiniGame()
		{
			// Reapplies the free spins border sprites before the base resumes the reels.
			if (m_freeSpinsRunning)
			{
				foreach (var r in ReelsSceneObjects)
				{
					r.SetExtraSprites(m_freeSpinsIconBackgrnds);
				}
			}
			base.ResumeFromMiniGame();
		}

		/// <summary>
		/// icons is indexed row first, then reel. Each cell equal to 3 gets one step that runs that
		/// reel's cannon shot together with the shared blast video, and the steps play one after
		/// another, reel by reel. When there are no such cells the callback runs at once.
		/// </summary>
		public void PlayFreeSpinIconsAnimations(List<List<int>> icons, Action animationsFininshed, SoundManager sounds)
		{
			var actions = new List<AbstractIntervalAction>(3);
			for (int i = 0; i < ReelsCount; i++)
			{
				for(int j = 0; j < IconsCount; j++)
				{
					if (icons[j][i] == FREE_SPINS_SPECIAL_WILD_ICON_ID)
					{
						int iconIndLoc = j;
						var p = GetIconPlaceholder(i, iconIndLoc).Model;
						// Position minus origin gives the cell's top-left corner, plus half its
						// size gives the center; the blast video's origin is its center, so it
						// covers the cell.
						var videoPos = (p.Position - new Vector2D(p.Origin)) + new Vector2D(p.Size.Width * 0.5f, p.Size.Height * 0.5f);
						var videoAction = new VideoAction(m_freeSpinsBlastVideo.VideoPlayer);
						var reel = ReelsSceneObjects[i];
						videoAction.Beginning += delegate
						{
							if (Scene == null)
							{
								return ;
							}
							sounds.PlayStreamedSound("free_spins_cannon_fire", false);
							// The single blast video is moved to this cell when its step begins,
							// since every step shares it.
							m_freeSpinsBlastVideo.Model.Position = videoPos;
							//hack: need update updateTransformation
							m_freeSpinsBlastVideo.Model.CalculateWorldParams(m_freeSpinsBlastVideo.SceneParent.Model);
							m_freeSpinsBlastVideo.Visible = true;
						};
						videoAction.Done += delegate
						{
							if (Scene == null)
							{
								return ;
							}
							// After the blast the cell shows icon 2 and the blast video is hidden
							// again.
							reel.ReplaceIcon(iconIndLoc, FREE_SPINS_WILD_REPLACEMENT_ICON_ID);
							m_freeSpinsBlastVideo.Visible = false;
						};
						var cannonShotVideos = m_freeSpinsCannonShotVideos[i];
						var cannonShotAction = m_freeSpinsCannonShotActions[i];
						cannonShotAction.Beginning += delegate
						{
							m_freeSpinsCurrCannonShotVideo = cannonShotVideos;
						};
						cannonShotAction.Done += delegate
						{
							m_freeSpinsCurrCannonShotVideo = null;
						};
						actions.Add(new ParallelAction(cannonShotAction, videoAction));
					}
				}
			}
			if(actions.Count > 0)
			{
				var action = new SequenceAction(actions);
				action.Done += delegate
				{
					animationsFininshed();
					// Clearing the activator stops Pause from targeting a finished sequence.
					m_freeSpinsActvtr = null;
					m_freeSpinsCurrCannonShotVideo = null;
				};
				m_freeSpinsActvtr = new ActionActivator(m_game, action);
				AddActivator(m_freeSpinsActvtr, true);
			}
			else
			{
				animationsFininshed();
			}
		}

		/// <summary>
		/// Starts the stored outro, or raises FreeSpinsOutroFininshed directly when no outro was
		/// prepared.
		/// </summary>
		public void OnFreeSpinsPopupClosed()
		{
			if (Scene == null)
			{
				return;
			}
			if (m_freeSpinsFinishAction != null)
			{
				AddActivator(new ActionActivator(m_game, m_freeSpinsFinishAction), true);
			}
			else
			{
				FreeSpinsOutroFininshed();
			}
		}

		/// <summary>
		/// Pairs placeholder i with border i; fakeBackgrnds must have at least as many entries as
		/// the placeholder list.
		/// </summary>
		private static void AddFakeIconsBackgrnds(List<SceneObject> iconPlaceholders, SpriteSceneObject[] fakeBackgrnds, int iconDrawOrder)
		{
			for (int i = 0; i < iconPlaceholders.Count; i++)
			{
				var fakeBackgrnd = fakeBackgrnds[i];
				var iconParentSO = iconPlaceholders[i];
				fakeBackgrnd.DrawOrder = iconDrawOrder;
				iconParentSO.AddChild(fakeBackgrnd);
			}
		}

		private static void RemoveFakeIconsBackgrnds(List<SceneObject> iconPlaceholders, SpriteSceneObject[] fakeBackgrnds)
		{
			for (int i = 0; i < iconPlaceholders.Count; i++)
			{
				iconPlaceholders[i].RemoveChild(fakeBackgrnds[i], ComponentRemoveMode.Deinitialize);
			}
		}

		/// <summary>
		/// Returns every video under parent whose name matches exactly, in the order FindByType
		/// gives.
		/// </summary>
		private List<VideoSceneObject> GetVideos(SceneObject parent, string videoName)
		{
			var foundVideos = parent.FindByType<VideoSceneObject>();
			var newList = new List<VideoSceneObject>();
			foreach (var video in foundVideos)
			{
				if (video.VideoName.Equals(videoName))
				{
					newList.Add(video);
				}
			}
			return newList;
		}

		/// <summary>
		/// Frees the sprites, videos and scatter player owned here, then lets the base dispose the
		/// rest.
		/// </summary>
		public override void Dispose()
		{
			if (m_freeSpinsIconBackgrnds != null)
			{
				foreach (var s in m_freeSpinsIconBackgrnds)
				{
					if (s != null && s.SpriteFrameSheet != null)
					{
						s.SpriteFrameSheet.Dispose();
						s.SpriteFrameSheet = null;
					}
				}
			}
			if (m_freeSpinsIconSprScObjcts != null)
			{
				foreach (var s in m_freeSpinsIconSprScObjcts)
				{
					if (s != null)
					{
						if (s.Sprite.SpriteFrameSheet != null)
						{
							s.Sprite.SpriteFrameSheet.Dispose();
						}
						s.Dispose();
					}
				}
			}
			if (m_additionalIcons != null)
			{
				foreach (var s in m_additionalIcons)
				{
					if (s != null && s.SpriteFrameSheet != null)
					{
						s.SpriteFrameSheet.Dispose();
						s.SpriteFrameSheet = null;
					}
				}
			}
            if (m_freeSpinsBlastVideo != null)
            {
                m_freeSpinsBlastVideo.Dispose();
                m_freeSpinsBlastVideo = null;
            }
            if (m_freeSpinsCannonShotVideos != null)
            {
            	foreach (var vid in m_freeSpinsCannonShotVideos)
                {
            		vid.Dispose();
                }
            }
			m_freeSpinsCannonShotVideos = null;

			if (m_bonusBackgrnds != null) {
				foreach (var spr in m_bonusBackgrnds) {
					spr.Dispose ();
				}
				m_bonusBackgrnds = null;
			}

			if (m_freeSpinsScatterPlayer != null)
			{
				m_freeSpinsScatterPlayer.Dispose();
			}
			base.Dispose();
		}
	}
}
