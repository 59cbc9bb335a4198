/*
 * Wraps another reel sound model and changes only anticipator sounds. Every call goes to the
 * wrapped model except GetAnticipatorSound, which first looks in a table of sounds per anticipator
 * and per reel.
 */
using System.Collections.Generic;
using Evtero.Scene;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot102
{
    internal class CustomAnticipatorsReelSoundModel : IReelSoundModel
    {
        private readonly IReelSoundModel _defaultModel;
        /// <summary>
        /// The list index is the anticipator number and the dictionary key is the reel (column)
        /// index. A reel with no entry has no custom sound.
        /// </summary>
        private readonly List<Dictionary<int, BaseSoundSceneObject>> _anticipators;

        public CustomAnticipatorsReelSoundModel(
            IReelSoundModel defaultModel, 
            List<Dictionary<int, BaseSoundSceneObject>> anticipators)
        {
            _defaultModel = defaultModel;
            _anticipators = anticipators;
        }

        public BaseSoundSceneObject GetStopReelSound() =>
            _defaultModel.GetStopReelSound();

        public BaseSoundSceneObject GetStartSpinSound() =>
            _defaultModel.GetStartSpinSound();

        public BaseSoundSceneObject GetWinSound() =>
            _defaultModel.GetWinSound();
        
        public BaseSoundSceneObject GetAnticipatorSound(int reel, int anticipator)
        {
            // An out-of-range anticipator or an unmapped reel falls back to the wrapped model. For
            // example, anticipator 2 with only two tables uses the default sound.
            if (anticipator >= 0 && anticipator < _anticipators.Count && _anticipators[anticipator].ContainsKey(reel))
            {
                return _anticipators[anticipator][reel];
            }

            return _defaultModel.GetAnticipatorSound(reel, anticipator);
        }

        public BaseSoundSceneObject GetReelAccelerationSound() =>
            _defaultModel.GetReelAccelerationSound();
    }
}
