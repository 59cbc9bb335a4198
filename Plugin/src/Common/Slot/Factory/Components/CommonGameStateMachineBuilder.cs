using System.Collections.Generic;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.SlotEventSenders;

namespace Plugin.Common.Slot.Factory.Components
{
    /// <summary>
    /// Builder of the machines whose reels game runs the game state machine: the state machine
    /// does the spin requests, and the footer, listener, bonus and start animation follow it.
    /// </summary>
    public class CommonGameStateMachineBuilder : CommonComponentsBuilder
    {
        protected override FooterComponent BuildFooterComponent()
        {
            return new FooterWithGameStateMachine();
        }

        protected override void BuildGameLogicComponent()
        {
            _components.Add(new NewGameStateMachineComponent());
        }

        protected override void BuildGameLogicComponentListener()
        {
            _components.Add(new GameStateMachineLogicComponentListener(FooterComponent));
        }

        /// <summary>
        /// The start game requestor, experience and gift free spins popup, then the event senders.
        /// </summary>
        protected override void BuildExperienceAndEvenSendersComponents()
        {
            _components.Add(new StartGameRequestorComponent());
            _components.Add(new ExperienceComponent());
            _components.Add(new GiftFreeSpinsPopupComponent());
            BuildEventSenders();
        }

        protected virtual void BuildEventSenders()
        {
            _components.Add(new FooterEventSenderComponent());
            _components.Add(new PopupEventSenderComponent());
        }

        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            return BuildFeaturesComponent();
        }

        public virtual IEnumerable<FiveOAKFeatureComponent> BuildFeaturesComponent()
        {
            return base.BuildFiveOfAKindSpinComponents();
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new StartSlotStateMachineAnimationComponent());
        }

        protected override void BuildBonusGameComponent()
        {
            _components.Add(new StateMachineStartBonusComponent());
        }
    }
}
