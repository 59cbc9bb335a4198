/*
 * Lets the base footer react to a Stop message only while no cloning is running, as reported by a
 * MagicShowUtils instance made at construction.
 */
using static Plugin.Common.Slot.Events.ReelsEvents;

namespace Plugin.Common.Slot.Slot.Slot83
{
    class MagicShowFooterComponent: FooterWithoutLinesComponent
    {
        private readonly MagicShowUtils _utils;

        public MagicShowFooterComponent() : base()
        {
            _utils = MagicShowUtils.Create();
        }

        public override void Handle(Stop message)
        {
            if (!_utils.IsRunCloning)
            {
                base.Handle(message);
            }
        }
    }
}
