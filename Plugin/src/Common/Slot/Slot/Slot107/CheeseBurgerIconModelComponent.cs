/*
 * Builds the icon model on the first call and returns that same instance for every engine index
 * afterwards, so all engines share one icon model.
 */
using Plugin.Common.Slot.MultiEngine;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot107
{
    internal class CheeseBurgerIconModelComponent : MultiEngineIconModelComponent
    {
        private IIconModel _iconModel;

        protected override IIconModel CreateCurrentIconModel(int engineIndex)
        {
            if (_iconModel == null)
            {
                return _iconModel = base.CreateCurrentIconModel(engineIndex);
            }

            return _iconModel;
        }
    }
}
