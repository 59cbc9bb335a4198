/*
 * MermaidFantasyConstats holds the icon ids and reel groups that the other types here share.
 * MermaidFantasyActionPlanBuilder extends the long-icon plan builder and changes three plans: the
 * anticipated reel stop, the scatter win animation and the regular line animation. On construction
 * it looks up three scene holders and records their draw orders. It places the lines layer one
 * step below the animated icons, and during a scatter animation it swaps the animated-icons layer
 * to the icons holder's order. GetCorrectLongIconLine is passed as a callback into the long-icon
 * line animations, so it decides which row a long icon's animation is anchored to.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using Plugin.Common.Slot.LongIcons;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using static ReelsEngine.BaseGame.ActionPlans;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using Evtero.Entities;

namespace Plugin.Common.Slot.Slot.Slot90
{
    internal class MermaidFantasyConstats
    {
        public const int SCATTER_INDEX = 1;
        public const int FRESPINS_WILD_INDEX = 15;
        public const int MAX_ICON_INDEX = 25;
        public const int ORDINARY_WILD_INDEX = 2;

        /// <summary>
        /// Enumerable.Range(6, 9) yields the nine ids 6 through 14 inclusive.
        /// </summary>
        public static readonly List<int> ORDINARY_ICONS = Enumerable.Range(6, 9).ToList();

        /// <summary>
        /// In SetWinTapes, girl icons on these reels are not collapsed into long runs; only
        /// scatters are.
        /// </summary>
        public static readonly int[] SHORT_REELS = new int[] {0, 1, 2};

        public const int OFFSET_SHORT_REEL = 4;
        public const int OFFSET_GIRL_ICON = 20;

        /// <summary>
        /// On reels outside SHORT_REELS, repeated runs of these ids in a win tape collapse into one
        /// long icon.
        /// </summary>
        public static readonly List<int> GIRL_INDEXES = new List<int>() { 3, 4, 5 };
    }

    internal class MermaidFantasyActionPlanBuilder : LongIconsActionPlanBuilder
    {
        /// <summary>
        /// Captured from the animated-icons holder at construction and restored when a scatter
        /// animation ends.
        /// </summary>
        private readonly int _normalAnimDrawOrder;
        /// <summary>
        /// Taken from the icons holder; the animated-icons holder uses this order only while a
        /// scatter animation plays.
        /// </summary>
        private readonly int _scatterAnimDrawOrder;
        private readonly SceneObject _animHolder;
        private readonly Index _drawableIndex;

        public MermaidFantasyActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, 
            FastString animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, 
            IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, List<IconDescr> longsIcons, SceneObject slotScene) :

            base(engine, lineModel, lineRenderer, animationName,anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator, longsIcons)
        {
            // Each of these holders must exist under the slot scene, because their DrawOrder is
            // read straight away.
            _animHolder = slotScene.BFSearch<SceneObject>("anim_icons_holder");
            SceneObject iconsHolder = slotScene.BFSearch<SceneObject>("icons_holder");
            SceneObject linesHolder = slotScene.BFSearch<SceneObject>("lines_holder");
            _normalAnimDrawOrder = _animHolder.DrawOrder;
            _scatterAnimDrawOrder = iconsHolder.DrawOrder;
            // Draws the lines just under the animated icons in their normal layer, so icons stay
            // above lines.
            linesHolder.DrawOrder = _normalAnimDrawOrder - 1;
            // Component index used to read the drawable id actually stored on a stopped reel
            // entity.
            _drawableIndex = engine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
        }

        public override AbstractIntervalAction BuildStopAnticipatedSpinPlan(List<List<int>> viewReels,
            IAnticipationConfig config, ISpinConfig spinConfig, IReelSoundModel sounds)
        {
            // The MermaidFantasy anticipation stop plan runs first, and the start-spin sound fades
            // only after it.
            return new SequenceAction(new List<AbstractIntervalAction>
            {
                MermaidFantasyAnticipatorAnimation.AnticipationSpinStop(
                    engine, viewReels, config, spinConfig, anticipatorActivator, sounds),
                Sounds.FadeStop(sounds.GetStartSpinSound())
            }, true);
        }

        public override AbstractIntervalAction BuildScatterLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IAnticipationConfig anticipatorConfig,
            IReelSoundModel sounds)
        {
            var animationLinesData = new AnimationLinesData();
            var animationLinesDataItem = new AnimationLinesDataItem();
            foreach (var item in winLines)
            {
                // LineIndex 0 marks the scatter win; other wins are paylines, and the line model
                // is indexed from zero, so LineIndex 3 maps to lineModel.GetLine(2).
                if (item.LineIndex != 0)
                {
                    animationLinesDataItem.LinesBatch.Add(lineModel.GetLine(item.LineIndex - 1));
                }
            }
            animationLinesData.Add(animationLinesDataItem);

            // Only the icon indexes of the first scatter entry are animated; further LineIndex 0
            // entries are ignored.
            var iconsIndexes =
                winLines.Where(t => t.LineIndex == 0)
                    .Select(t => t.IconsIndexes).FirstOrDefault();
            animationLinesDataItem = new AnimationLinesDataItem();
            if (iconsIndexes != null)
            {
                foreach (var iconIndex in iconsIndexes)
                {
                    int reel = iconIndex % reelCount;
                    int line = iconIndex / reelCount;
                    // The drawable is read before the line is adjusted, so the icon keeps the id
                    // of the cell that won.
                    int drawableIndex = viewReels[reel][line];
                    // A scatter on row 0 or row 4 whose cell below is not a scatter is moved up
                    // one row (row 4 becomes 3, row 0 becomes -1). Row 4 needs the column to hold
                    // at least six entries for the line + 1 lookup.
                    if ((line == 4 || line == 0) && viewReels[reel][line + 1] != MermaidFantasyConstats.SCATTER_INDEX)
                    {
                        line--;
                    }

                    animationLinesDataItem.IconsBatch.Add(new IconIndex(reel, line, drawableIndex, true));
                }
            }
            animationLinesData.Add(animationLinesDataItem);
            // The two batches animate in order: paylines first, then scatter icons.
            var anim = new SequenceAction(MakeCustomSequenceActions(viewReels,
               new List<AbstractIntervalAction>(), new List<AbstractIntervalAction>(),
                animationLinesData, config, sounds, config.BlinkIterations));
            // start and end wrap the animation so the layer change lasts only as long as it does.
            var start = new FuncAction(() => _animHolder.DrawOrder = _scatterAnimDrawOrder, true);
            var end = new FuncAction(() => _animHolder.DrawOrder = _normalAnimDrawOrder, true);
            return new SequenceAction(start, anim, end);
        }

        protected override List<AbstractIntervalAction> MakeRegularLineSequenceActions(
          List<List<int>> viewReels, List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds,
         AnimationLinesData data, ISpinConfig config, IReelSoundModel sounds, int blinkIterations)
        {
            // The phases are start wilds, then the repeated line blink played alongside the line
            // sound, then stop wilds.
            var actions = new List<AbstractIntervalAction>();
            actions.Add(new ParallelAction(startWilds));
            actions.Add(new ParallelAction(new RepeatAction(
                LongIconsLineAnimations.StartLineAnimations(engine, lineRenderer, data, animationName,
                    config.BlinkDuration, config.BlinkIterations, WildIcons, viewReels, wildActivator, _longsIconsIndexes, _longsIcons, GetCorrectLongIconLine)),
                Sounds.StartLineSound(engine, data, animationName, config.BlinkDuration, blinkIterations,
                    sounds, WildIcons, WildEnumerator, viewReels, wildActivator)));
            actions.Add(new ParallelAction(stopWilds));
            return actions;
        }

        public int GetCorrectLongIconLine(IconIndex icon, int iconIndex, int rowIndex, int iconLength, List<int> viewReel)
        {
            bool isFrsptilWildLine = viewReel.All(ri => ri == icon.DrawableIndex);
            if (isFrsptilWildLine)
            {
                var position = engine.GetStopedEntity(icon.Reel, icon.Line).Get<int>(_drawableIndex);
                return icon.Line - (position - LongIconLineUtils.GetLongIconIndex(icon.DrawableIndex));

            }
            return LongIconLineUtils.GetCorrectLongIconLine(icon.DrawableIndex, icon.Line, iconLength, viewReel);
        }
    }
}
