/*
 * Shows an in-app message as a full-screen popup. The constructor wraps the inherited sprite in a
 * scene the size of the coordinate system. LoadAsync must finish before the popup is shown: it
 * loads the scene, sizes the sprite to fit, centres the scene and adds an invisible close area at
 * the sprite's right edge. Every way out raises Close with a flag: true when the image itself is
 * tapped, false for the close area, back navigation or a failed image load.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common.Utils;
using Slots.Common.Cache;
using Slots.Common.Lobby.Model.InApp;
using Slots.Common.Navigation;
using Evtero;
using Evtero.Graphics;
using Evtero.Scene;
using Core;
using Evtero.Input;

namespace BrivaRix.Common.Stages.Lobby.InApp
{
    internal class InAppMessagePopup : InAppMessage, INavigationBackSupport, IDisplayable, ISceneObjectHolder
    {
        /// <summary>
        /// Fraction of the sprite's width and height used for the close area; for example, a 1067 x
        /// 601 sprite gets a 213 x 120 area.
        /// </summary>
        private const float CloseButtonSize = 0.2f;
        private readonly SceneObject _scene;

        public SceneObject SceneObject { get { return _scene; } }

        public InAppMessagePopup(MessageItem message, CacheManager httpStorage) : base(message, httpStorage)
        {
            _scene = new SceneObject(Static.Game, _contentManager);
            _scene.Model.Size = new Size(Static.Game.GraphicsDevice.CoordinateSystem.Width, Static.Game.GraphicsDevice.CoordinateSystem.Height);
            _scene.AddChild(_sprite);
            // Tapping the image closes with true, unlike the close area and back navigation, which
            // pass false.
            _sprite.Touch += (o, touch) => OnClose(true);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _scene.Dispose();
        }

        protected override void OnHttpContentManagerResourceLoadFailed(string resourceName)
        {
            // Only failures for this message's own image count, matched by prefix against its url.
            // The close is queued through Task.Run and then sent to the game thread by the
            // dispatcher.
            if (resourceName != null && resourceName.StartsWith(_message.url))
            {
                Task.Run(
                    () =>
                        Static.Dispatcher.ToGameThreadAsync(
                            () => { this.Close(false); }));
            }
        }

        public async Task<bool> LoadAsync(CancellationToken cancellation = default(CancellationToken))
        {
            try
            {
                // Network or missing-file failures end the load with false instead of throwing;
                // other exceptions propagate.
                await _scene.LoadAsync();
            }
            catch (NoResponseException)
            {
                return false;
            }
            catch (FileNotFoundException)
            {
                return false;
            }

            // Cancellation is checked only after the scene load, and the token is not passed to
            // that load.
            if (cancellation.IsCancellationRequested)
            {
                return false;
            }

            var spriteFrameSheet = _sprite.Sprite.SpriteFrameSheet;
            // Without a frame sheet there is no texture to size against, so the popup reports
            // itself unusable.
            if (spriteFrameSheet == null)
            {
                return false;
            }

            // The blend mode follows the texture: premultiplied-alpha textures use AlphaBlend,
            // others the non-premultiplied variant.
            _scene.BlendState = spriteFrameSheet.Texture.PremultipliedAlpha
                ? _scene.RenderSupport.BlendStatesManager.AlphaBlend
                : _scene.RenderSupport.BlendStatesManager.NonPremultAlphaBlend;

            // The size is set first because the touch area and the close area below are derived
            // from it.
            _sprite.Model.Size = CalculateOptimalSpriteSize(new Size(spriteFrameSheet.Texture.Width, spriteFrameSheet.Texture.Height));

            _sprite.Sprite.DimensionSource = DimensionSource.Local;
            _sprite.TouchableArea = new Rectangle(0, 0, _sprite.Model.Size.Width, _sprite.Model.Size.Height);
            _sprite.IsTouchable = true;

            var coordSystem = Static.Game.Platform.GraphicsDevice.CoordinateSystem;
            // Origin and position are both the screen centre, so the scene is drawn centred.
            _scene.Model.Origin = new Vector2D(coordSystem.Width*0.5f, coordSystem.Height*0.5f);
            _scene.Model.Position = _scene.Model.Origin;

            SceneObject closeBtn = new SceneObject(_scene.Game, _scene.ContentManager);
            closeBtn.TouchableArea = new Rectangle(0, 0,
                                                   (int) (_sprite.Model.Size.Width*CloseButtonSize),
                                                   (int) (_sprite.Model.Size.Height*CloseButtonSize));
            closeBtn.IsTouchable = true;
            closeBtn.Touch += (o, touch) => OnClose(false);
            // Placed at x = sprite width minus area width, y = 0, with draw order 1.
            closeBtn.Model.Position = new Vector2D(_sprite.Model.Size.Width - closeBtn.TouchableArea.Width, 0);
            closeBtn.DrawOrder = 1;
            _sprite.AddChild(closeBtn);

            return true;
        }

        /// <summary>
        /// Same fit as the base class: both sides are divided by the larger of the two scales
        /// against the 1067.84 x 601.6 box.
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

        /// <summary>
        /// Back navigation always closes with false and reports the back press as handled.
        /// </summary>
        public bool OnNavigateBack()
        {
            Close(false);
            return true;
        }

        private void OnClose(bool flag)
        {
            Static.SoundManager.PlayButtonClick();
            Close(flag);
        }

        /// <summary>
        /// Starts with an empty handler, so raising it never needs a null check.
        /// </summary>
        public event Action<bool> Close = flag => { };
    }
}
