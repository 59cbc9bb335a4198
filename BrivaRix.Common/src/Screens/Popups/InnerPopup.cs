/*
 * Generic popup that logs its concrete type on construction and overrides CenteredPopUp to place
 * the scene in the horizontal middle of the screen. A global name-convention flag chooses between
 * the graphics device's coordinate system and the lobby coordinate system.
 */
using Evtero.SceneV2.Widgets;
using Evtero.Content;
using Evtero;
using Evtero.Scene;

namespace BrivaRix.Common.Screens.Popups
{
	public class InnerPopup<T> : Popup<T>
	{
		#region Ctor

		public InnerPopup (string path, string sceneName, IHierarchicContentManager commonContentManager = null) :
			base (path, sceneName, commonContentManager)
		{
			// GetType() returns the runtime subclass, so a derived popup logs its own class name
			// rather than this generic one.
			Log.Info (string.Format ("Created {0}", GetType ().Name));
		}

		public InnerPopup (IContentManager sharedContentManager, string sceneName) : base (sharedContentManager, sceneName)
		{
			Log.Info (string.Format ("Created {0}", GetType ().Name));
		}

		#endregion

		protected override void CenteredPopUp ()
		{
			if (global::Plugin.Common.NameConventions.NameConvention.IsRenvatra) {
				var sceneSize = _sceneObject.Model.Size;

				// Starts as Rectangle.Empty and is assigned inside the marshalled lambda, whose
				// result the position math below reads.
				var coords = Rectangle.Empty;
				//You can access Platform and GraphicsDevice only in respective context, otherwise it's gonna throw exceptions!
				_scene.Game.Marshal (() => coords = _scene.Game.Platform.GraphicsDevice.CoordinateSystem);

				//Sometimes screen rect doesn't start at 0, so we need to use Left 				
				_scene.Model.Position = new Vector2D ((coords.Width - sceneSize.Width) * 0.5f + coords.Left,
					_scene.Model.Position.Y);

				//Changing Origin and keeping position the same
				var origin = new Vector2D (sceneSize.Width * 0.5f, sceneSize.Height * 0.5f);
				// Example: an 800x600 scene on a 1024-wide rect with Left 0 gets X = (1024 - 800)
				// * 0.5 + 0 = 112. The origin becomes (400, 300), and the position then moves to
				// (512, Y + 300).
				_scene.Model.Origin = origin;
				_scene.Model.Position += origin;
			} else {
				var coords = Static.DeviceScreen.LobbyCoordinateSystem;

				var origin = new Vector2D (coords.Width * 0.5f, coords.Height * 0.5f);

				// In this branch the origin and position both become the lobby centre, e.g. (512,
				// 384) on a 1024x768 lobby.
				SceneObject.Model.Origin = origin;
				SceneObject.Model.Position = SceneObject.Model.Origin;

				float xOffset = coords.Width * 0.5f;
				float widthAdjustment = _sceneObject.Model.Size.Width * 0.5f;

				// Only X is replaced here. With a 1024-wide lobby and an 800-wide scene object, X
				// becomes 512 - 400 = 112.
				_sceneObject.Model.Position = new Vector2D (xOffset - widthAdjustment, _sceneObject.Model.Position.Y);
			}
		}
	}
}
