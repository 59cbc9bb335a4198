/*
 * Binds gift data to reusable gift rows with web-loaded avatars and re-raises each row's collect
 * click as CollectClicked, passing the row's current GiftData and the collect state the row
 * reports. It keeps no mapping of its own: the handler reads the base class's Map at click time.
 * The base is given the global Static.Game instance.
 */
using System;
using BrivaRix.Common.Stages.Lobby.Gift;
using Evtero;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.MVC;

namespace BrivaRix.Common.Screens.Popups.Gift
{
    public class GiftsBinding : SimpleDataViewBindingWithWebImage<GiftItem, GiftData>
    {
        private readonly IContentManager _contentManager;

        public event Action<GiftData, GiftItem.GiftCollectState> CollectClicked = (a, b) => { };

        public GiftsBinding(IContentManager contentManager)
            : base(Static.Game, 5, 1)
        {
            IsAsync = true;
            _contentManager = contentManager;
        }

        protected override void SetDataOverride(GiftItem giftItem, GiftData coupon, Evtero.MVC.Index idx)
        {
            giftItem.SetData(coupon, GetWebImage(idx), idx);
        }

        protected override GiftItem CreateSceneItem()
        {
            GiftItem giftItem = new GiftItem(_contentManager);
            // Map is read when the click happens, so a row that has been rebound reports the gift
            // it shows now.
            giftItem.CollectClicked += state => CollectClicked(Map[giftItem], state);
            return giftItem;
        }

        protected override string GetUri(GiftData model)
        {
            return model.GetAvatarUri(ImageSize);
        }
    }
}
