/*
 * Holds a list of multiplier sounds and an index into it that cycles from the first sound to the
 * last and back. Play and stop act on the sound at the index and do nothing when the index is
 * outside the list.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Scene;


namespace Plugin.Common.Slot.Footer
{
	public class MultiplierSoundComponent
	{
		IList<BaseSoundSceneObject> _multiplierSounds;

		public IList<BaseSoundSceneObject> MultiplierSounds
		{
			get
			{
				return _multiplierSounds;
			}
		}

		int _currentSound;

		public MultiplierSoundComponent(IList<BaseSoundSceneObject> multiplierSounds)
		{
			_multiplierSounds = multiplierSounds;
			
			ResetToFirstSound();

		}

		public void PlayCurrentSound()
		{
		    // The bounds check makes an empty list a silent no-op.
		    if (_currentSound < _multiplierSounds.Count)
			{
				_multiplierSounds[_currentSound].Play();
			}
		}

		public void StopCurrentSound()
		{
			if (_currentSound < _multiplierSounds.Count)
			{
				_multiplierSounds[_currentSound].Stop();
			}
		}

		public void GoToNextSound()
		{
			// Wraps after the last sound. With four sounds the index goes 0, 1, 2, 3, 0. For an
			// empty list it stays 0.
			_currentSound = _currentSound < _multiplierSounds.Count - 1 ? ++_currentSound : 0;
		}

		public void ResetToFirstSound()
		{
			_currentSound = 0;
		}
	}
}
