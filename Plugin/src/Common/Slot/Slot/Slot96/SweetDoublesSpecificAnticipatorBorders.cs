/*
 * Shows border animations and a sound on a set of identical reels. The constructor maps run
 * lengths to sounds found in the sounds scene. Start plays the sound for the given number of reels
 * and starts a border on each, and Stop clears borders on every column and stops the sound the
 * latest Start chose.
 */
using System.Collections.Generic;
using Evtero.Scene;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot96
{
	internal class SweetDoublesSpecificAnticipatorBorders
	{
		private const int ICON_BORDER_INDEX = 2;

		private readonly int _slotColumns;
		private readonly IReelAnimationActivator _borderActivator;
		private readonly Dictionary<int, BaseSoundSceneObject> _sounds = new Dictionary<int, BaseSoundSceneObject>();
		private BaseSoundSceneObject _currentSound;

		public SweetDoublesSpecificAnticipatorBorders(IReelAnimationActivator specificBorderActivator, int slotColumns, SceneObject soundsScene)
		{
			_slotColumns = slotColumns;
			_borderActivator = specificBorderActivator;

			// Keys run from 2 to the column count, one per possible run length. With 5 columns the
			// names sameReelsSound_2 to sameReelsSound_5 are searched, and missing ones are
			// skipped.
			for (var i = 2; i < slotColumns + 1; i++)
			{
				var scene = soundsScene.BFSearch<SceneObject>("sameReelsSound_" + i);
				if (scene != null)
				{
					var sound = scene.Components.All[0] as BaseSoundSceneObject;
					_sounds.Add(i, sound);
				}
			}
		}
		
		public void Start(List<int> reels)
		{
			var reelsCount = reels.Count;
			if (_sounds.ContainsKey(reelsCount))
			{
				_currentSound = _sounds[reelsCount];
				if (_currentSound != null)
				{
					_currentSound.Play();
				}
			}

			foreach (var reelIndex in reels)
			{
				_borderActivator.Start(reelIndex, -1, ICON_BORDER_INDEX, ICON_BORDER_INDEX);
			}
		}

		public void Stop()
		{
			// Every column is cleared, so Stop needs no record of the reels Start used and may run
			// more than once.
			for (var i = 0; i < _slotColumns; i++)
			{
				_borderActivator.Stop(i, -1, ICON_BORDER_INDEX, ICON_BORDER_INDEX);
			}
			
			if (_currentSound != null)
			{
				_currentSound.Stop();
			}
		}
	}
}
