/*
 * Wires this game's respin animations into the respins state machine. Initialize reads the
 * LoadContext kept by Load, so Load must run first. It builds the builder from the game
 * environment, the scene and the parameters, passes it to SetAnimation, then hooks triggered
 * events: ordinary spin requests stop the respin animation, and respin steps send a PopupIsOpened
 * message. Unsubscribe detaches the same six handlers.
 */
using Evtero.Actions;
using Plugin.Common.Slot.RespinsSlot;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot100
{
    internal class JackAndBeanRespinsAnimationComponent : RespinsAnimationComponent
    {
        private readonly JackAndBeanSlotParams _parameters;
        private RespinsStateMachine<SpinResponse> _machine;
        private JackAndBeanRespinsAnimationBuilder _builder;

        public JackAndBeanRespinsAnimationComponent(JackAndBeanSlotParams parameters)
        {
            _parameters = parameters;
        }

        public override void Initialize()
        {
            _machine = LoadContext.GameEnvironment.GetGameStateMachine<RespinsStateMachine<SpinResponse>>();
            // The builder receives the action-plan builder, an animation context over the load
            // context, the feature animation on the scene, and a response parser that uses the
            // reel config; each of these shares the same parameters.
            _builder = new JackAndBeanRespinsAnimationBuilder(
                LoadContext.GameEnvironment.GetActionPlanBuilder<ReelsEngine.BaseGame.BaseActionPlanBuilder>(), 
                new RespinsAnimationContext(LoadContext), 
                new JackAndBeanRespinFeatureAnimation(LoadContext.Scene, _parameters),
                new JackAndBeanFeatureResponsParser(_parameters, LoadContext.GameEnvironment.ReelConfig),
                _parameters);
            
            SetAnimation(_machine, _builder);
            // Requests from idle, free spins and gift spins all call StopRespinAnimation on the
            // builder.
            _machine.IdleToMakeRequest.Triggered += ToMakeRequestOnTriggered;
            _machine.FreeSpinToMakeRequest.Triggered += ToMakeRequestOnTriggered;
            _machine.GiftSpinToMakeRequest.Triggered += ToMakeRequestOnTriggered;

            // All three reel-spinning respin steps share ToBusySpin, including
            // MakeRequestToEndRespins, so the last respin's stop also sends the message.
            _machine.StopToRespins.Triggered += ToBusySpin;
            _machine.MakeRequestToStopRespins.Triggered += ToBusySpin;
            _machine.MakeRequestToEndRespins.Triggered += ToBusySpin;
        }

        private void ToBusySpin(Evtero.Events.Event e)
        {
            // The message is sent with a null second argument, and the returned task is not
            // awaited.
            MachineEnvironment.EventAggregator.SendMessageAsync(new Plugin.Common.Slot.Events.SlotEvents.PopupIsOpened(), null);
        }

        private void ToMakeRequestOnTriggered(Evtero.Events.Event e)
        {
            _builder.StopRespinAnimation();
        }

        public override void Unsubscribe()
        {
            // Skipped when Initialize never ran, because _machine is set only there.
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
