/*
 * After the base preparation, free-spin and gift-spin reels point to the same list as the regular
 * spin reels, so all three modes enumerate identical strips.
 */
using Plugin.Common.Slot.EnvironmentComponents;

namespace Plugin.Common.Slot.Slot.Slot90
{
    class MermaidFantasyEnumeratorComponent : GameConfigIconEnumeratorComponent
    {
        protected override void PrepareReels()
        {
            base.PrepareReels();
            _freeSpinReels = _regularSpinReels;
            _giftSpinReels = _regularSpinReels;
        }
    }
}
