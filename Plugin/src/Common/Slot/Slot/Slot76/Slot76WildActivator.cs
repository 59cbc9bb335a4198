/*
 * Picks which wild graphic to show from where an icon sits in its stack. Both constructors pass
 * their arguments straight to the base activator.
 */
using ReelsEngine;
using ReelsEngine.BaseGame;
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;

namespace Plugin.Common.Slot.Slot.Slot76
{
    internal class Slot76WildActivator : AdvancedWildActivator
    {
        public Slot76WildActivator(SceneObject[][] wilds, IReelAnimationNameConvention nameConvention, IEnumerable<IconDescr> wildIndexes)
            : base(wilds, nameConvention, wildIndexes)
        { }

        public Slot76WildActivator(SceneObject[][] wilds, Vector2D symbolSize, SceneObject animIconHolder,
             IEnumerable<IconDescr> wildIndexes, IReelAnimationNameConvention nameConvention) :
            base(wilds, symbolSize, animIconHolder, wildIndexes, nameConvention)
        { }
        /// <summary>
        /// Position 2 or more picks graphic 2, 1 picks 0, 0 or below picks 1; an index past the
        /// array falls back to 0.
        /// </summary>
        protected override int GetWildIndex(SceneObject[] wilds, int iconIndex, int iconPosition)
        {
            // Negative positions come from runs cut off at the top, e.g. position -1 from the wild
            // enumerator, and pick graphic 1.
            var index = iconPosition >= 2 ? 2 : iconPosition > 0 ? 0 : 1;
            // With only two graphics, index 2 falls back to 0, so position 3 shows graphic 0.
            return index < wilds.Length ? index : 0;
        }
    }
}
