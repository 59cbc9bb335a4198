/*
 * Loads the icon scene first, then builds an ElvisIconModel from it using the configured animation
 * name.
 */
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot110
{
    internal class ElvisIconModelComponent : RightIconModelComponent
    {
        protected override IIconModel CreateIconModel()
        {
            LoadIconScene();
            return new ElvisIconModel(_icons, _soundsScene, NameConvention, _slotParams.ResourceConvention.AnimationName);
        }
    }
}
