using System;

namespace Evtero.Scene
{
    /// <summary>
    /// The sound settings of a sound scene object.
    /// </summary>
    public class SoundSceneObjectModel
    {
        private float _volume = 1;

        public event Action<SoundSceneObjectModel> Changed;

        /// <summary>
        /// From 0 (silent) to 1.
        /// </summary>
        public float Volume
        {
            get { return _volume; }
            set
            {
                _volume = value;
                var handler = Changed;
                if (handler != null)
                {
                    handler(this);
                }
            }
        }
    }
}
