/*
 * Holds the reel sound objects passed in at construction and returns them unchanged. The
 * anticipator sound for a reel is chosen from a list by reel index.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Scene;

namespace ReelsEngine
{
    public class DefaultReelSoundModel
        : IReelSoundModel
    {
        #region Properties
        private BaseSoundSceneObject _stopReel;

        private BaseSoundSceneObject _startSpin;
        private BaseSoundSceneObject _win;
        /// <summary>
        /// Indexed by reel; the list may be shorter than the number of reels.
        /// </summary>
        private IList<BaseSoundSceneObject> _anticipators;

        private BaseSoundSceneObject _speedUp;
        #endregion
        public DefaultReelSoundModel(BaseSoundSceneObject stopReel, BaseSoundSceneObject startSpin,
            BaseSoundSceneObject win, IList<BaseSoundSceneObject> anticipators, BaseSoundSceneObject speedUp)
        {
            _stopReel = stopReel;
            _startSpin = startSpin;
            _win = win;
            _anticipators = anticipators;
            _speedUp = speedUp;
        }

        #region Implementation of IReelSoundModel

        public BaseSoundSceneObject GetStopReelSound()
        {
            return _stopReel;
        }

        /// <summary>
        /// GetStartSpinSound and GetWinSound are virtual and can be overridden, while the other
        /// getters cannot.
        /// </summary>
        public virtual BaseSoundSceneObject GetStartSpinSound()
        {
            return _startSpin;
        }

        public virtual BaseSoundSceneObject GetWinSound()
        {
            return _win;
        }

        /// <summary>
        /// Only the reel selects the sound; the anticipator argument is not read. A reel past the
        /// list end gives null, while a negative reel throws from the list indexer.
        /// </summary>
        public BaseSoundSceneObject GetAnticipatorSound(int reel, int anticipator)
        {
            if (reel < _anticipators.Count)
            {
                return _anticipators[reel];
            }

            return null;
        }

        public BaseSoundSceneObject GetReelAccelerationSound()
        {
            return _speedUp;
        }

        #endregion
    }
}
