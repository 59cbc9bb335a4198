/*
 * Builds the regular and free-spin reel sound models from the sound name convention and stores
 * both on the environment. Each model gathers stop, start, speed-up, optional reel spin and
 * per-column anticipation sounds from the sounds scene. Subclasses can override how anticipation
 * sounds and each model are created.
 */
using Evtero;
using Evtero.Scene;
using Plugin.Common.NameConventions;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine;

namespace Plugin.Common.Slot.SoundsComponents
{
    internal class SpinSoundModelsComponent : EnvironmentComponent
    {
        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            var soundsNames = NameConvention.Sounds;
            
            environment.RegularSpinSoundModel = CreateSpinSoundModel(
                true,
                soundsNames.StopClick,
                soundsNames.SpinStop,
                soundsNames.GeneralWin,
                soundsNames.ReelSpinBG,
                soundsNames.AnticipationSound,
                soundsNames.AnticipationSpeedUp);

            // The free-spin model passes no reel spin name, so it has no spinning background
            // sound.
            environment.FreeSpinSoundModel = CreateSpinSoundModel(
                false,
                soundsNames.StopClick,
                soundsNames.SpinStop,
                soundsNames.GeneralWin,
                null,
                soundsNames.AnticipationSound,
                soundsNames.AnticipationSpeedUp);
        }

        /// <summary>
        /// Sounds come from the component's MachineEnvironment scene, not the environment passed to
        /// ProcessEnvironment.
        /// </summary>
        private IReelSoundModel CreateSpinSoundModel(bool isRegularSpins, string stopClick, string spinStop, string generalWin, string reelSpin, string anticipationReel, string anticipationSpeedUp)
        {
            var scene = MachineEnvironment.SoundsScene;
            // The stop-click sound is preferred; the spin-stop sound is used when the first gives
            // null.
            var reelStop = (scene.FindById<SceneObject>((FastString)stopClick).GetSound() ?? scene.FindById<SceneObject>((FastString)spinStop).GetSound());
            var slotStart = scene.FindById<SceneObject>((FastString)generalWin).GetSound();
            var speedUp = scene.FindById<SceneObject>((FastString)anticipationSpeedUp).GetSound();
            BaseSoundSceneObject reelSpinSoundSceneObject = null;
            if (!string.IsNullOrEmpty(reelSpin))
            {
                // A "_1"-suffixed object is tried first, then the plain name.
                reelSpinSoundSceneObject = (scene.FindById<SceneObject>((FastString)(reelSpin + "_1")) ?? scene.FindById<SceneObject>((FastString)reelSpin)).GetSound();
            }
            // One anticipation sound per reel column, built from the anticipation name used as a
            // pattern.
            var anticipatorsSound = CreateAnticipatorSounds(anticipationReel).GetSounds();

            // The flag only picks which factory method builds the model; the sounds passed are the
            // same.
            return isRegularSpins 
                ? CreateRegularSoundModel(reelStop, reelSpinSoundSceneObject, slotStart, anticipatorsSound, speedUp) 
                : CreateFreeSpinsSoundModel(reelStop, reelSpinSoundSceneObject, slotStart, anticipatorsSound, speedUp);
        }

        /// <summary>
        /// Override to collect anticipation sounds another way, such as across several engines.
        /// </summary>
        protected virtual IAnticipationSounds CreateAnticipatorSounds(string anticipationReel)
        {
            return new AnticipationSounds(anticipationReel, MachineEnvironment);
        }

        protected virtual IReelSoundModel CreateRegularSoundModel(BaseSoundSceneObject reelStop, BaseSoundSceneObject slotStart, BaseSoundSceneObject win, BaseSoundSceneObject[] anticipatorsSound, BaseSoundSceneObject speedUp)
        {
            return new DefaultReelSoundModel(reelStop, slotStart, win, anticipatorsSound, speedUp);
        }

        protected virtual IReelSoundModel CreateFreeSpinsSoundModel(BaseSoundSceneObject reelStop, BaseSoundSceneObject slotStart, BaseSoundSceneObject win, BaseSoundSceneObject[] anticipatorsSound, BaseSoundSceneObject speedUp)
        {
            return new DefaultReelSoundModel(reelStop, slotStart, win, anticipatorsSound, speedUp);
        }
    }
}
