using Evtero.Actions;
using Plugin.Common.Slot.RespinsSlot;
using Plugin.Common.Slot.Slot.Slot100;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.BaseGame.Responces;
using ReelsEngine.BaseGame.Config;

namespace Plugin.Common.Slot.RespinsSlot
{
    /// <summary>
    /// Respin feature animation for this slot; every sprite is looked up by name from the resource
    /// convention, so renamed scene objects break construction.
    /// </summary>
    class JackAndBeanRespinFeatureAnimation : FeatureAnimation
    {
        private readonly JackAndBeanSlotParams _parameters;

        /// <summary>
        /// The feature sprite factory ignores its time argument and always returns the same named
        /// child.
        /// </summary>
        public JackAndBeanRespinFeatureAnimation(Evtero.Scene.SceneObject sceneObject, JackAndBeanSlotParams parameters)
            : base(microseconds => sceneObject.FindChild<AnimatedSprite>(parameters.ResourceConvention.FeatureName), 
            sceneObject.FindChild<AnimatedSprite>(parameters.ResourceConvention.FreeSpinsIntroName),
            sceneObject.FindChild<AnimatedSprite>(parameters.ResourceConvention.FreeSpinsOutroName),
            sceneObject.FindChild<AnimatedSprite>(parameters.ResourceConvention.FreeSpinsToFeatureName),
            sceneObject.FindChild<AnimatedSprite>(parameters.ResourceConvention.RootSceneObjectName).FindChild<AnimatedSprite>(parameters.ResourceConvention.FeatureTextAnimationName)
            )
        {
            _parameters = parameters;
        }

        /// <summary>
        /// Zero duration, so the feature layer jumps 1080 units up at once instead of sliding.
        /// </summary>
        protected override MoveBy CreateFeatureMove()
        {
            return new MoveBy(0.0f, new Evtero.Vector2D(0.0f, -1080f));
        }
    }

    /// <summary>
    /// Builds respin animations and adds frozen wild icons from the server's wild positions.
    /// </summary>
    internal class JackAndBeanRespinsAnimationBuilder : SequenceRespinAnimationBuilder
    {
        private readonly JackAndBeanSlotParams _parameters;

        public JackAndBeanRespinsAnimationBuilder(ReelsEngine.BaseGame.BaseActionPlanBuilder actionPlanBuilder, RespinsAnimationContext context, FeatureAnimation featureAnimation, IFeatureResponsParser<SpinResponse> features, JackAndBeanSlotParams resourceConvention)
            : base(actionPlanBuilder, context, featureAnimation, features)
        {
            _parameters = resourceConvention;
        }

        /// <summary>
        /// Returns null when the response carries no jabSpinResult, so no frozen icons are drawn
        /// for that spin.
        /// </summary>
        protected override AbstractIntervalAction CreateFrozenIconAction(AbstractIntervalAction action, SpinResponse response, ISpinConfig config)
        {
            var jabSpinResult = response.jabSpinResult;
            if (jabSpinResult != null)
            {
                return JabActionsFactory.CreateFrozenIconAction(jabSpinResult.wildPositions, action, _parameters, response.jabColumns);
            }
            return null;
        }

        /// <summary>
        /// Only fires the plan's finish callback with a null argument; nothing else runs after a
        /// respin.
        /// </summary>
        protected override void ApplyAfterSpinEvent(SpinResponse spinResponse, AbstractIntervalAction actionPlan, ISpinConfig config)
        {
            var callback = actionPlan.OnFinished;
            if (callback != null)
            {
                callback(null);
            }
        }
    }
}

namespace Plugin.Common.Slot.Slot.Slot100
{
    /// <summary>
    /// Wires the respin state machine to the builder and reacts to its transitions.
    /// </summary>
    internal class JackAndBeanRespinsAnimationComponent : RespinsAnimationComponent
    {
        private readonly JackAndBeanSlotParams _parameters;
        private RespinsStateMachine<SpinResponse> _machine;
        private JackAndBeanRespinsAnimationBuilder _builder;

        public JackAndBeanRespinsAnimationComponent(JackAndBeanSlotParams parameters)
        {
            _parameters = parameters;
        }

        /// <summary>
        /// The state machine must be fetched before the builder is handed to SetAnimation and
        /// before events are subscribed.
        /// </summary>
        public override void Initialize()
        {
            _machine = LoadContext.GameEnvironment.GetGameStateMachine<RespinsStateMachine<SpinResponse>>();
            _builder = new JackAndBeanRespinsAnimationBuilder(
                LoadContext.GameEnvironment.GetActionPlanBuilder<ReelsEngine.BaseGame.BaseActionPlanBuilder>(), 
                new RespinsAnimationContext(LoadContext), 
                new JackAndBeanRespinFeatureAnimation(LoadContext.Scene, _parameters),
                new JackAndBeanFeatureResponsParser(_parameters, LoadContext.GameEnvironment.ReelConfig),
                _parameters);
            
            SetAnimation(_machine, _builder);
            // Any new request stops the running respin animation, whether it comes from idle, a
            // free spin or a gift spin.
            _machine.IdleToMakeRequest.Triggered += ToMakeRequestOnTriggered;
            _machine.FreeSpinToMakeRequest.Triggered += ToMakeRequestOnTriggered;
            _machine.GiftSpinToMakeRequest.Triggered += ToMakeRequestOnTriggered;

            // These transitions post the PopupIsOpened message.
            _machine.StopToRespins.Triggered += ToBusySpin;
            _machine.MakeRequestToStopRespins.Triggered += ToBusySpin;
            _machine.MakeRequestToEndRespins.Triggered += ToBusySpin;
        }

        private void ToBusySpin(Evtero.Events.Event e)
        {
            MachineEnvironment.EventAggregator.SendMessageAsync(new Plugin.Common.Slot.Events.SlotEvents.PopupIsOpened(), null);
        }

        private void ToMakeRequestOnTriggered(Evtero.Events.Event e)
        {
            _builder.StopRespinAnimation();
        }

        /// <summary>
        /// Must unsubscribe the same six handlers added in Initialize; skipped if Initialize never
        /// ran.
        /// </summary>
        public override void Unsubscribe()
        {
            if (_machine != null)
            {
                _machine.IdleToMakeRequest.Triggered -= ToMakeRequestOnTriggered;
                _machine.FreeSpinToMakeRequest.Triggered -= ToMakeRequestOnTriggered;
                _machine.GiftSpinToMakeRequest.Triggered -= ToMakeRequestOnTriggered;

                _machine.StopToRespins.Triggered -= ToBusySpin;
                _machine.MakeRequestToStopRespins.Triggered -= ToBusySpin;
                _machine.MakeRequestToEndRespins.Triggered -= ToBusySpin;
            }
        }
    }
}
