/*
 * One row of the contest ranking, with name, points, prize, avatar, a place badge and a button
 * that opens or closes the row. The open flag is kept on ContestRankItemData. A click writes it
 * back there, and the data's OpenedChanged event feeds changes back into the row. Each refresh
 * posts a named event to the scene's state machine and resizes the row to its content.
 */
using System;
using System.Linq;
using Slots.Common.Utils;
using BrivaRix.Common.Screens.Contests.Data;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Slots.Common.Helpers;

namespace BrivaRix.Common.Screens.Contests.Rank
{
    class ContestRankItem : ScrollSceneItem, IWebImageInfoProvider
    {
        private State _state;
        private TTFSceneObject _name;
        private TextSceneObject _points;
        private TextSceneObject _coins;
        private TextSceneObject _rank;
        private SceneObject _avatar;
        private bool _isPlayer;
        private SceneObject _placeSceneObject;
        private NinePatchSceneObject _rankBg;
        private int _rankBgSize;
        private ContestRankItemData _model;

        public Size ImageSize { get { return _avatar.Model.Size; } }

        public ContestRankItem(IContentManager contentManager) : base(contentManager, "senePlayer.object")
        {
        }

        protected override void InitializeComponents()
        {
            base.InitializeComponents();
            if (_model != null)
            {
                UpdateState();
            }

            var button = _sceneObject.FindById<Button>((FastString) "PlayerBtn");
            button.Clicked += ToggleState;
            SoundManager.Subscribe(button);
            _name = _sceneObject.FindById<TTFSceneObject>((FastString)"NameText");
            _points = _sceneObject.FindById<TextSceneObject>((FastString)"PtsText");
            _coins = _sceneObject.FindById<TextSceneObject>((FastString)"CoinsText");
            _avatar = _sceneObject.FindById<SceneObject>((FastString)"ForFoto");
            _placeSceneObject = _sceneObject.FindById<SceneObject>((FastString)"PlaceTable");
            _rank = _placeSceneObject.FindById<TextSceneObject>((FastString)"LevelText");
            _rankBg = _placeSceneObject.FindById<NinePatchSceneObject>((FastString) "BgPlace");
            // The scene's badge width is stored once and used as the minimum in SetData, so later
            // resizes compare against it rather than the last resized width.
            _rankBgSize = _rankBg.Model.Size.Width;

            _rank.TextLineRenderer.DimensionSource = DimensionSource.Bounds;
            _rank.TextLineRenderer.DimensionSourceScale = DimensionSourceScale.ModelScale;
            _rank.TextLineRenderer.Clip = false;

            _state = State.Closed;
        }

        private void ToggleState()
        {
            _state = _state == State.Closed ? State.Opened : State.Closed;
            _model.IsOpened = _state == State.Opened;
            UpdateState();
        }

        private void UpdateState()
        {
            // GetState picks the event name, then the row takes the size of its first wrapped
            // child, so the row's size follows the layout that state gives that child.
            _sceneObject.PostStateMachineEvent(GetState());
            var child = (SceneObject) _wrappedDetachedSceneObjects[0].Components.All[0];
            _sceneObject.Model.Size = child.Model.Size;

            _placeSceneObject.PostStateMachineEvent(GetRankState(_model.Rank));
        }

        public void SetData(ContestRankItemData data, SpriteFrameSheet avatar)
        {
            _model = data;
            _state = _model.IsOpened ? State.Opened : State.Closed;
            UpdateState();
            // The handler holds the data, this item and a lambda that removes it from
            // OpenedChanged as its way to detach. Open-flag changes on the data reach
            // OnOpenedChanged through it.
            var eventHandler = new WeakEventHandler<ContestRankItemData, ContestRankItem, ContestRankItemData>(_model, this,
                OnOpenedChanged,
                (itemData, action) =>
                {
                    itemData.OpenedChanged -= action;
                });
            _model.OpenedChanged += eventHandler;
            
            _name.Text = data.Name;
            _points.Text = data.Points.ToCommaSeparatedString() + " PTS";
            _coins.Text = data.Prize.ToShortenedString(3, 1, "F1");

            BultinAvatarLoader.AssignSprite(_avatar, null);

            var rankState = GetRankState(data.Rank);
            _rank.Text = data.Rank.ToCommaSeparatedString();
            // The number shows only for places outside the top three, because First, Second and
            // Third sort below Silver. The whole badge is hidden for a place of 0 or less.
            _rank.Visible = rankState >= RankState.Silver;
            _placeSceneObject.Visible = data.Rank > 0;
            if (_placeSceneObject.IsInitialized)
            {
                _placeSceneObject.PostStateMachineEvent(rankState);
            }

            if (_rankBg != null)
            {
                _rank.TextLineRenderer.DimensionSource = DimensionSource.None;
                // The badge is widened to the text plus 20 percent, but never below its scene
                // width, and the text is centered. Text 50 wide gives 50 + 10 = 60. With a scene
                // width of 80 the badge stays 80 and the text origin is (80 - 50) / 2 = 15.
                var textWidth = (int) Math.Ceiling(_rank.TextLineRenderer.TextBounds.Width*_rank.Model.Scale.X);
                var margin = (int) (textWidth*0.2f);
                var bgSize = Math.Max(textWidth + margin, _rankBgSize);
                _rankBg.Model.Size = new Size(bgSize, _rankBg.Model.Size.Height);
                _rank.Model.Origin = new Vector2D((bgSize - textWidth)*0.5f, _rank.Model.Origin.Y);
            }

            // Players not marked standalone get the web image passed in; standalone ones get a
            // built-in avatar by index.
            if (!data.IsStandalonePlayer)
            {
                var avatarSceneObject = new SpriteSceneObject(_sceneObject.Game, _sceneObject.ContentManager);
                avatarSceneObject.Sprite.SpriteFrameSheet = avatar;
                BultinAvatarLoader.AssignSprite(_avatar, avatarSceneObject);
            }
            else
            {
                BultinAvatarLoader.AssingBultinAvatar(_avatar, data.BuiltinAvatarIndex);
            }

            // GetState chooses the open2 and close2 variants for the player. So when a row
            // switches between the player and another entry, the model's open flag is cleared and
            // the state is posted again.
            if (_isPlayer != data.IsPlayer)
            {
                _isPlayer = data.IsPlayer;
                _model.SetOpened(false);
                UpdateState();
            }
        }

        private void OnOpenedChanged(ContestRankItem contestRankItem, ContestRankItemData data)
        {
            _state = (data.IsOpened ? State.Opened : State.Closed);
            UpdateState();
        }

        private string GetState()
        {
            switch (_state)
            {
                case State.Opened: return _isPlayer ? "open2" : "open";
                default: return _isPlayer ? "close2" : "close";
            }
        }

        private RankState GetRankState(int place)
        {
            // Places 1 to 3 map to First, Second and Third by offset, so place 2 gives First + 1 =
            // Second. Any other place, including 0, gives Gold for the player and Silver for
            // others.
            if (place > 0 && place < 4)
                return (RankState) ((int) RankState.First + (place - 1));

            return _isPlayer ? RankState.Gold : RankState.Silver;
        }

        private enum State
        {
            [Value("open")]     Opened = 0,
            [Value("close")]    Closed,
        }

        private enum RankState
        {
            [Value("first")]    First = 0,
            [Value("second")]   Second,
            [Value("third")]    Third,
            [Value("other")]    Silver,
            [Value("other2")]   Gold,
        }
    }
}
