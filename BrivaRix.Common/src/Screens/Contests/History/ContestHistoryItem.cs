/*
 * Renders one row of the contest winning history in a scroll list, loaded from the
 * "sceneHistoryItem.object" scene. InitializeComponents finds the coins, place, time, icon and
 * share-button children by id and wires up the share click. SetData must run before any click,
 * because the click handler reads the stored data.
 */
namespace BrivaRix.Common.Screens.Contests.History
{
    using Screens.Contests.Data;

    using BrivaRix.Common.Utils;

    using Evtero;
    using Evtero.Content;
    using Evtero.Scene;
    using Evtero.SceneV2.Widgets;

    using Slots.Common;
    using Slots.Common.Lobby.Model.Contests.Response;
    using Slots.Common.Utils;

    using System;
    using System.Globalization;

    internal class ContestHistoryItem : ScrollSceneItem
    {
        private TextSceneObject _coins;

        private TextSceneObject _place;

        private TextSceneObject _time;

        private ContestWinningHistoryItemData _data;

        private SceneObject _icon;

        private Button _shareButton;

        public ContestHistoryItem(IContentManager contentManager)
            : base(contentManager, "sceneHistoryItem.object")
        {
        }

        protected override void InitializeComponents()
        {
            base.InitializeComponents();
            _coins = _sceneObject.FindById<TextSceneObject>("CoinsText");
    		_place = _sceneObject.FindById<TextSceneObject>("PlaceText");
			_time = _sceneObject.FindById<TextSceneObject>("TimeText");
	        _icon = _sceneObject.FindById<SceneObject>("ForIcon");
	        _shareButton = _sceneObject.FindById<Button>("ShareBtn");
	        _shareButton.Clicked += () =>
	            {
		            // The button is hidden before the share runs, so a second tap on the same row
		            // is not offered.
		            _shareButton.Visible = false;
		            OnShare();
	            };
        }

        private void OnShare()
        {
            _data.Share();
        }

        public void SetData(ContestWinningHistoryItemData data)
        {
            _data = data;
            _coins.Text = data.Dto.amount.ToShortenedString(4, precise: data.Dto.amount >= 10000 ? "F2" : "#,0");
            _place.Text = data.Dto.rank.ToString(CultureInfo.InvariantCulture);
            DateTime dt = new DateTime(1970, 1, 1);
            // contestEndTs is read as milliseconds since the Unix epoch; multiplying by 0.001
            // gives seconds, so 90000 becomes 90 seconds past the epoch.
            dt = dt.AddSeconds(data.Dto.contestEndTs * 0.001);
            _time.Text = dt.ToString("dd'/'MM'/'yyyy");
            
            // The button is held by the data object and may still be under another parent, so it
            // is detached before becoming the icon's only child.
            if (data.MachineButton.Parent != null)
            {
                data.MachineButton.SceneParent.RemoveChild(data.MachineButton);
            }

            _icon.SetSingleChild(data.MachineButton);
            // Sets visibility and touchability for each new data item, which undoes a hide left by
            // an earlier share click.
            _shareButton.IsTouchable = _shareButton.Visible = data.IsSharingEnabled;
        }
    }
}
