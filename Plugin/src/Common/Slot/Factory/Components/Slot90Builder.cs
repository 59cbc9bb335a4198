/*
 * Configures the Mermaid-named slot by overriding CommonGameStateMachineBuilder hooks. Each hook
 * either returns a game-specific object (footer, response factory, slot parameters) or appends to
 * the shared _components list. Most slot-specific extras are added after the base
 * BuildExperienceAndEvenSendersComponents has filled its part of the list, with one inserted at
 * the front instead. The wild activator hook adds nothing.
 */
using System.Collections.Generic;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.Scatter;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot57;
using Plugin.Common.Slot.Slot.Slot90;
using Plugin.Common.Slot.Slot.Slot90.ResponseProviders;
using Plugin.Common.Slot.SlotEventSenders;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero;
using Slots.Common;

namespace Plugin.Common.Slot.Factory.Components
{
    internal class Slot90Builder : CommonGameStateMachineBuilder
    {
        /// <summary>
        /// IsMaxBetMode is set in the initializer, so the flag is already on when the footer is
        /// handed back to the caller.
        /// </summary>
        protected override FooterComponent BuildFooterComponent()
        {
            return new MermaidFantasyFooterComponent
            {
                IsMaxBetMode = true
            };
        }

        /// <summary>
        /// This override is empty and does not call the base, so no wild activator component is
        /// added for this slot.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {

        }

        public override ProviderFactory BuildResponseProviderFactory()
        {
            return new MermaidFantastyResponseFactory();
        }

        
        protected override void BuildReelEngineComponent()
        {
            _components.Add(new MermaidFantasyReelEngineComponent());
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new LongIcons.LongIconModelComponent());
        }

        protected override void BuildIconEnumeratorComponent()
        {
            _components.Add(new MermaidFantasyEnumeratorComponent());
        }

        /// <summary>
        /// This is an iterator method, so a new SixOfKindeComponent is created each time the
        /// sequence is enumerated, not when the method is called.
        /// </summary>
        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            yield return new SixOfKindeComponent();
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new MermaidFantasySlotParams();
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new MermaidFantasyActionPlanBuilderComponent());
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            base.BuildExperienceAndEvenSendersComponents();
            // Insert at index 0 puts this component ahead of everything already in _components,
            // including what the base call just added. The lines that follow append at the end
            // instead.
            _components.Insert(0, new MermaidFantasyConfiguredSpinedReelsComponent());
            // Built with an empty icon list and null as its second argument.
            _components.Add(new DefaultIconsDrawOrderComponent(new List<int>(), null));
            _components.Add(new MermaidFantasyWildsAnimationComponent());
            _components.Add(new RhombusSlotTouchHookComponent());
            _components.Add(new WelcomeSoundComponent());
        }
    }
}
