using BrivaRix.Common.Stages.Lobby.Friends;
using Evtero.Content;
using Slots.Common;

namespace BrivaRix.Common.Screens.Popups.Friends
{
    /// <summary>
    /// Binds scoreboard entries to leaderboard rows: place, name, level and avatar, in the same
    /// row layout as the friends list.
    /// </summary>
    public class LeadersBinding : SimpleDataViewBindingWithWebImage<FriendsItem, ScoreboardEntryData>
    {
        private readonly IContentManager _contentManager;

        public LeadersBinding(SlotsGame game, IContentManager contentManager)
            : base(game, 6, 1)
        {
            IsAsync = true;
            _contentManager = contentManager;
        }

        protected override void SetDataOverride(FriendsItem leaderItem, ScoreboardEntryData score, Evtero.MVC.Index idx)
        {
            leaderItem.SetData(score, GetWebImage(idx));
        }

        protected override FriendsItem CreateSceneItem()
        {
            return new FriendsItem(_contentManager);
        }

        protected override string GetUri(ScoreboardEntryData model)
        {
            return model.GetAvatarUri(ImageSize);
        }
    }
}
