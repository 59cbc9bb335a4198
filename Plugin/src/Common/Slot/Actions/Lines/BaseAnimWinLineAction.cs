/*
 * Base for win-line actions that animate single icons. Subclasses put StartAnimationOnIcon and
 * StopAnimationOnIcon steps into their sequences. ToDrawableId turns a flat position into an icon
 * id from ViewReels. Both animation helpers look up the entity only when their FuncAction runs, so
 * they act on whatever icon is stopped at that position at that moment.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Actions.Lines
{
    /// <summary>
    /// Starts and stops an animation on stopped icons; with the shorter constructor ViewReels is
    /// null.
    /// </summary>
    internal abstract class BaseAnimWinLineAction : BaseWinLineAction
    {
        /// <summary>
        /// This one name is passed to both Engine.StartAnimation and Engine.StopAnimation, so a
        /// stop always targets the animation that the matching start began.
        /// </summary>
        protected FastString Animation { get; private set; }

        /// <summary>
        /// Icon ids indexed as [reel][row]; ToDrawableId reads from it.
        /// </summary>
        protected List<List<int>> ViewReels { get; private set; }

        protected BaseAnimWinLineAction(ReelEngine engine, IEnumerable<Line> winLines, List<List<int>> viewReels,
                                  ILineModel lineModel, IReelsLinesObject lineRenderer,
                                  ISpinConfig config, BaseSoundSceneObject winSound, FastString animation)
            : base(engine, winLines, lineModel, lineRenderer, config, winSound)
        {
                                      Animation = animation;
                                      ViewReels = viewReels;
                                  }

        /// <summary>
        /// Besides viewReels, this constructor also passes null for winSound, so WinSound is null
        /// for actions built this way.
        /// </summary>
        protected BaseAnimWinLineAction(ReelEngine engine, IEnumerable<Line> winLines,
                                  ILineModel lineModel, IReelsLinesObject lineRenderer,
                                  ISpinConfig config, FastString animation)
            : this(engine, winLines, null, lineModel, lineRenderer, config, null, animation)
        {
        }

        /// <summary>
        /// reelIndex and lineIndex are captured by the closure and passed unchanged to
        /// GetStopedEntity when the step runs.
        /// </summary>
        protected AbstractIntervalAction StartAnimationOnIcon(int reelIndex, int lineIndex)
        {
            return new FuncAction(() =>
                {
                    var entity = Engine.GetStopedEntity(reelIndex, lineIndex);
                    Engine.StartAnimation(entity, Animation);
                });
        }

        protected AbstractIntervalAction StopAnimationOnIcon(int reelIndex, int lineIndex)
        {
            return new FuncAction(() =>
                {
                    var entity = Engine.GetStopedEntity(reelIndex, lineIndex);
                    Engine.StopAnimation(entity, Animation);
                });
        }

        /// <summary>
        /// The index must be below ReelCount times the row count of the reel it maps to; otherwise
        /// the inner list lookup throws ArgumentOutOfRangeException.
        /// </summary>
        protected int ToDrawableId(int index)
        {
            // Index runs reel-first: with 5 reels, 7 maps to reel 2, row 1.
            return ViewReels[index%Engine.ReelConfig.ReelCount][index/Engine.ReelConfig.ReelCount];
        }
    }
}
