/*
 * Assembles a free-fall slot on CommonGameStateMachineBuilder and uses a multiplier feature
 * manager. It replaces the footer, icon model, game state machine, auto-spin listener, reel engine
 * and action plan builder with FreeFall or Slot61 variants. The experience hook does not call the
 * base version: it adds its own popup, requestor and experience components, then calls
 * BuildEventSenders. That method is also overridden here, so the senders come from this class. The
 * slot parameters are inherited, and no wild activator is added.
 */
using System.Collections.Generic;
using MinigameEngine;
using Evtero;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot57;
using Plugin.Common.Slot.Slot.Slot61;
using Plugin.Common.Slot.SlotEventSenders;
using Plugin.VideoSlot;
using Slots.Common;
using Slots.Common.Plugin.Model;
using StartSlotAnimationComponent = Plugin.Common.Slot.Slot.StartSlotAnimationComponent;

namespace Plugin.Common.Slot.Factory.Components
{
    public class Slot61Builder : CommonGameStateMachineBuilder
    {
        protected override FooterComponent BuildFooterComponent()
        {
            return new FreeFallFooterComponent() {IsMaxBetMode = true};
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new FreeFallIconModelComponent());
        }

        protected override void BuildGameLogicComponent()
        {
            _components.Add(new Slot61FreeFallGameStateMachineComponent());
        }

        protected override void BuildGameLogicComponentListener()
        {
            // Reads FooterComponent at the time this hook runs and passes it to the listener.
            _components.Add(new FreeFallAutoSpinGameLogicComponentListener(FooterComponent));
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, GameSession gameSession)
        {
            return new MultiplierManager(gameSubTypeId, startGame, gameSession, EventAggregator);
        }

        protected override void BuildReelEngineComponent()
        {
            _components.Add(new FreeFallReelEngineComponent());
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            // Passes true as the only constructor argument.
            _components.Add(new FreeFallActionPlanBuilderComponent(true));
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            // Builds a popup from a scene path instead of using the StartSlotAnimationComponent
            // alias imported above.
            _components.Add(new StartSlotPopupComponent("anim", "slot/popups/start-slot/scene.object"));
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            // There is no base call, so this hook adds only these four components, in this order,
            // followed by the senders below.
            _components.Add(new RespinRecoveryPopupComponent());
            _components.Add(new StartGameRequestorComponent());
            _components.Add(new ExperienceComponent());
            _components.Add(new GiftFreeSpinsPopupComponent());
            // Dispatches to the override below, which adds the free-fall footer sender and the
            // popup sender after the four components above.
            BuildEventSenders();
        }

        protected override void BuildEventSenders()
        {
            _components.Add(new FreeFallFooterEventSender());
            _components.Add(new PopupEventSenderComponent());
        }

        protected override void BuildIPadComponent(SlotsGame game)
        {
            // On any device that is not an iPad, nothing is added.
            if (game.DeviceScreen.IsIPad)
            {
                _components.Add(new IPadComponent(new Vector2D(-43f, 12f), new Vector2D(1.07f, 1.07f)));
            }
        }

        /// <summary>
        /// Left empty, so no wild activator is added.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
        }

        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            yield return new FiveOAKRegularSpinComponent();
        }
    }
}
