/*
 * Builds a five-by-five expanding-wild slot with long icons that talks to the server through its
 * own response provider factory. Game72NetAPIProviderFactory registers a game-specific spin
 * response provider next to the standard start-game and scatter providers, and Slot72Builder
 * returns it from BuildResponseProviderFactory. The other overrides return the slot parameters, a
 * footer without lines and a MultiplierManager. They also add an N-ways action plan builder, a
 * rhombus reel engine, a start animation, an iPad transform, and icon-change and footer animation
 * components to _components. The footer animation is built from the builder's FooterComponent, so
 * the footer has to exist by the time that hook runs.
 */
using System.Collections.Generic;
using Evtero;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Factory;
using Plugin.Common.Slot.FreeSpinSoundComponents;
using Plugin.Common.Slot.ReelNetAPI;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot72;
using Plugin.Common.Slot.Renvatra.Anticipators;
using Plugin.VideoSlot;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.Plugin.Model;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.CentringSlotComponent;

namespace Plugin.Common.Slot.Factory.Components
{
    /// <summary>
    /// Each instance registers its providers in the constructor, so a fresh factory is complete as
    /// soon as it is constructed.
    /// </summary>
    class Game72NetAPIProviderFactory : ProviderFactory
    {
        public Game72NetAPIProviderFactory()
        {
            // Spin responses are handled by a game-specific provider, while start-game and scatter
            // responses use the shared providers.
            Register(new Game72SpinResponseProvider());
            Register(new StartGameResponseProvider());
            Register(new ScatterGameResponseProvider());
        }
    }

    public class Slot72Builder : CommonComponentsBuilder
    {
        protected override FooterComponent BuildFooterComponent()
        {
            return new Plugin.Common.Slot.Footer.FooterWithoutLinesComponent { IsMaxBetMode = true };
        }
        public override IGraphicsSlotParams GetSlotParameters()
        {
            // The two wild icon descriptors also appear in LongIcons, so the same icons are listed
            // both as wilds and as long icons.
            return new Slot72LongIconsSlotParams
                   {
                       SlotType = SlotType.ExpandingWild,
                       SlotRows = 5,
                       SlotColumns = 5,
                       OffSet = 5,
                       WildIcons = new List<IconDescr>
                                   {
                                       new IconDescr(2, 4),
                                       new IconDescr(11, 5)
                                   },
                       LongIcons = new List<IconDescr>
                                   {
                                       new IconDescr(2, 4),
                                       new IconDescr(11, 5),
                                       new IconDescr(12, 3),
                                       new IconDescr(13, 4),
                                       new IconDescr(14, 5),
                                   }
                   };
        }

        public override ProviderFactory BuildResponseProviderFactory()
        {
            // A new factory is returned on each call, and each one registers its own provider
            // instances.
            return new Game72NetAPIProviderFactory();
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, Slots.Common.Plugin.Model.StartGameResponse startGame, GameSession gameSession)
        {
            return new MultiplierManager(gameSubTypeId, startGame, gameSession, EventAggregator);
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            // The action plan builder is handed a list holding the single value 0.
            _components.Add(new Slot72NWaysActionPlanBuilderComponent(new List<int> { 0 }));
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new Slot72StartSlotAnimationComponent());
        }

        protected override void BuildReelEngineComponent()
        {
            // The rhombus reel engine takes the place of the base reel engine.
            _components.Add(new RhombusSlotReelEngineComponent());
        }
        /// <summary>
        /// Empty override: no wild activator component is added here.
        /// </summary>
        protected override void BuildWildActivatorComponent() { }

        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            yield return new FiveOAKMultiplierSpinComponent();
        }

        protected override void BuildIPadComponent(SlotsGame game)
        {
            // Added on every device, not just iPad, with a fixed offset of (-54, 0) and a scale of
            // 1.1 on both axes.
            _components.Add(new IPadComponent(new Vector2D(-54, 0), new Vector2D(1.1f, 1.1f)));
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            _components.Add(new Slot72IconChangeComponent());
            // Receives the builder's FooterComponent, so the footer must already be built before
            // this hook runs.
            _components.Add(new Slot72FooterAnimationComponent(FooterComponent));
        }
    }
}
