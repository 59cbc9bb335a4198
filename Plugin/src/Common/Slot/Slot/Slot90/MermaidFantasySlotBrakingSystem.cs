/*
 * Braking system for a slot whose reels can be shorter than the line count. It offsets each short
 * reel vertically by half its missing height, and passes everything else to the rhombus base
 * class.
 */
using System.Collections.ObjectModel;
using Evtero;
using Evtero.Entities;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot90
{
    class MermaidFantasySlotBrakingSystem : RhombusSlotBrakingSystem
    {
        public MermaidFantasySlotBrakingSystem(Engine engine, InternalReelsConfig internalReelsConfig, IReelsConfig reelsConfig, ReadOnlyCollection<int> reelsHeight)
            : base(engine, internalReelsConfig, reelsConfig, reelsHeight)
        {
        }

        internal override Vector2D CalculateOffset(int reel)
        {
            // The offset is half the missing rows times the symbol height. For example, line count
            // 7, reel height 3 and symbol height 100 give 100 * (4 / 2f) = 200. Float division
            // keeps odd gaps, so 7 - 4 gives 1.5 symbols, and full-height reels get no offset.
            if (_reelsHeight[reel] < _reelsConfig.LineCount)
            {
                float offset = _internalReelsConfig.SymbolSize.Y * ((_reelsConfig.LineCount - _reelsHeight[reel]) / 2f);
                return new Vector2D(0, offset);
            }
            return Vector2D.Zero;
        }
    }
}
