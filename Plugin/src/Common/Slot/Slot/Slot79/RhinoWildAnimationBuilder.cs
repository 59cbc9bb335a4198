/*
 * Builds the action that plays wild animations after a spin. Every win-line position showing a
 * triggered icon starts its animation at once. The sequence then waits as long as the longest of
 * those animations and finally stops all animations.
 */
#region Using Directives

using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;

#endregion

namespace Plugin.Common.Slot.Slot.Slot79
{
    internal class RhinoWildAnimationBuilder
    {
        private readonly List<int> _triggeredIcons;
        private readonly ReelEngine _reelEngine;
        private readonly IIconModel _iconModel;
        private readonly int _reelCount;
   

        public RhinoWildAnimationBuilder(List<int> triggeredIcons, ReelEngine engine)
        {
            _triggeredIcons = triggeredIcons;
            _reelEngine = engine;
            _iconModel = _reelEngine.IconModel;
            _reelCount = _reelEngine.ReelConfig.ReelCount;
        }

        public AbstractIntervalAction Build(List<Line> winLines, List<List<int>> viewReels)
        {
            float maxAnimation = 0f;
            var parallList = new List<AbstractIntervalAction>();
            foreach (Line line in winLines)
            {
                foreach (int idx in line.IconsIndexes)
                {
                    // Splits the flat index into reel and row. For example, 5 reels and index 12
                    // give reel 2, row 2.
                    int j = idx % _reelCount;
                    int i = idx / _reelCount;
                    if (_triggeredIcons.Contains(viewReels[j][i]))
                    {
                        float animationLength = _iconModel.Icon(viewReels[j][i], true).Actions[""].Duration;
                        if (animationLength > maxAnimation)
                        {
                            maxAnimation = animationLength;
                        }
                        // The entity is looked up and captured now, so the action animates the
                        // entity stopped there at build time. A position shared by several lines
                        // adds one start action per line.
                        var entity = _reelEngine.GetStopedEntity(j, i);
                        parallList.Add(new FuncAction(() => _reelEngine.StartAnimation(entity), true));
                    }
                }
            }
            // With no matches, the parallel part is empty and the wait is zero.
            return new SequenceAction(
                 new ParallelAction(parallList),
                 new EmptyAction(maxAnimation),
                 new FuncAction(() => _reelEngine.StopAllAnimations(), true)
                 );
        }
    }
}
