/*
 * Shows wild icons transforming inside numbered placeholders named container_icon_N in an
 * animation scene. Prepare records positions and shows the static wild sprite in each one. Run
 * replaces these sprites with video objects that share one player, starts that player and the icon
 * sound, waits for the set duration, then shows the transformed sprite. Clear forgets the
 * positions and empties every placeholder. The expected order is Prepare, Run, Clear.
 */
using System.Collections.Generic;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Scene;
using Evtero.Video;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot81
{
    internal class DragonChaseWildsManager
    {
        private const int STATIC_ICON_INDEX = 20;
        private const int TRANSFORM_ICON_INDEX = 21;

        /// <summary>
        /// Placeholders keyed by position. Indices with no matching node in the scene are left out.
        /// </summary>
        readonly Dictionary<int,SceneObject> _placeholders = new Dictionary<int, SceneObject>();
		/// <summary>
		/// Positions build up across Prepare calls until Clear runs. Duplicates are kept and get
		/// one child each.
		/// </summary>
		readonly List<int> _positions = new List<int>();
        readonly VideoPlayer _commonVideoPlayer;
        readonly string _spriteStaticName;
        readonly string _spriteTransformedName;
        readonly IContentManager _componentManager;
        readonly Game _game;
	    readonly int _duration;
	    readonly BaseSoundSceneObject _sound;

        public DragonChaseWildsManager(Game game,IContentManager componentManager, IIconModel iconModel, SceneObject activeAnimScene, VideoPlayer commonVideoPlayer, int duration, int countPositions)
        {
			_game = game;
            _componentManager = componentManager;
            _duration = duration;
            _commonVideoPlayer = commonVideoPlayer;
            var staticIcon = iconModel.Icon(STATIC_ICON_INDEX);
            var transofrmedIcon = iconModel.Icon(TRANSFORM_ICON_INDEX);
            _sound = iconModel.GetIconSound(STATIC_ICON_INDEX);
            // The sprite name is taken from the first child of the icon's first child, which must
            // be a SpriteSceneObject.
            _spriteStaticName = ((staticIcon.Components.All[0]as SceneObject).Components.All[0] as SpriteSceneObject).SpriteName;
            _spriteTransformedName = ((transofrmedIcon.Components.All[0]as SceneObject).Components.All[0] as SpriteSceneObject).SpriteName;
            for (var i = 0; i < countPositions; i++)
            {
                // For example, countPositions 15 searches for container_icon_0 through
                // container_icon_14.
                var placeholder =  activeAnimScene.BFSearch<SceneObject>(string.Format("container_icon_{0}", i));
                if (placeholder != null)
                {
                    _placeholders.Add(i, placeholder);
                }
            }
        }

        public void Prepare(IEnumerable<int> positions)
		{
		    foreach (var idx in positions)
			{
				_positions.Add(idx);
                var sceneObject = new SpriteSceneObject(_game,_componentManager, _spriteStaticName );
                // A position with no placeholder throws KeyNotFoundException here.
                _placeholders[idx].AddChild(sceneObject);
			}
	    }

		/// <summary>
		/// This is async void, so callers cannot await it, and any exception is not returned to
		/// them.
		/// </summary>
		public async void Run()
		{
            RemoveChildrenInPlaceholders();
            foreach (var idx in _positions)
            {
                var sceneVideoObject = new VideoSceneObject(_game,_componentManager, _commonVideoPlayer);
                sceneVideoObject.VideoPlayer.Loop = false;
                _placeholders[idx].AddChild(sceneVideoObject);
            }
            // All the video objects share _commonVideoPlayer, so a single Start plays every
            // placeholder at once.
            _commonVideoPlayer.Start();
            if (_sound!=null)
            {
                _sound.Loop = false;
                _sound.Stop();
                _sound.Play();
            }
            await GameTimer.Wait(_duration);
            // If Clear runs during the wait, _positions is empty here and no transformed sprites
            // are added.
            RemoveChildrenInPlaceholders();
            foreach (var idx in _positions)
            {
                var sceneObject = new SpriteSceneObject(_game,_componentManager, _spriteTransformedName);
                _placeholders[idx].AddChild(sceneObject);
            }
			
		}

        public void Clear()
		{
			_positions.Clear();
			RemoveChildrenInPlaceholders();
		}

        void RemoveChildrenInPlaceholders()
        {
            foreach (var placeholder in _placeholders)
            {
                // Removes every child of each placeholder, including any added outside this
                // manager.
                placeholder.Value.RemoveAllChildren();
            }
        }
    }
}
