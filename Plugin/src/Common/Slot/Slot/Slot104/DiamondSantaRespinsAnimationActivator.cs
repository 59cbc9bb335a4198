/*
 * Drives the respin intro: a fade layer placed behind the "wild_respins" info object, that
 * object's "show" state, and the switch from the normal reel spin sound to the respin background
 * sound. Sounds are read from the first component of their scene objects and may be null, so each
 * use is checked.
 */
using BrivaRix.Common.Utils;
using Evtero.Actions;
using Evtero.Scene;
using Slots.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot104
{
    internal class DiamondSantaRespinsAnimationActivator
    {
        private readonly SceneObject _info;
        private readonly FadeSceneObject _fade;
        private readonly BaseSoundSceneObject _respinsSound;
        private readonly BaseSoundSceneObject _spinSound;

        public DiamondSantaRespinsAnimationActivator(SceneObject scene)
        {
            _info = scene.FindById<SceneObject>("wild_respins");

            _fade = new FadeSceneObject(_info.Game, _info.ContentManager, 0.75f);
            // The fade sits one below the info's draw order and is added as a sibling of the info
            // under the same parent.
            _fade.DrawOrder = _info.DrawOrder - 1;
            _fade.Visible = false;

            _info.SceneParent.AddChild(_fade);

            _respinsSound = scene.FindById<SceneObject>("respin_bg_sound").Components.All[0] as BaseSoundSceneObject;
            _spinSound = scene.FindById<SceneObject>("reels_spin_1").Components.All[0] as BaseSoundSceneObject;
        }

        public AbstractIntervalAction ShowRespinInfo()
        {
            // The fade is visible only while the "show" event is posted and waited for, and is
            // hidden again afterwards.
            return new SequenceAction(
                new FuncAction(() => { _fade.Visible = true; }, true),
                _info.PostStateMachineEventAndWait("show"),
                new FuncAction(() => { _fade.Visible = false; }, true));
        }

        public AbstractIntervalAction StartRespinBgSound()
        {
            // The spin sound is stopped through an event on its parent object before the respin
            // background sound starts.
            return new FuncAction(()=>
                                      {
                                      if (_spinSound != null)
                                          _spinSound.SceneParent.PostStateMachineEvent("stop_sound");
                                      if (_respinsSound != null)
                                          _respinsSound.Play();
                                      }, true);
        }

        public AbstractIntervalAction StopRespinBgSound(bool nextSpinWillBeFree)
        {
            // nextSpinWillBeFree is not used; the sound stops in either case.
            return new FuncAction(() =>
                                      {
                                          if (_respinsSound != null)
                                              _respinsSound.Stop();
                                      }, true);
        }
    }
}
