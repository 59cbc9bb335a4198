/*
 * Builds the animations for the start, stop and end of one kind of spin by forwarding to the
 * environment's action plan builder. It keeps only the environment, config and kind. The builder,
 * spin config and sounds are read again on each call rather than stored.
 */
using System.Collections.Generic;
using Evtero.Actions;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame.SlotBehavior
{
    /// <summary>
    /// The plans of one kind of spin, built by the environment's action plan builder with the
    /// spin config and sounds of that kind (free spins use their own, the rest the regular ones).
    /// </summary>
    public class SpinBehavior
    {
        private readonly GameEnvironment _environment;
        private readonly IGameConfig _config;
        private readonly SlotBehaviorKind _kind;

        public SpinBehavior(GameEnvironment environment, IGameConfig config, SlotBehaviorKind kind)
        {
            _environment = environment;
            _config = config;
            _kind = kind;
        }

        private BaseActionPlanBuilder Builder
        {
            // A builder of a derived type, such as ScatterActionPlanBuilder, runs its overrides
            // through this reference.
            get { return _environment.GetActionPlanBuilder<BaseActionPlanBuilder>(); }
        }

        private ISpinConfig SpinConfig
        {
            // Only FreeSpin selects the free spin config. ReSpin, AutoSpin, Scatter and Bonus all
            // use the regular one, even though ReSpin shares the free spin animation in AfterSpin.
            get { return _kind == SlotBehaviorKind.FreeSpin ? _config.FreeSpinConfig : _config.RegularSpinConfig; }
        }

        private IReelSoundModel Sounds
        {
            get { return _kind == SlotBehaviorKind.FreeSpin ? _environment.FreeSpinSoundModel : _environment.RegularSpinSoundModel; }
        }

        public AbstractIntervalAction StartSpin()
        {
            return Builder.BuildStartSpinPlan(SpinConfig, Sounds, _config.AnticipationConfig);
        }

        public AbstractIntervalAction StopSpin(List<List<int>> viewReels)
        {
            return Builder.CheckAnticipationsBehavior(viewReels, _config.AnticipationConfig, SpinConfig, Sounds);
        }

        public AbstractIntervalAction AfterSpin(List<Line> winLines, List<List<int>> viewReels)
        {
            // RegularSpin and any other value fall to the default. For example, a Scatter behavior
            // passes the anticipation config to BuildScatterLineAnimation, while the regular path
            // passes none.
            switch (_kind)
            {
                case SlotBehaviorKind.FreeSpin:
                case SlotBehaviorKind.ReSpin:
                    return Builder.BuildFreeSpinsLineAnimation(winLines, viewReels, SpinConfig, Sounds);
                case SlotBehaviorKind.AutoSpin:
                    return Builder.BuildAutoSpinsLineAnimation(winLines, viewReels, SpinConfig, Sounds);
                case SlotBehaviorKind.Scatter:
                    return Builder.BuildScatterLineAnimation(winLines, viewReels, SpinConfig, _config.AnticipationConfig, Sounds);
                case SlotBehaviorKind.Bonus:
                    return Builder.BuildBonusLineAnimation(winLines, viewReels, SpinConfig, _config.AnticipationConfig, Sounds);
                default:
                    return Builder.BuildRegularLineAnimation(winLines, viewReels, SpinConfig, Sounds);
            }
        }
    }
}
