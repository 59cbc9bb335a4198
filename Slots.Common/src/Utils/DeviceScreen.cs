using System;
using Evtero;
using Evtero.Scene;

namespace Slots.Common.Utils
{
    /// <summary>
    /// The screen layout: the art is made for ResourcesSize; the lobby and the slots are laid out in
    /// a coordinate system as high as the art and as wide as the display's aspect makes it (the
    /// slot's one centred over the art). Without a display the art's own aspect is used.
    /// </summary>
    public class DeviceScreen
    {
        private static readonly Size Resources = new Size(1136, 640);
        // Displays narrower than this (4:3 tablets) get the tablet layout.
        private const float TabletAspect = 1.4f;
        private const float WideAspect = 1.63f;

        private readonly Func<Rectangle> _display;

        public DeviceScreen()
            : this(() => new Rectangle(Resources))
        {
        }

        public DeviceScreen(Func<Rectangle> display)
        {
            _display = display;
        }

        /// <summary>
        /// Set by the platform at start for the first Kindle Fire (Android 2.3).
        /// </summary>
        public static bool IsAmazonKindle1stGen { get; set; }

        public Size ResourcesSize
        {
            get { return Resources; }
        }

        public Rectangle LobbyCoordinateSystem
        {
            get { return new Rectangle(0, 0, LayoutWidth, Resources.Height); }
        }

        public Rectangle SlotCoordinateSystem
        {
            get { return new Rectangle((Resources.Width - LayoutWidth) / 2, 0, LayoutWidth, Resources.Height); }
        }

        public bool IsIPad
        {
            get { return Aspect < TabletAspect; }
        }

        public bool IsNexus9
        {
            get { return IsIPad; }
        }

        /// <summary>
        /// True when the slot's coordinate system does not start at the art's left edge.
        /// </summary>
        public bool NeedFixPosition
        {
            get { return SlotCoordinateSystem.Left != 0; }
        }

        public bool NeedToCutBorders
        {
            get { return Aspect < WideAspect; }
        }

        /// <summary>
        /// The resource name for this screen's aspect: "_iPad" in place of {0} on tablets, nothing
        /// otherwise.
        /// </summary>
        public string CreateAspectSpecificName(string format)
        {
            return string.Format(format, IsIPad ? "_iPad" : string.Empty);
        }

        /// <summary>
        /// The popup covers the lobby and its content is centred in it.
        /// </summary>
        public void CenterPopupInLobby(SceneObjectModel popup, SceneObjectModel content)
        {
            var lobby = LobbyCoordinateSystem;
            popup.Size = new Size(lobby.Width, lobby.Height);
            content.Position = new Vector2D((lobby.Width - content.Size.Width) * 0.5f, (lobby.Height - content.Size.Height) * 0.5f);
        }

        public void CenterScreenInLobby(SceneObjectModel screen, Game game)
        {
            var lobby = LobbyCoordinateSystem;
            screen.Position = new Vector2D(lobby.Left + (lobby.Width - screen.Size.Width) * 0.5f, lobby.Top + (lobby.Height - screen.Size.Height) * 0.5f);
        }

        private float Aspect
        {
            get
            {
                var display = _display();
                return display.Height > 0 ? (float)display.Width / display.Height : (float)Resources.Width / Resources.Height;
            }
        }

        private int LayoutWidth
        {
            get { return (int)Math.Round(Resources.Height * Aspect); }
        }
    }
}
