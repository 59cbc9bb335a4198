/*
 * Drives one contest entry in the list. Init fills it from a contest DTO, Update(dto) refreshes
 * prize and player count, and Update(GameTime) counts down the time left each frame, redrawing the
 * timer and progress bar. An entry with more than one game gets a toggle that slides out a panel
 * with up to four more game icons. The animation's Done callbacks set the open flag and show the
 * toggle again, while the per-frame update widens the item to follow the sliding list. Free
 * detaches the icons so the item can be filled again.
 */
namespace BrivaRix.Common.Screens.Contests
{
    using System;
    using System.Collections.Generic;

    using Evtero;
    using Evtero.Scene;
    using Evtero.SceneV2.Widgets;

    using Slots.Common;
    using Slots.Common.Helpers;
    using Slots.Common.Lobby.Model.Contests.Response;
    using Slots.Common.Utils;

    using BrivaRix.Common.Utils;

    internal class ContestItem : IDisposable
    {
        /// <summary>
        /// Names of the slider animations. The Value strings are the action keys on the list
        /// object, and the members are posted as events to the slider panel, in a short or long
        /// variant picked by the number of games.
        /// </summary>
        private enum PanelState
        {
            [Value("slider_short_open")]
            ShortOpen,
            
            [Value("slider_short_close")]
            ShortClose,
            
            [Value("slider_long_open")]
            LongOpen,
            
            [Value("slider_long_close")]
            LongClose
        }

        /// <summary>
        /// Visual states posted to the toggle button when an animation ends: Closed after closing,
        /// Short or Long after opening.
        /// </summary>
        private enum ButtonState
        {
            [Value("up")]
            Closed,
            
            [Value("up2")]
            Short,
            
            [Value("up3")]
            Long
        }

        private readonly SceneObject _sceneObject;
        private readonly SoundManager _soundManager;
        private readonly List<SceneObject> _icons; 
        private readonly IGameIconFactory _iconFactory;
        private readonly bool _isDisabled;
        private readonly Button _toggleButton;
        private bool _inited;
        private bool _iconsInited;

        // labels
        private readonly TextSceneObject _title;
        private readonly TextSceneObject _prize;
        private readonly TextSceneObject _playersCount;
        private readonly TextSceneObject _timer;
        private readonly SceneObject _progress;

        private SceneObject _panel;
        private SceneObject _list;
        private float _initialSize;
        private float _position;
        private bool _animating;
        private ContestUserListDto _dto;
        private long _lastTtf;
        private double _ttf;
        private PanelState _openState;
        private PanelState _closeState;
        private ButtonState _buttonState;
        private readonly Size _size;
        private bool _opened;
        private bool _dirty;

        public SceneObject SceneObject {
            get { return _sceneObject; }
        }

        public int Id
        {
            get
            {
                return _dto.contestListEntity.subContestId;
            }
        }

        public byte CountGames
        {
            get { return (_dto == null) ? (byte) 0 : (byte) _dto.contestListEntity.gameSubtypeId.Count; }
        }

        public ContestItem(
            SceneObject sceneObject,
            SoundManager soundManager,
            IGameIconFactory iconFactory,
            bool isDisabled)
        {
            _sceneObject = sceneObject;
            _soundManager = soundManager;
            _iconFactory = iconFactory;
            _isDisabled = isDisabled;

            _toggleButton = _sceneObject.FindById<Button>("OpenBtn");
            _soundManager.Subscribe(_toggleButton);
            _toggleButton.Clicked += Toggle;

            _icons = new List<SceneObject>(5);
            _title = _sceneObject.FindById<TextSceneObject>("TitleText");
            _prize = _sceneObject.FindById<TextSceneObject>("PriseText");
            _playersCount = _sceneObject.FindById<TextSceneObject>("PlayersText");
            _timer = _sceneObject.FindById<TextSceneObject>("TimerText");
            _progress = _sceneObject.FindById<SceneObject>("ProgressBar");

            _size = sceneObject.Model.Size;
        }

        private void Toggle()
        {
            if(_opened) Close(); else Open();
        }

        public void Invalidate()
        {
            _dirty = true;
        }

        /// <summary>
        /// Must run before Open or Update(GameTime), because both read the DTO and the slider
        /// states set here. With 4 or more games the long states and Long button state are chosen,
        /// 2 or 3 games use the short ones, and 1 game hides the toggle.
        /// </summary>
        public void Init(ContestUserListDto dto)
        {
            _dto = dto;
            _ttf = dto.contestListEntity.ttf;

            _title.Text = dto.contestListEntity.name;
            // The first game's icon goes into ContestGame0 on the item itself. The remaining icons
            // are created on the first Open.
            AddIcon(_sceneObject, 0, dto.contestListEntity.gameSubtypeId[0]);

            if (dto.contestListEntity.gameSubtypeId.Count > 1)
            {
                var isLong = dto.contestListEntity.gameSubtypeId.Count > 3;
                _openState = isLong ? PanelState.LongOpen : PanelState.ShortOpen;
                _closeState = isLong ? PanelState.LongClose : PanelState.ShortClose;
                _buttonState = isLong ? ButtonState.Long : ButtonState.Short;

                ShowToggleButton(true);

                // Restores the size read at construction, since a reused item may have been shrunk
                // to bg2 or widened by an animation.
                _sceneObject.Model.Size = _size;
            }
            else
            {
                ShowToggleButton(false);

                var root = _sceneObject.FindById<SceneObject>("bg2");
                _sceneObject.Model.Size = root.Model.Size;
            }

            _opened = false;
            _dirty = false;
        }

        /// <summary>
        /// Keeps the smaller time left so a refresh cannot push the countdown back up: 5000 ms
        /// local and 5200 ms from the server keep 5000. Clearing _dirty here stops IsFinished
        /// reporting an invalidated item.
        /// </summary>
        public void Update(ContestUserListDto dto)
        {
            _dto = dto;
            _ttf = Math.Min(_ttf, dto.contestListEntity.ttf);
            _prize.Text = dto.contestListEntity.jackpot.ToShortenedString(4, 1, "#,0");
            _playersCount.Text = dto.contestListEntity.passedEligibilityThreshold.ToCommaSeparatedString();
            _dirty = false;
        }

        /// <summary>
        /// Detaches and destroys every tracked icon, including the first one from Init, and resets
        /// _iconsInited so the next Open creates the extra icons again.
        /// </summary>
        public void Free()
        {
            _dto = null;

            foreach (var icon in _icons)
            {
                icon.SceneParent.RemoveChild(icon);

                _iconFactory.DestroyIcon(icon);
            }

            _icons.Clear();
            _iconsInited = false;
        }

        private void ShowToggleButton(bool show)
        {
            _toggleButton.Visible = _toggleButton.IsTouchable = show;
        }

        /// <summary>
        /// Looked up on the first Open. All four slider actions end through OnOpened or OnClosed,
        /// and _initialSize is the item width at that moment.
        /// </summary>
        private void Init()
        {
            _panel = _sceneObject.FindById<SceneObject>("SliderStates");
            _list = _panel.FindById<SceneObject>("ContestList");

            _list.Actions[PanelState.ShortOpen.String()].Done += OnOpened;
            _list.Actions[PanelState.LongOpen.String()].Done += OnOpened;
            _list.Actions[PanelState.ShortClose.String()].Done += OnClosed;
            _list.Actions[PanelState.LongClose.String()].Done += OnClosed;
            
            _initialSize = _sceneObject.Model.Size.Width;

            var closeBtn = _panel.FindById<Button>("CloseBtn");
        }

        /// <summary>
        /// i selects the ContestGame{i} placeholder under root. If the factory returns null,
        /// nothing is attached or tracked.
        /// </summary>
        private void AddIcon(SceneObject root, int i, int gameSubTypeId)
        {
            var icon = _iconFactory.CreateIcon(gameSubTypeId, GameIconLocation.Contest, _isDisabled, addOverlays: true);
            if (icon == null)
            {
                return;
            }

            var placeholder = root.FindById<SceneObject>(string.Format("ContestGame{0}", i));
            placeholder.AddChild(icon);

            _icons.Add(icon);
        }

        private void Open()
        {
            if (!_inited)
            {
                Init();
                _inited = true;
            }

            if (!_iconsInited)
            {
                // Icons 1 to 4 go into the sliding list, so at most five games are shown. With 7
                // games, icons are created for indices 1, 2, 3 and 4.
                for (int i = 1, count = Math.Min(5, _dto.contestListEntity.gameSubtypeId.Count); i < count; i++)
                {
                    var subTypeId = _dto.contestListEntity.gameSubtypeId[i];
                    AddIcon(_list, i, subTypeId);
                }
                _iconsInited = true;
            }

            SetIconsVisible(true);

            _panel.PostStateMachineEvent(_openState);

            // _position records the list's X before it moves, and Update(GameTime) grows the item
            // by the distance the list has moved since then.
            _animating = true;
            _position = _list.Model.Position.X;
            // The toggle stays hidden and untouchable until OnOpened or OnClosed, so a second
            // click cannot start another animation partway through.
            ShowToggleButton(false);
        }

        private void SetIconsVisible(bool visible)
        {
            // Starts at 1 because index 0 is the icon on the item itself, which stays visible
            // while the slider is closed.
            for (int i = 1; i < _icons.Count; i++)
            {
                _icons[i].Visible = visible;
            }
        }

        private void Close()
        {
            _panel.PostStateMachineEvent(_closeState);
            
            _animating = true;
            _iconFactory.HideLockedAnimation();
            ShowToggleButton(false);
        }

        private void OnOpened()
        {
            _animating = false;
            _opened = true;
            if (_toggleButton.IsInitialized)
            {
                _toggleButton.PostStateMachineEvent(_buttonState);
            }
            ShowToggleButton(true);
        }

        private void OnClosed()
        {
            _animating = false;
            _opened = false;
            SetIconsVisible(false);
            if (_toggleButton.IsInitialized)
            {
                _toggleButton.PostStateMachineEvent(ButtonState.Closed);
            }
            ShowToggleButton(true);
        }

        public bool IsFinished()
        {
            return _ttf < 0 || _dirty;
        }

        public bool Update(GameTime time)
        {
            _ttf -= time.ElapsedTime.TotalMilliseconds;

            // A _ttf of 4999.5 ms gives 4 seconds, so the text and progress change only when this
            // whole-second value changes.
            var seconds = (long) (_ttf*0.001);
            if (_lastTtf != seconds)
            {
                _timer.Text = _ttf.ToTimeString();
                _lastTtf = seconds;

                // Fraction of the duration already passed, clamped at 0 from below. A duration of
                // 10000 ms with 2500 ms left gives 0.75, which becomes the bar's X scale.
                var progress = 1 - _ttf/_dto.contestListEntity.duration;
                if (progress < 0)
                {
                    progress = 0;
                }

                _progress.Model.Scale = new Vector2D((float) progress, _progress.Model.Scale.Y);
            }

            if (_animating)
            {
                // The width follows how far the list has moved: an initial width of 300 with the
                // list moved from 0 to 120 gives 420. The size is written only when the
                // whole-pixel width changes.
                var width = _initialSize + _list.Model.Position.X - _position;
                if (_sceneObject.Model.Size.Width != (int) width)
                {
                    _sceneObject.Model.Size = new Size((int) width, _sceneObject.Model.Size.Height);
                }
            }

            return _animating;
        }

        public void Dispose()
        {
            Free();
            SceneObject.Dispose();
        }
    }

}
