/*
 * Keeps the load context and, in Initialize, replaces the icon draw-order comparer with
 * WildMonkeysIconDrawOrderComparer. Load must run first.
 */
using BrivaRix.Common.Utils;
using Evtero;

using Plugin.Common.Slot.Components;

namespace Plugin.Common.Slot.Slot.Slot80
{
    internal class WildMonkeysIconComparerComponent : SlotComponent
    {
        private LoadContext _context;

        public override void Load(LoadContext context)
        {
            _context = context;
        }

        public override void Initialize()
        {
            _context.GameEnvironment.IconRenderObject.IconDrawOrderComparer = new WildMonkeysIconDrawOrderComparer();
        }
    }
}
