/*
 * Plays background music by posting state-machine events to song scene objects rather than calling
 * their players. Five regular songs are found by the ids song_0 to song_4, plus one free-spins
 * song. One regular song is current at a time, chosen at random. When it finishes, it is stopped,
 * a new one is picked, and that one plays only if the last regular-mode command was Play.
 * IsPlayRegularSpinSound decides which song each command targets. Play, Pause and FadeStop can
 * also be wrapped as actions.
 */
using System;
using BrivaRix.Common.Utils;
using Evtero.Actions;
using Evtero.Scene;
using Evtero;

namespace Plugin.Common.Slot.Slot.Slot110
{
    public class ElvisPlaylist
    {
        private const string PLAY_PATTERN = "sound";
        private const string FADE_OUT_PATTERN = "fade_out";
        private const string PAUSE_PATTERN = "stop_sound";
        private const string STOP_PATTERN = "default";
        private const int SONG_COUNT = 5;
        private readonly Random _random;
        private readonly BaseSoundSceneObject[] _regularSpinSongs;
        private BaseSoundSceneObject _currentSong;
        private readonly BaseSoundSceneObject freeSpinsSong;

        /// <summary>
        /// Switches Play, Pause, Stop and FadeStop between the current regular song and the
        /// free-spins song.
        /// </summary>
        public bool IsPlayRegularSpinSound = true;
		/// <summary>
		/// Set by Play and cleared by Pause, Stop and FadeStop in regular mode. It decides whether
		/// a finished song leads into the next one.
		/// </summary>
		private bool _startNextSongOnPlayingFinished;

        public ElvisPlaylist(ComplexGameComponent parentObject)
        {
            _regularSpinSongs = new BaseSoundSceneObject[SONG_COUNT];
            for (var i = 0; i < SONG_COUNT; i++)
            {
                var songSceneObject = parentObject.FindById<SceneObject>("song_" + i);
                // The first component of each song object is taken as its sound object.
                _regularSpinSongs[i] = songSceneObject.Components.All[0] as BaseSoundSceneObject;
            }
            freeSpinsSong = parentObject.FindById<SceneObject>("reels_free_spin").FindByType<BaseSoundSceneObject>()[0];
            _random = new Random();
            // The first song is picked and subscribed here, so its finish is handled from the very
            // first Play.
            _currentSong = GetNextSong();
			SubscribeSong(_currentSong);
        }

		private void SubscribeSong(BaseSoundSceneObject song)
		{
			song.Player.PlayingFinished += OnSongPlayingFinished;
		}

		private void UnsubscribeSong(BaseSoundSceneObject song)
		{
			song.Player.PlayingFinished -= OnSongPlayingFinished;
		}

		/// <summary>
		/// Only the current song is subscribed. It is unsubscribed before the switch, so the finish
		/// handler never runs for a song that is no longer current. The stop event resets the
		/// finished song before the next one is chosen.
		/// </summary>
		private void OnSongPlayingFinished()
		{
			UnsubscribeSong(_currentSong);
            _currentSong.SceneParent.PostStateMachineEvent(STOP_PATTERN);
			_currentSong = GetNextSong();
			SubscribeSong(_currentSong);
			if (_startNextSongOnPlayingFinished)
			{
				Play();
			}
		}

		private BaseSoundSceneObject GetNextSong()
        {
            // Random.Next excludes the upper bound, so this picks index 0 to 4. The same song can
            // be picked twice in a row.
            return _regularSpinSongs[_random.Next(0, SONG_COUNT)];
        }

        public void Play()
        {           
            // In regular mode, this sets the chaining flag so each finished song starts the next.
            // In free-spins mode, it pauses the current regular song and plays the free-spins
            // song.
            if (IsPlayRegularSpinSound)
            {
                _startNextSongOnPlayingFinished = true;
                _currentSong.SceneParent.PostStateMachineEvent(PLAY_PATTERN);
            }
            else
            {
                _currentSong.SceneParent.PostStateMachineEvent(PAUSE_PATTERN);
                freeSpinsSong.SceneParent.PostStateMachineEvent(PLAY_PATTERN);
            }
        }

        public void Pause()
        {           
            if (IsPlayRegularSpinSound)
            {
				_startNextSongOnPlayingFinished = false;
                _currentSong.SceneParent.PostStateMachineEvent(PAUSE_PATTERN);
            }
            else
            {
                freeSpinsSong.SceneParent.PostStateMachineEvent(PAUSE_PATTERN);
            }
        }

        public void Stop()
        {           
            if (IsPlayRegularSpinSound)
            {
				_startNextSongOnPlayingFinished = false;
                _currentSong.SceneParent.PostStateMachineEvent(STOP_PATTERN);
            }
            else
            {
                freeSpinsSong.SceneParent.PostStateMachineEvent(STOP_PATTERN);
            }
        }

        /// <summary>
        /// Acts only in regular mode. In free-spins mode this call does nothing.
        /// </summary>
        public void FadeStop()
        {
            if (IsPlayRegularSpinSound)
            {
				_startNextSongOnPlayingFinished = false;
                _currentSong.SceneParent.PostStateMachineEvent(FADE_OUT_PATTERN);
            }
        }

        /// <summary>
        /// Returns an interval action that calls Play when it runs, so playback can be placed
        /// inside action sequences.
        /// </summary>
        public AbstractIntervalAction GetPlayAction()
        {
            return new FuncAction(Play);
        }

        public AbstractIntervalAction GetFadeStopAction()
        {
            return new FuncAction(FadeStop);
        }

        public AbstractIntervalAction GetPauseAction()
        {
            return new FuncAction(Pause);
        }
    }
}
