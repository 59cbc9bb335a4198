/*
 * Base for an in-app message view. The constructor creates a content manager over the given HTTP
 * cache and a centred sprite pointing at the message's url, so subclasses only place and load that
 * sprite. Disposal unhooks the load-failure handler and disposes the content manager; the sprite
 * is not disposed here. Subclasses react to failed loads by overriding the virtual handler, which
 * does nothing by default.
 */
using System;
using Evtero;
using Slots.Common;
using Slots.Common.Cache;
using Slots.Common.Content;
using Slots.Common.Lobby.Model.InApp;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene;

namespace BrivaRix.Common.Stages.Lobby.InApp
{
    public class InAppMessage : IDisposable
    {
        protected readonly HttpContentManager _contentManager;
        protected readonly MessageItem _message;

        protected SpriteSceneObject _sprite;

        public MessageItem Message { get { return _message; } }

        public InAppMessage(MessageItem message, CacheManager httpStorage)
        {
            _message = message;

            SlotsGame game = Static.Game;

            _contentManager = new HttpContentManager(game, httpStorage);
            // Subscribed before any load starts, so failures during the first load already reach
            // the virtual handler; Dispose removes this subscription.
            _contentManager.ResourceLoadFailed += OnHttpContentManagerResourceLoadFailed;

            _sprite = new SpriteSceneObject(game, _contentManager, message.url);
            _sprite.Model.VPositionAlignment = VAlignment.Center;
            _sprite.Model.HPositionAlignment = HAlignment.Center;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            _contentManager.ResourceLoadFailed -= OnHttpContentManagerResourceLoadFailed;
            _contentManager.Dispose();
        }

        protected virtual void OnHttpContentManagerResourceLoadFailed(string resourceName) { }

        /// <summary>
        /// Fits the size into a 1067.84 by 601.6 box keeping its aspect ratio by dividing both
        /// sides by the larger scale. For example, 2135.68 x 601.6 gives scales 2 and 1, so the
        /// result is 1067 x 300 after truncation. Smaller inputs are enlarged the same way.
        /// </summary>
        private Size CalculateOptimalSpriteSize(Size size)
        {
            const float xLogoWidth = 1067.84f;
            const float xLogoHeight = 601.6f;

            float widthScale = size.Width/xLogoWidth;
            float heightScale = size.Height/xLogoHeight;

            if (widthScale > heightScale)
            {
                return new Size(
                    (int) (size.Width/widthScale),
                    (int) (size.Height/widthScale));
            }

            return new Size(
                (int) (size.Width/heightScale),
                (int) (size.Height/heightScale));
        }
    }
}
