/*
 * Builds line-win animations that can swap in the win lines and visible reels stored on the
 * cloning component's Respin. Each of the four overrides (regular, free spins, scatter and auto
 * spins) checks a flag on the MagicShowUtils instance created here, and clears it when set. The
 * first build after the flag is set replays the respin, and later builds use their own arguments.
 * Nothing in this class sets the flag to true. BuildCustomLinesAnimation goes around the flag and
 * always uses the free-spin settings.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Slot.Slot83
{

    /// <summary>
    /// Swaps in the cloned-icon respin results for the next line animation after a cloning run.
    /// </summary>
    internal class MagicShowActionPlanBuilder : BaseActionPlanBuilder
    {
        /// <summary>
        /// Its Respin is read when an animation is built, not at construction, so it holds whatever
        /// the latest cloning run stored.
        /// </summary>
        private readonly MagicShowIconsCloningComponent _iconsCloningComponent;
        private readonly GameEnvironment _environment;
        private readonly BaseReelsGame _reelsGame;
        private readonly MagicShowUtils _utils;

        public MagicShowActionPlanBuilder(ReelEngine engine, ILineModel lineModel,
            IReelsLinesObject lineRenderer, FastString animationName,
            IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator,
            IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, 
            MagicShowIconsCloningComponent iconsCloningComponent, GameEnvironment environment, BaseReelsGame reelsGame) 
            : base(engine, lineModel, lineRenderer, animationName, 
                anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
        {
            _iconsCloningComponent = iconsCloningComponent;
            _environment = environment;
            _reelsGame = reelsGame;
            // The cloning flag checked by every override lives on this object, which is created
            // once per builder.
            _utils = MagicShowUtils.Create();
        }

        /// <summary>
        /// Each override consumes the cloning flag once: the first line animation built after a
        /// cloning run uses the respin's lines and reels, later ones use the arguments.
        /// </summary>
        public override AbstractIntervalAction BuildRegularLineAnimation(List<Line> winLines, List<List<int>> viewReels,
            ISpinConfig config, IReelSoundModel sounds)
        {
            if (_utils.IsRunCloning)
            {
                // Cleared before building so that only one animation replays the respin.
                _utils.IsRunCloning = false;
                // Only the lines and reels are replaced; config and sounds still come from the
                // caller, so the respin plays with the current mode's settings.
                return base.BuildRegularLineAnimation(_iconsCloningComponent.Respin.WinLines, _iconsCloningComponent.Respin.ViewReels, config, sounds);
            }
            return base.BuildRegularLineAnimation(winLines, viewReels, config, sounds);
        }

        public override AbstractIntervalAction BuildFreeSpinsLineAnimation(List<Line> winLines, List<List<int>> viewReels,
            ISpinConfig config, IReelSoundModel sounds)
        {
            // The flag is cleared by whichever override runs first, so after a free-spin build
            // consumes it, a regular build uses its own arguments.
            if (_utils.IsRunCloning)
            {
                _utils.IsRunCloning = false;
                return base.BuildFreeSpinsLineAnimation(_iconsCloningComponent.Respin.WinLines, _iconsCloningComponent.Respin.ViewReels, config, sounds);
            }
            return base.BuildFreeSpinsLineAnimation(winLines, viewReels, config, sounds);
        }

        public override AbstractIntervalAction BuildScatterLineAnimation(List<Line> winLines, List<List<int>> viewReels,
            ISpinConfig config, IAnticipationConfig anticipatorConfig, IReelSoundModel sounds)
        {
            if (_utils.IsRunCloning)
            {
                _utils.IsRunCloning = false;
                // anticipatorConfig passes through unchanged, so scatter anticipation follows the
                // caller's settings while the lines come from the respin.
                return base.BuildScatterLineAnimation(_iconsCloningComponent.Respin.WinLines, _iconsCloningComponent.Respin.ViewReels, config, anticipatorConfig, sounds);
            }
            return base.BuildScatterLineAnimation(winLines, viewReels, config, anticipatorConfig, sounds);
        }

        public override AbstractIntervalAction BuildAutoSpinsLineAnimation(List<Line> winLines, List<List<int>> viewReels,
            ISpinConfig config, IReelSoundModel sounds)
        {
            if (_utils.IsRunCloning)
            {
                _utils.IsRunCloning = false;
                // Auto spins follow the same one-shot swap as the other modes.
                return base.BuildAutoSpinsLineAnimation(_iconsCloningComponent.Respin.WinLines, _iconsCloningComponent.Respin.ViewReels, config, sounds);
            }
            return base.BuildAutoSpinsLineAnimation(winLines, viewReels, config, sounds);
        }

        /// <summary>
        /// Always uses the free-spin config and sound model, whatever mode the game is in.
        /// </summary>
        public AbstractIntervalAction BuildCustomLinesAnimation(List<Line> winLines, List<List<int>> viewReels)
        {
            // This path neither reads nor clears the cloning flag, so a flag that is already set
            // stays set for the next override call.
            return base.BuildFreeSpinsLineAnimation(winLines, viewReels, _reelsGame.GameConfig.FreeSpinConfig, _environment.FreeSpinSoundModel);
        }
    }
}
