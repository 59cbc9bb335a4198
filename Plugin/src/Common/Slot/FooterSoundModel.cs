/*
 * Groups the footer sounds found in a sound scene and plays them on demand. Create looks up each
 * sound by its id and registers the paytable-opened sound with the tickable so it is updated each
 * frame. It then passes all the sounds to the private constructor, and each public method restarts
 * one of them.
 */
using Evtero.Scene;
using Plugin.Common.NameConventions;

namespace Plugin.Common.Slot {
    public class FooterSoundModel {
        private readonly BaseSoundSceneObject _increase;
        private readonly BaseSoundSceneObject _decrease;
        private readonly BaseSoundSceneObject _spin;
        private readonly BaseSoundSceneObject _stop;
        private readonly BaseSoundSceneObject _paytableOpened;
        private readonly BaseSoundSceneObject _paytableClosed;
        private readonly BaseSoundSceneObject _startFreeSpins;

        /// <summary>
        /// Only Create builds instances, through this constructor.
        /// </summary>
        private FooterSoundModel(BaseSoundSceneObject increase, 
            BaseSoundSceneObject decrease, 
            BaseSoundSceneObject spin, 
            BaseSoundSceneObject stop, 
            BaseSoundSceneObject paytableOpened, 
            BaseSoundSceneObject paytableClosed,
			BaseSoundSceneObject startFreeSpins) {
            _increase = increase;
            _decrease = decrease;
            _spin = spin;
            _stop = stop;
            _paytableOpened = paytableOpened;
            _paytableClosed = paytableClosed;
			_startFreeSpins = startFreeSpins;
        }

        public static FooterSoundModel Create(SceneObject scene, TickableObject tickable) {
            var increase = Utils.GetSound(scene.FindById<SceneObject>(NameConvention.Sounds.Inrease)); 
            var decrease = Utils.GetSound(scene.FindById<SceneObject>(NameConvention.Sounds.Decrease));
            var stop = Utils.GetSound(scene.FindById<SceneObject>(NameConvention.Sounds.StopClick));
            var spin = Utils.GetSound(scene.FindById<SceneObject>(NameConvention.Sounds.SpinClick));
            var paytableClosed = Utils.GetSound(scene.FindById<SceneObject>(NameConvention.Sounds.PaytableClosed));
            var paytableOpened = Utils.GetSound(scene.FindById<SceneObject>(NameConvention.Sounds.PaytableOpened));
			var startFreeSpins = Utils.GetSound(scene.FindById<SceneObject>(NameConvention.Sounds.StartFreeSpins));

			// Only the paytable-opened sound is added to the tickable; the others get no per-frame
			// update from it.
			tickable.AddChild(paytableOpened);

            return new FooterSoundModel(increase, decrease, spin, stop, paytableOpened, paytableClosed, startFreeSpins);
        }

        /// <summary>
        /// Increase, Decrease and the other public methods each map to one stored sound and differ
        /// only in which one they restart.
        /// </summary>
        public void Increase() {
            PlaySound(_increase);
        }

        public void Decrease() {
            PlaySound(_decrease);
        }

        public void Spin() {
            PlaySound(_spin);
        }

        public void Stop() {
            PlaySound(_stop);
        }

        public void PaytableClosed() {
            PlaySound(_paytableClosed);
        }

        public void PaytableOpened() {
            PlaySound(_paytableOpened);
        }

		public void StartFreeSpins(){
			PlaySound (_startFreeSpins);
		}

        /// <summary>
        /// Skips a null sound, so it stays silent. Stopping before playing restarts a sound already
        /// in progress, so quick repeated clicks each start from the beginning.
        /// </summary>
        private void PlaySound(BaseSoundSceneObject sound) {
            if (sound != null) {
                sound.Stop();
                sound.Play();
            }
        }
    }
}
