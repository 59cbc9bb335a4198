/*
 * Holds one process-wide provider, created lazily and thread-safely by Lazy on first Instance
 * access. Its settable Manager carries whichever IGameControlsManager other code assigns and stays
 * null until then.
 */
using System;

namespace Plugin.GameControls
{
    public class GameControlsProvider
    {
        private static Lazy<GameControlsProvider> _instance = new Lazy<GameControlsProvider>(() => new GameControlsProvider());
        private IGameControlsManager _manager;

        public static GameControlsProvider Instance
        {
            get { return _instance.Value; }
        }

        public IGameControlsManager Manager
        {
            get { return _manager; }
            set { _manager = value; }
        }
    }
}
