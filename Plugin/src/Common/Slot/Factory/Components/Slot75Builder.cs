/*
 * Sets up a slot with super symbols, three wild icons and re-spins. The overrides supply a re-spin
 * footer, the parameters, Wild Queens icon model, action plan and reel engine components, a
 * welcome sound and a component that restores re-spins on start. The wild activator hook is empty;
 * wild icon changes are handled by a component added with the action plan builder.
 */
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Factory;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot75;
using ReelsEngine;
using System.Collections.Generic;
using Plugin.Common.Slot.Footer;

namespace Plugin.Common.Slot.Factory.Components
{
    class Slot75Builder : CommonComponentsBuilder
    {
        protected override FooterComponent BuildFooterComponent()
        {
            // The re-spin footer is constructed with 10, and max bet mode is switched on.
            return new FooterComponentWithReSpin(10) { IsMaxBetMode = true };
        }
        public override IGraphicsSlotParams GetSlotParameters()
        {
            // A new parameter object is returned on each call; it sets SuperSymbols and WildIcons
            // but leaves rows and columns to the class's own values.
            return new WildQueensGraphicsSlotParams
                   {
                       SuperSymbols = new List<Symbol>
                                      {
                                          new Symbol(5, 2, 1),
                                          new Symbol(6, 2, 1),
                                          new Symbol(7, 2, 1),
                                          new Symbol(8, 2, 1),
                                      },
                       WildIcons = new List<IconDescr>
                                   {
                                       new IconDescr(2, 1),
                                       new IconDescr(3, 1),
                                       new IconDescr(4, 1)
                                   }
                   };
        }

        /// <summary>
        /// Empty on purpose in effect: no wild activator is added, while wild icon changes come
        /// from the component added in BuildActionPlanBuilderComponent.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new WildQueensIconModelComponent());
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            // The action plan builder goes first, then the wild icon change component, which sets
            // their order in _components.
            _components.Add(new WildQueensActionPlanBuilderComponent());
            _components.Add(new WildQueensWildIconsChanegesComponent());
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            _components.Add(new WelcomeSoundComponent());
            // Together with the re-spin footer, this lets re-spins that were left open carry on
            // through the start-game request.
            _components.Add(new RestoreRespinsStartGameRequestorComponent());
        }

        protected override void BuildReelEngineComponent()
        {
            _components.Add(new WildQueensReelEngineComponent());
        }
    }
}
