/*
 * Builds and runs a lobby room that lays all configured games out in one horizontal row, with a
 * progress track between each pair of neighbouring machines. The mask and sleigh on each track
 * show that game's progress. BuildRoom creates the holder, the page, the icons and the offsets,
 * then starts the background download. UpdateRoomInfo stores the progress data, which LoadRoom
 * applies each time the room is shown, animating partial tracks along a sine arc. UnLoadRoom
 * detaches the background and disposes the snow so the next LoadRoom rebuilds it, and Dispose
 * releases bars, animators, sprites and the HTTP content manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Evtero;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.SceneV2.Widgets;
using Evtero.Scene;

using Slots.Common.Content;
using Slots.Common.Cache;
using Slots.Common.Lobby.Model;
using Slots.Common.Lobby.Model.Games;
using BrivaRix.Common.Utils;
using BrivaRix.Common.Widgets;

namespace BrivaRix.Common.Screens.Lobby.Rooms
{
	public class XMasRoomBuilder : RegularRoomBuilder
	{
		/// <summary>
		/// Name of the holder made by CreateRoomHolder, then the two state machine events RunState
		/// posts on the lobby root: the first when transitions are wanted, the second to switch
		/// straight to the room.
		/// </summary>
		private const string ROOM_HOLDER_NAME = "BlankRoom";
		private const string GOTO_ROOM_STATE_NAME = "go_to_blank_room";
		private const string GOTO_ROOM_FAST_STATE_NAME = "blank_room";

		private readonly HttpContentManager _httpContentManager;

		private SpriteSceneObject _spriteBackground;

		private SceneObject _snowParticles;

		/// <summary>
		/// One track per game, keyed by the sub-game id of the machine that follows the track;
		/// filled while pages are built and read by UpdateProgressBars and Dispose.
		/// </summary>
		private readonly Dictionary<int, ProgressItem> _progressBars = new Dictionary<int, ProgressItem>();
		/// <summary>
		/// Width and height of the track mask, recorded by LoadProgressBarObject: the width is the
		/// track length in pixels and the height is the arc height.
		/// </summary>
		private int _maxProgressValueX;
		private int _maxprogressValueY;
			
		private GameSubType[] _roomGames;
		private Room _roomInfo;

		/// <summary>
		/// Set by CalculateCoeficientForProgressBar: coefX maps 0..width onto 0..π, and dividing by
		/// coefY multiplies by the track height.
		/// </summary>
		private double _coefX;
		private double _coefY;

		private OpenRoomMessage _openRoomInfo;
		/// <summary>
		/// Replaced on each LoadRoom so every showing starts with fresh interpolations.
		/// </summary>
		private Animator _progressAnimator = new Animator();
		private Animator _progressDeerAnimator = new Animator();

        public XMasRoomBuilder(
            IContentManager contentManager,
			SceneBuilder sceneBuilder,
			IGameIconFactory gameIconFactory,
			Room roomInfo,
            IEnumerable<GameSubType> gamesInfo,
            LobbyMode lobbyMode,
            SceneObject rootScene,
            CacheManager streamManager
			) 
			: base(contentManager, sceneBuilder, gameIconFactory, gamesInfo, lobbyMode, rootScene)
        {
			_roomInfo = roomInfo;
			// Separate content manager for the downloaded background sprite; Dispose releases it.
			_httpContentManager = new HttpContentManager(this.Game, streamManager);
        }

		#region IRoomBuilder implementation

        public override void BuildRoom(int roomId, ref List<SceneObject> gamesPages, ref List<LobbyRoom> lobbyRooms, ref Dictionary<int, Button> icons, ref SceneObject marketingAreaHolder)
        {
            CreateRoomHolder();

            int pageIndex = 0;
            _lobbyRoom = new LobbyRoom(roomId, GetRoomType(), GetRoomName(), new LinearLayout(Game, RoomContentManager, LinearLayout.Direction.Horizontal), this);

			// In free-spin mode only free-spin games can match configuration entries; the others
			// become null in GetGameSubType and get a coming-soon icon below.
			if(_lobbyMode == LobbyMode.FreeSpin)
			{
                _gamesInfo = _gamesInfo.Where(game => game.IsFreeSpinEnabled);
			}

			_roomGames = GetGameSubType(roomId);
			List<SceneObject> machineHolders = new List<SceneObject>(_roomGames.Length);

			SceneObject startOffsetObject;
			SceneObject endOffsetObject;
            // Pages are added until there are at least as many holders as games. CreatePages puts
            // one holder per configuration entry, Machine1 to MachineN, on each page, so one page
            // normally covers every game.
            do
            {
                SceneObject pageScene = CreatePages(pageIndex, FeaturedMachineSupported, MarketingAreaType);
				startOffsetObject = pageScene.FindById<SceneObject>("StartOffset");
				endOffsetObject = pageScene.FindById<SceneObject>("EndOffset");

                _lobbyRoom.RoomLayout.Add(pageScene);

                // Collects Machine1, Machine2, ... in order and stops at the first missing id, so
                // holder order matches game order.
                for (int i = 0; ; ++i)
                {
                    SceneObject machineHolder = pageScene.FindById<SceneObject>(
                        string.Format("Machine{0}", i + 1));
                    if (machineHolder == null)
                    {
                        break;
                    }
                    machineHolders.Add(machineHolder);
                }

				++pageIndex;
			}
			while(machineHolders.Count < _roomGames.Length);

			for (int i = 0; i < machineHolders.Count; ++i)
			{
				var machineHolder = machineHolders[i];

				Button icon = null;
				// Holders past the game list, unmatched games, and games whose CreateIcon returns
				// null all get the coming-soon icon.
				var gameSubType = i < _roomGames.Length ? _roomGames[i] : null;
				if( gameSubType != null )
				{
					icon = CreateIcon(gameSubType.gameSubTypeId, GameIconLocation.Page);
				}
				if( icon == null )
				{
					icon = CreateComingSoonIcon();
				}
				// Only the first icon for a sub-game id is registered, so a repeated id does not
				// make Add throw.
				if( gameSubType != null && !icons.ContainsKey( gameSubType.gameSubTypeId ) )
				{
					icons.Add( gameSubType.gameSubTypeId, icon );
				}

				var iconSizeObj = icon.FindById<SceneObject>("IconSize");
				if( iconSizeObj != null )
				{
					// The start offset is sized so the first icon is centred when the row is at
					// its start, and the end offset does the same for the last icon. With a lobby
					// width of 1280 and an icon width of 300, each becomes 640 - 150 = 490. With a
					// single holder only the start offset is resized.
					if( i == 0 )
					{
						startOffsetObject.Model.Size = new Size(Static.DeviceScreen.LobbyCoordinateSystem.Width / 2 - iconSizeObj.Model.Size.Width / 2, startOffsetObject.Model.Size.Height);
					}
					else if( i == machineHolders.Count - 1 )
					{
						endOffsetObject.Model.Size = new Size(Static.DeviceScreen.LobbyCoordinateSystem.Width / 2 - iconSizeObj.Model.Size.Width / 2, endOffsetObject.Model.Size.Height);
					}
					// Shifts the icon by the IconSize child's position so that region begins at
					// the holder's origin, then gives the holder that size so the layout spaces
					// holders by icon size.
					icon.Model.Position = new Vector2D(icon.Model.Position.X - iconSizeObj.Model.Position.X, icon.Model.Position.Y - iconSizeObj.Model.Position.Y);
					machineHolder.Model.Size = iconSizeObj.Model.Size;
				}

				machineHolder.AddChild(icon);
			}

            lobbyRooms.Add(_lobbyRoom);

            AddRoomToScrollContainer();

            // Not awaited, so BuildRoom returns before the image arrives.
            TryToDownloadBackground();
        }

        public override void UnLoadRoom()
        {
			// The background is only detached so LoadRoom can add the same sprite again; the snow
			// is disposed and cleared so LoadRoom builds a fresh one.
			if( _spriteBackground != null )
                _roomHolder.RemoveChild(_spriteBackground, ComponentRemoveMode.Remove);
			if( _snowParticles != null )
			{
				_roomHolder.RemoveChild(_snowParticles, ComponentRemoveMode.RemoveAndDispose);
				_snowParticles = null;
			}
        }

        public override void UpdateRoomInfo(OpenRoomMessage roomInfo)
        {
            _openRoomInfo = roomInfo;
        }

        public override void LoadRoom(RoomName fromRoom, bool usingTransitions = false)
        {
			_progressAnimator = new Animator();
			_progressDeerAnimator = new Animator();
			if( _spriteBackground != null )
                _roomHolder.AddChild(_spriteBackground);
			if( _snowParticles == null )
				_snowParticles = LoadSnowParticlesObject();
			_roomHolder.AddChild(_snowParticles);

			// UpdateRoomInfo must have run first: UpdateIcons skips a null message, but
			// UpdateProgressBars and ScrollToLastOpenMachine read its configuration directly.
			UpdateIcons();
            UpdateProgressBars();
			ScrollToLastOpenMachine();

			RunState(fromRoom, usingTransitions);
		}

        #endregion

        #region RegularRoomBuilder

        protected override SceneObject CreatePages(int pageIndex, bool featuredMachineSupported = false, string marketingAreaType = "")
        {
            LinearLayout page = new LinearLayout(Game, RoomContentManager, LinearLayout.Direction.Horizontal);

			
			// Every configuration entry but the last gets a holder followed by a track, and the
			// last holder closes the row. For example, three entries give Machine1, track,
			// Machine2, track, Machine3.
			for (int i = 0; i < _roomInfo.configuration.Count - 1; ++i)
			{
				AddMachineHolderToPage(ref page, i + 1);
                AddProgressBarToPage(ref page, i);
			}
			// Must follow at least one AddProgressBarToPage, because the coefficients divide by
			// the mask size that LoadProgressBarObject records.
			CalculateCoeficientForProgressBar();
			AddMachineHolderToPage(ref page, _roomInfo.configuration.Count);

			// Built here, but attached to the room holder only in LoadRoom.
			_snowParticles = LoadSnowParticlesObject();

			// Empty spacers: StartOffset is inserted before Machine1 and EndOffset is appended
			// after the last holder; BuildRoom resizes both later.
			AddMachineOffset(ref page, "StartOffset", 0);
			AddMachineOffset(ref page, "EndOffset", -1);

            return page;
        }

        protected override GameSubType[] GetGameSubType(int roomId)
        {
			List<int> subgameid = new List<int>();
			for (int x=0; x<_roomInfo.configuration.Count; x++)
			{
				subgameid.Add(_roomInfo.configuration[x].subGameId);
			}
			// Games are matched by sub-game id in configuration order, the order of the holders and
			// progress tracks. An id with no matching game keeps its place as null.
			return subgameid
				.Select(id => _gamesInfo.FirstOrDefault(g => g.gameSubTypeId == id))
				.ToArray();
        }

        protected override void CreateRoomHolder()
        {
            _roomHolder = CreateRoomHolder(ROOM_HOLDER_NAME);
            _roomScroll = CreateScrollArea();

            _roomHolder.AddChild(_roomScroll);
        }

        protected override void RunState(RoomName fromRoom, bool usingTransitions = false)
        {
            _rootLobbyScene.PostStateMachineEvent(usingTransitions ? GOTO_ROOM_STATE_NAME : GOTO_ROOM_FAST_STATE_NAME);
        }

        protected override RoomType GetRoomType()
        {
			return RoomType.Xmas;
        }

        protected override RoomName GetRoomName()
        {
            return RoomName.Xmas;
        }

        /// <summary>
        /// Takes the Machine child out of a freshly built template and returns it alone, renamed
        /// Machine{machineIndex1}; the second index is not read.
        /// </summary>
        protected override SceneObject LoadMachineHolderObject(int machineIndex1 = -1, int machineIndex2 = -1)
        {
            var resource = RoomContentManager.Load<SceneResource>("sceneXmasMachine.object");
            var holder = RoomSceneBuilder.BuildSceneObject<SceneObject>("root", resource);
            if (holder == null)
            {
                return null;
            }
            var machine = holder.FindById<SceneObject>("Machine");
            holder.RemoveChild(machine, ComponentRemoveMode.Remove);
            machine.Id = string.Format("Machine{0}", machineIndex1);
            return machine;
        }

        #endregion

        #region XMasRoom Internal
		private void UpdateIcons()
		{
			if (_openRoomInfo == null)						
			{
				return;
			}
			
			foreach (var confInfo in _openRoomInfo.configuration)
			{
				_gameIconFactory.UpdateIconOverlay(confInfo.subGameId);
			}
		}

		private void CalculateCoeficientForProgressBar()
		{
			_coefX = Math.PI/_maxProgressValueX;
			_coefY = 1/(float)_maxprogressValueY;
		}

        private void AddMachineHolderToPage(ref LinearLayout page, int machineId)
		{
			var machineHolder = LoadMachineHolderObject(machineId, -1);
			// Holders are raised one above their template draw order and tracks lowered one below
			// theirs, so where they overlap the holders sort after the tracks.
			++machineHolder.DrawOrder;
            page.Add(machineHolder);
        }

        private void AddProgressBarToPage(ref LinearLayout page, int index)
		{
            var progressBarHolder = LoadProgressBarObject();

			SceneObject sleigh = progressBarHolder.FindById<SceneObject>("Sleigh");

			--progressBarHolder.DrawOrder;

            MaskSceneObject progressBar = progressBarHolder.FindByType<MaskSceneObject>()[0];
			ProgressItem item = new ProgressItem();
			item.progressBar = progressBar;
			item.progressSleigh = sleigh;
			// The track at index i sits between Machine{i+1} and Machine{i+2} and is keyed by the
			// later machine's id, configuration[i+1], so the first game has no track. A repeated
			// sub-game id would make Add throw.
			_progressBars.Add(_roomInfo.configuration[index + 1].subGameId, item);

            page.Add(progressBarHolder);
        }

		private void AddMachineOffset(ref LinearLayout page, string nameId, int position = -1)
		{
			var offset = LoadMachineHolderObject(-1, -1);
			// Releasing the children to the pool leaves an empty object with the template's size
			// to act as a spacer.
			offset.RemoveAllChildren(ComponentRemoveMode.ReleaseToPool);
			offset.Id = nameId;
			if(position == -1)
                page.Add(offset);
			else
                page.Insert(position, offset);
		}

		private SceneObject LoadProgressBarObject()
		{
			var progressBarResource = RoomContentManager.Load<SceneResource>("sceneProgressBar.object");
			var holder = RoomSceneBuilder.BuildSceneObject<SceneObject>("root", progressBarResource);
			if(holder == null)
			{
				return null;
			}
			// Returns the ProgrMask node itself, detached from its template; each call overwrites
			// the recorded size with values from the same template.
			var progressBar = holder.FindById<SceneObject>("ProgrMask");
			_maxProgressValueX = progressBar.Model.Size.Width;
			_maxprogressValueY = progressBar.Model.Size.Height;
			holder.RemoveChild(progressBar, ComponentRemoveMode.Remove);
			return progressBar;
		}
		private SceneObject LoadSnowParticlesObject()
		{
			var snowPartlesResource = RoomContentManager.Load<SceneResource>("sceneSnowParticles.object");
			if(snowPartlesResource == null)
			{
				return null;
			}
			var particles = RoomSceneBuilder.BuildSceneObject<SceneObject>("root", snowPartlesResource);
			// Draws below the other room content but above the background, which uses -2.
			particles.DrawOrder = -1;
			return particles;
		}

		private void ScrollToLastOpenMachine()
		{
			// Finds the first entry below 100 percent; if that is entry 0, or every entry is
			// complete, the index stays 0 and nothing scrolls. With progress 100, 100, 40 the
			// index is 2, so the target is Machine2, the last completed machine before the track
			// in progress.
			int lastOpenMachineIndex = 0;
			for (int i = 0; i < _openRoomInfo.configuration.Count; ++i)
			{
				if (_openRoomInfo.configuration[i].progress != 100)
				{
					lastOpenMachineIndex = i;
					break;
				}
			}
			if (lastOpenMachineIndex == 0)
				return;

			SceneObject openMachine = _roomScroll.FindById<SceneObject>("Machine" + lastOpenMachineIndex);
			SceneObject firstMachine = _roomScroll.FindById<SceneObject>("StartOffset");
			// Subtracts the StartOffset width, which BuildRoom sized to centre the first icon, to
			// place the target holder where the first one sits at the start.
			_roomScroll.ScrollTo(openMachine.Model.Position.X - firstMachine.Model.Size.Width, false, 1.0f);
		}

		private void UpdateProgressBars()
		{
			foreach (var item in _progressBars)
			{
				// First throws if the open-room message lacks a configured sub-game id.
				float progressPercent = _openRoomInfo.configuration.First(r => r.subGameId == item.Key).progress;
				float progressValue = CalculateProgress(progressPercent);
				
                // A completed track jumps to full length with its sleigh at the end of the arc.
                // Every other track is reset to zero width with its sleigh at the origin, so
                // partial ones animate up from the start; at 0 percent nothing animates.
                item.Value.progressBar.MaskModel.Size = new Size((int)(progressPercent == 100 ? progressValue : 0), item.Value.progressBar.MaskModel.Size.Height);
				item.Value.progressSleigh.Model.Position = progressPercent == 100 ? CalculateSleighPosition(progressValue) : new Vector2D(0.0f, 0.0f);

                if (progressPercent != 0 && progressPercent != 100)
                {                    
			        AnimateProgressTo(progressValue, item.Value);
                }
			}
		}

		/// <summary>
		/// Converts a percentage into pixels along the track: with a width of 400, 25 percent gives
		/// 400 * 0.25 = 100.
		/// </summary>
		private float CalculateProgress(float percent)
		{
			float progress = 0.0f;

			if (percent != 0.0f)
				progress = _maxProgressValueX * (percent/100);

			return progress;
		}

		private void AnimateProgressTo(float value, ProgressItem progressItem)
		{
			// Both interpolations run for 2000 animator time units, from the current mask width or
			// sleigh X to the target clamped to 0..width; UpdateProgressBars has already reset
			// both to zero.
			_progressAnimator.LinearInterpolation(2000.0f, progressItem.progressBar.MaskModel.Size.Width, MathHelper.Clamp(value, 0.0f, _maxProgressValueX), f =>
				{
                    progressItem.progressBar.MaskModel.Size = new Size((int)f, progressItem.progressBar.MaskModel.Size.Height);
                }, null);

			_progressDeerAnimator.LinearInterpolation(2000.0f, progressItem.progressSleigh.Model.Position.X, MathHelper.Clamp(value, 0.0f, _maxProgressValueX), f =>
				{
					progressItem.progressSleigh.Model.Position = CalculateSleighPosition(f);
					progressItem.progressSleigh.Model.Skew = CalculateSkewForDeer(f);
					if(progressItem.progressSleigh != null)
					{
						// The first frame at zero shows and starts the sleigh's animation;
						// reaching the target stops it.
						if(f == 0.0f)
						{
							progressItem.progressSleigh.PostStateMachineEvent("show");
							progressItem.progressSleigh.PostStateMachineEvent("start");
						}
						else if(f >= value)
						{
							progressItem.progressSleigh.PostStateMachineEvent("stop");
						}
					}
				}, null);
		}

		private Vector2D CalculateSkewForDeer(float posX)
		{
            // Skew is acos(sin(x·π/width)) times the track height, halved, and negated past the
            // midpoint. With height 50 it is about 39.3 at x = 0, falls to 0 at the peak, and
            // turns negative beyond it.
            int sign = 1;
            if (posX > _maxProgressValueX * 0.5)
            {
                sign = -1;
            }
			var sk = (float)(Math.Acos(Math.Sin(posX * _coefX))/_coefY * sign) * 0.5f;
			return new Vector2D(sk, sk);
		}

		private Vector2D CalculateSleighPosition(float progressX)
		{
			// The sleigh rides a half-sine arc as tall as the track: with width 400 and height 50,
			// x = 200 gives sin(π/2) · 50 = 50, and x = 100 gives about 35.4.
			float deerY = (float)(Math.Sin((double)(progressX * _coefX))/_coefY);
			return new Vector2D(progressX, deerY);
		}

        private async void TryToDownloadBackground()
        {
			// With no background URL no sprite is created, and LoadRoom adds none.
			if (string.IsNullOrEmpty(_roomInfo.backgroundUrl))
			{
				return;
			}
			
			var baseUrl = _roomInfo.backgroundUrl;

			// The file name is BACKGROUND_FILENAME formatted with the screen height, appended to
			// the base URL.
			var name = string.Format(BACKGROUND_FILENAME,
                this.Game.GraphicsDevice.CoordinateSystem.Height.ToString());
			var url = baseUrl + name;

            _spriteBackground.DisposeIfNotNull();
            // The field is set before the first await, so a LoadRoom that runs while the image is
            // still loading already adds this sprite.
            _spriteBackground = new SpriteSceneObject(Game, _httpContentManager, url)
                {
					NormalSprite = { DimensionSource = DimensionSource.ImageSize },
                    Model = { Size = Game.Platform.GraphicsDevice.CoordinateSystem.Size }
                };

			// ConfigureAwait(false) lets the rest of the method continue off the calling context,
			// so the draw order may be set from another thread.
			await _spriteBackground.LoadAsync().ConfigureAwait(false);

			_spriteBackground.DrawOrder = -2;
        }

		public override void Dispose()
		{
			base.Dispose();

			// Each track's mask and sleigh are disposed individually; the animators, background,
			// snow and HTTP content manager follow through DisposeIfNotNull.
			foreach(KeyValuePair<int, ProgressItem> item in _progressBars)
			{
				item.Value.progressBar.Dispose();
				item.Value.progressSleigh.Dispose();
			}

			_progressAnimator.DisposeIfNotNull();
			_progressDeerAnimator.DisposeIfNotNull();

            _spriteBackground.DisposeIfNotNull();
			_snowParticles.DisposeIfNotNull();
			_httpContentManager.DisposeIfNotNull();
		}

        #endregion
    }
}
