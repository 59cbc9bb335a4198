/*
 * Respin animation builder that layers the beans-and-beanstalk feature over the default respin
 * plans. Each override reads icon positions from the context's spin result through the parser. It
 * then joins feature actions to the base plan in sequence or in parallel. StopRespinAnimation
 * clears the sticky wilds immediately.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using Plugin.Common.Slot.ReelEngineExtentions;
using Plugin.Common.Slot.Components.ProgressPanel;
using Plugin.Common.Slot.RespinsSlot;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot100
{
    internal class JackAndBeanRespinsAnimationBuilder : DefaultRespinsAnimationBuilder
    {
        private readonly RespinsAnimationContext _context;
        private readonly JackAndBeanSlotParams _parameters;
        private readonly JackAndBeanFeatureResponsParser _parser;
        private readonly JackAndBeanRespinFeatureAnimation _feature;

        public JackAndBeanRespinsAnimationBuilder(BaseActionPlanBuilder actionPlanBuilder, RespinsAnimationContext context, JackAndBeanRespinFeatureAnimation feature, JackAndBeanFeatureResponsParser parser, JackAndBeanSlotParams parameters)
            : base(actionPlanBuilder, context)
        {
            _context = context;
            _feature = feature;
            _parser = parser;
            _parameters = parameters;
        }

        /// <summary>
        /// Recovery redraws only the older wilds. A free-spin count of zero counts as a regular
        /// spin for the background sound.
        /// </summary>
        public override AbstractIntervalAction RespinsRecoveryAnimation(SpinResponse current)
        {
            var icons = _parser.GetOldIcons(_context.SpinResult);

            return new SequenceAction(
                _feature.RestoreBgSound(_context.GameEnvironment, current.FreeSpins.Count == 0, current.FreeSpins.IsGift),
                _feature.RecoveryWilds(icons, _context.GameEnvironment.ReelEngine));
        }


        public override AbstractIntervalAction StopToBeginRespinsAnimation(SpinResponse current)
        {
            // The bean flight starts from the first respin icon found.
            var iconIndex = _context.SpinResult.FindIcons(_parameters.RespinIconId)[0];
            var icons = _parser.GetNewIcons(_context.SpinResult);
            // This replaces the per-reel index set by GetNewIcons with the plain RespinWildId, so
            // the beans create plain wilds.
            foreach (var icon in icons)
                icon.DrawableIndex = _parameters.RespinWildId;

            return new SequenceAction(
                _feature.BeansAnimation(iconIndex, icons, _context.GameEnvironment.ReelEngine),
                base.StopToBeginRespinsAnimation(current));
        }

        public override AbstractIntervalAction RespinsToMakeRequestAnimation(SpinResponse current)
        {
            var icons = _parser.GetNewIcons(_context.SpinResult);
            var all = _parser.GetAllIcons(_context.SpinResult);

            var actions = new List<AbstractIntervalAction>();

            // Every feature icon still has RespinWildId only when there are no older wilds yet.
            // Only then is the info popup shown before the beanstalk.
            if (all.All(x => x.DrawableIndex == _parameters.RespinWildId))
                actions.Add(_feature.ShowRespinInfo());

            actions.Add(new ParallelAction(
                _feature.BeanstalkAnimation(icons, _context.GameEnvironment.ReelEngine),
                base.RespinsToMakeRequestAnimation(current)));

            return new SequenceAction(actions);
        }

        /// <summary>
        /// With free spins remaining, the base end plan runs. Otherwise the start-spin sound fades
        /// out. Either way, ApplyWilds follows.
        /// </summary>
        public override AbstractIntervalAction StopToEndRespinsAnimation(SpinResponse current)
        {
            return new SequenceAction(
                current.FreeSpins.Count > 0 ? base.StopToEndRespinsAnimation(current) : ActionPlans.Sounds.FadeStop(_context.GameEnvironment.RegularSpinSoundModel.GetStartSpinSound()),
                _feature.ApplyWilds(_context.GameEnvironment.ReelEngine));
        }

        public void StopRespinAnimation()
        {
            _feature.ClearWilds(_context.GameEnvironment.ReelEngine);
        }
    }
}
