/*
 * An icon model that falls back to per-reel fast-cash scene objects when the base model returns
 * null for an icon index. For each column the constructor finds, wraps and stores the
 * "icon_0_reel_N" and "anim_0_reel_N" objects, and collects the configured animation on the
 * animated one. A missing icon sound falls back to the sound of icon 0.
 */
using Evtero;
using Evtero.Scene;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot77 {
    internal class JekyllsJackpotIconModel : RightIconModel {
        private readonly SceneObject[] _iconFastCash;
        private readonly SceneObject[] _animFastCash;

        public JekyllsJackpotIconModel(SceneObject iconsScene, SceneObject soundsScene, IGraphicsSlotParams slotParams, IIconNameConvention nameConvention)
            : base(iconsScene, soundsScene, nameConvention, new[] {(FastString)slotParams.ResourceConvention.AnimationName}) {
            _iconFastCash = new SceneObject[slotParams.SlotColumns];
            _animFastCash = new SceneObject[slotParams.SlotColumns];
            for (var index = 0; index < slotParams.SlotColumns; index++) {
                _iconFastCash[index] = WrapIcon(iconsScene.FindById<SceneObject>((FastString)string.Format("icon_0_reel_{0}", index)));
                _animFastCash[index] = WrapIcon(iconsScene.FindById<SceneObject>((FastString)string.Format("anim_0_reel_{0}", index)));

                CollectActions(_animFastCash[index], (FastString) slotParams.ResourceConvention.AnimationName , -1);
            }
        }

        public override SceneObject Icon(int iconIndex, bool animated, int reelIndex = 0) {
            // The fallback is indexed by reelIndex, so it has to be below SlotColumns. The default
            // reelIndex of 0 picks the first reel's object.
            return base.Icon(iconIndex, animated, reelIndex) ?? (animated ? _animFastCash : _iconFastCash)[reelIndex];
        }

        public override BaseSoundSceneObject GetIconSound(int iconIndex) {
            return base.GetIconSound(iconIndex) ?? base.GetIconSound(0);
        }
    }
}
