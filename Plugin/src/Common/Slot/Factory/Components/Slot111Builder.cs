/*
 * Assembles a three-row expanding-wild slot by overriding the hooks of CommonComponentsBuilder.
 * Most hooks append game-specific components to the shared _components list, and the rest return
 * the slot parameters, response provider factory, feature manager, footer or five-of-a-kind
 * sequence. The random voice component is created in the experience hook, kept in a field and then
 * handed to the action plan builder component, so that hook must run first for the action plan
 * builder to get a non-null reference. Several components are given the same FooterComponent
 * property.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.ReferenceAnticipators;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot111;
using Plugin.Common.Slot.Slot.Slot94;
using Plugin.VideoSlot;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.Plugin.Model;
using StartGameResponse = Slots.Common.Plugin.Model.StartGameResponse;

namespace Plugin.Common.Slot.Factory.Components
{
    internal class Slot111Builder : CommonComponentsBuilder
    {
        /// <summary>
        /// Null until BuildExperienceAndEvenSendersComponents assigns it;
        /// BuildActionPlanBuilderComponent passes whatever it holds at that moment.
        /// </summary>
        private RandomVoiceComponent _randomVoiceComponent;

        public override IGraphicsSlotParams GetSlotParameters()
        {
            // The 3 given to FullReelWildEnumerator matches SlotRows, and the wild activator reads
            // this WildIcons list back through GetSlotParameters.
            return new Slot111GraphicsSlotParams
                       {
                           SlotRows = 3, 
                           SlotType = SlotType.ExpandingWild,
                           WildEnumerator = new FullReelWildEnumerator(3),
                           WildIcons = new List<IconDescr>
                                           {
                                               new IconDescr(2, 1)
                                           }
                       };
        }

        public override ProviderFactory BuildResponseProviderFactory()
        {
            return new Game111NetAPIProviderFactory();
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new Slot111ActionPlanBuilderComponent(_randomVoiceComponent));
        }

        protected override void BuildBonusGameComponent()
        {
            _components.Add(new Slot111StartBonusComponent());
        }

        protected override void BuildIPadComponent(SlotsGame game)
        {
            _components.Add(new IPadComponent(new Vector2D(-57, 0f), new Vector2D(1.1f, 1.1f)));
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, GameSession gameSession)
        {
            return new StaticLinesBetManager(gameSubTypeId, startGame, gameSession, EventAggregator);
        }

        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            // Returns an empty sequence, so this game supplies no five-of-a-kind component.
            yield break;
        }

        protected override void BuildReelEngineComponent()
        {
            _components.Add(new Slot111ReelEngineComponent());
        }

        protected override void BuildAnticipatorsActivatorComponent()
        {
            _components.Add(new ReferenceAnticipatorsActivatorComponent());
        }

        protected override void BuildWildActivatorComponent()
        {
            // GetSlotParameters builds a new params object on every call, so this WildIcons list
            // is a new list with the same single entry, not the instance held by the slot
            // parameters.
            _components.Add(new Slot111WildActivatorComponent(5, GetSlotParameters().WildIcons, 1, new List<int> { 1, 2, 3, 4 }, FooterComponent));
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new Slot111FooterComponent { IsMaxBetMode = true };
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            base.BuildExperienceAndEvenSendersComponents();

            // The assignment inside Add both stores the component for the action plan builder and
            // registers it, after the senders the base call added.
            _components.Add(_randomVoiceComponent = new RandomVoiceComponent(9));
        }

        protected override void BuildGameLogicComponentListener()
        {
            _components.Add(new Slot111SpinGameLogicComponentListener(FooterComponent));
        }

        protected override void BuildAdditionalComponents()
        {
            // Base components go first, so the game-specific ones below follow them in _components
            // in the order written.
            base.BuildAdditionalComponents();
            _components.Add(new Slot111ProgressiveComponent());
            _components.Add(new Slot111FreeSpinsComponent(FooterComponent));
            _components.Add(new Slot111TooltipComponent());
            _components.Add(new Slot111RandomMultiplierComponent(FooterComponent));
            _components.Add(new DefaultIconsDrawOrderComponent(new List<int> { 18 }));
            _components.Add(new AnticipatorIconActivatorComponent(1));
        }
    }
}
