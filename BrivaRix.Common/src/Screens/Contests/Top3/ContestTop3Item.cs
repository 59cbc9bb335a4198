/*
 * One entry of the top-three prize list, showing avatar, name, score, prize and a cup. SetData
 * clears the avatar, then assigns either the given web image or, for standalone players, a
 * built-in avatar by index. It formats score and prize in shortened form and picks the cup state
 * from the rank.
 */
using BrivaRix.Common.Screens.Contests.Data;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene;
using Slots.Common.Helpers;
using Slots.Common.Utils;

namespace BrivaRix.Common.Screens.Contests.Top3
{
    class ContestTop3Item : ScrollSceneItem, IWebImageInfoProvider
    {
        private SceneObject _avatar;
        private TTFSceneObject _name;
        private TextSceneObject _score;
        private TextSceneObject _prize;
        private SceneObject _cup;

        public Size ImageSize { get { return _avatar.Model.Size; } }

        public ContestTop3Item(IContentManager contentManager) : base(contentManager, "sceneExpandAllPrizesItem.object")
        {
        }

        protected override void InitializeComponents()
        {
            base.InitializeComponents();
            _avatar = _sceneObject.FindById<SceneObject>((FastString)"ForFoto");
            _name = _sceneObject.FindById<TTFSceneObject>((FastString) "NameText");
            _score =_sceneObject.FindById<TextSceneObject>((FastString)"ScoreText");
            _prize = _sceneObject.FindById<TextSceneObject>((FastString) "PrizeText");

            _cup = _sceneObject.FindById<SceneObject>((FastString)"Cup");
        }

        public void SetData(ContestTop3ItemData data, SpriteFrameSheet sprite)
        {
            // Clearing first removes the previous picture before either branch assigns the new
            // one.
            BultinAvatarLoader.AssignSprite(_avatar, null);
            if (!data.IsStandalonePlayer)
            {
                var avatar = new SpriteSceneObject(_sceneObject.Game, _sceneObject.ContentManager);
                avatar.Sprite.SpriteFrameSheet = sprite;
                BultinAvatarLoader.AssignSprite(_avatar, avatar);
            }
            else
            {
                BultinAvatarLoader.AssingBultinAvatar(_avatar, data.BultinAvatarIndex);
            }

            _name.Text = data.Name;
            _score.Text = data.Score.ToShortenedString(4, 1);
            _prize.Text = data.Prize.ToShortenedString(4, 1);

            // Ranks 1 to 3 cast straight onto First, Second and Third because First is 1. Any rank
            // of 4 or more becomes 4, which is Hide, so rank 7 shows no cup.
            var cupState = (CupState) (data.Rank < 4 ? data.Rank : 4);
            _cup.PostStateMachineEvent(cupState);
        }

        private enum CupState
        {
            [Value("first")]    First = 1,
            [Value("second")]   Second,
            [Value("third")]    Third,
            [Value("hide")]     Hide,
        }
    }
}
