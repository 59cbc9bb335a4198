/*
 * Binds scoreboard entries to reusable friend rows in a scrolling list, loads each row's avatar
 * from the entry's URI, and re-raises each row's send-coins and send-spins clicks as events that
 * carry the entry. SetDataOverride records which entry a row shows before filling it, and the
 * click handlers wired in CreateSceneItem look that pairing up only when clicked, so a row that is
 * given new data reports its newest entry.
 */
using System;
using System.Collections.Generic;
using BrivaRix.Common.Stages.Lobby.Friends;
using Evtero;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.MVC;
using Slots.Common;

namespace BrivaRix.Common.Screens.Popups.Friends
{
    public class FriendsBinding : SimpleDataViewBindingWithWebImage<FriendsItem, ScoreboardEntryData>
    {
        private readonly IContentManager _contentManager;
        /// <summary>
        /// Keyed by row; SetDataOverride overwrites a row's entry on each rebind, so the map holds
        /// at most one entry per row created.
        /// </summary>
        private readonly Dictionary<FriendsItem, ScoreboardEntryData> _dataMap = new Dictionary<FriendsItem, ScoreboardEntryData>();

        /// <summary>
        /// Both events start with an empty handler, so raising them with no subscribers does
        /// nothing.
        /// </summary>
        public event Action<ScoreboardEntryData> SendCoinsClick = a => { };
        public event Action<ScoreboardEntryData> SendSpinsClick = a => { };

        public FriendsBinding(SlotsGame game, IContentManager contentManager)
            : base(game, 6, 1)
        {
            IsAsync = true;
            _contentManager = contentManager;
        }

        protected override void SetDataOverride(FriendsItem friendItem, ScoreboardEntryData score, Evtero.MVC.Index idx)
        {
            _dataMap[friendItem] = score;
            friendItem.SetData(score, GetWebImage(idx));
        }

        protected override FriendsItem CreateSceneItem()
        {
            FriendsItem friendsItem = new FriendsItem(_contentManager);

            // The lookup runs inside the lambda, at click time, not when the row is created.
            friendsItem.SendCoinsClick += btn => SendCoinsClick(_dataMap[btn]);
            friendsItem.SendSpinsClick += btn => SendSpinsClick(_dataMap[btn]);
            return friendsItem;
        }

        protected override string GetUri(ScoreboardEntryData model)
        {
            return model.GetAvatarUri(ImageSize);
        }
    }
}
