/*
 * Configures a four-row slot with two super symbols and two scatters, building its parameters once
 * in the constructor and reusing them across hooks. Most hooks append game-specific components to
 * the shared _components list. BuildAdditionalComponents also derives a draw-order queue from the
 * same parameters through GetIconsDrawOrdewQueue, so changes to super, high or scatter icons carry
 * into the draw order. The total-win animation component is created with the footer and added to
 * the list later, so the footer hook must run before BuildAdditionalComponents.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.ReferenceAnticipators;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot102;
using Plugin.Common.Slot.Slot.Slot109;
using Plugin.Common.Slot.Slot.Slot87;
using Plugin.Common.Slot.Slot.Slot89;
using Plugin.Common.Slot.Slot.Slot94;
using Plugin.VideoSlot;
using ReelsEngine;
using Slots.Common;
using Slots.Common.Plugin.Model;
using Plugin.Common.Slot.Footer;

namespace Plugin.Common.Slot.Factory.Components
{
    internal class Slot109Builder : CommonGameStateMachineBuilder
    {
        /// <summary>
        /// Readonly and built in the constructor, so GetSlotParameters and the draw-order queue
        /// always read the same object.
        /// </summary>
        private readonly Slot109SlotParameters _parameters;
        private TotalWinAnimationComponent _totalWinAnimationComponent;

        public Slot109Builder()
        {
            // LowIcons comes from Enumerable.Range(6, 7), which yields the seven values 6 through
            // 12.
            _parameters = new Slot109SlotParameters
            {
                SlotRows = 4,
                SuperSymbols = new List<Symbol>()
                {
                    new Symbol(2, 4, 1),
                    new Symbol(14, 4, 1)
                },
                WildIcons = new List<IconDescr>()
                {
                    new IconDescr(2, 4),
                    new IconDescr(14, 4)
                },
                LowIcons = Enumerable.Range(6, 7).ToList(),
                HighIcons = new List<int>() {3, 4, 5},
                ScatterIcons = new List<IconDescr>() { new IconDescr(1, 1),  new IconDescr(13, 1)}
            };
        }

        protected override FooterComponent BuildFooterComponent()
        {
            _totalWinAnimationComponent = new TotalWinAnimationComponent();
            return new FooterWithTotalWinComponent(_totalWinAnimationComponent) { IsMaxBetMode = true };
        }

        protected override void BuildAnticipatorsActivatorComponent()
        {
            _components.Add(new ReferenceAnticipatorsActivatorComponent());
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return _parameters;
        }

        /// <summary>
        /// Empty body, so this hook adds no wild activator component.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new Slot109IconModelComponent());
        }

        protected override void BuildGameLogicComponent()
        {
            _components.Add(new Slot109GameStateMachineComponent());
        }

        protected override void BuildIconEnumeratorComponent()
        {
            _components.Add(new GameConfigIconEnumeratorComponent());
        }

        protected override void BuildAdditionalComponents()
        {
            base.BuildAdditionalComponents();
            // Inserted at index 0, ahead of the base components just added.
            _components.Insert(0, new Slot109TightenComponent());
            _components.Add(new CustomAnticipatorsReelSoundModelComponent());
            _components.Add(new StickyIconComponent());
            // HighIcons is passed both on its own and as part of the queue built below.
            _components.Add(new Slot109UpperOrderedIconsDrawOrderComponent(_parameters.HighIcons, GetIconsDrawOrdewQueue()));
            _components.Add(new RandomSlotSoundsComponent(false));
            _components.Add(new AlternativeFreeSpinsBgSoundComponent("sound", "stop_sound", new []{"reels_spin_0" } ));
            _components.Add(new AdditionalFreeSpinsBgComponent());
            // Null here unless BuildFooterComponent has already run.
            _components.Add(_totalWinAnimationComponent);
        }

        /// <summary>
        /// Builds the queue in this order: the ComplexIndex of each super symbol, the high icons 3,
        /// 4 and 5, the IconIndex of each scatter descriptor, then 15. With the current parameters
        /// that gives two super entries, three high icons, two scatter entries and 15, eight values
        /// in all.
        /// </summary>
        private List<int> GetIconsDrawOrdewQueue()
        {
            var result = new List<int>();
	    var superSymbols = new List<int> (_parameters.SuperSymbols.Select(x => x.ComplexIndex));
	    var scatterSymbols = new List<int> (_parameters.ScatterIcons.Select(v => v.IconIndex));
	    var blankSymbols = 15;
            result.AddRange(superSymbols);
            result.AddRange(_parameters.HighIcons);
            result.AddRange(scatterSymbols);
            result.Add(blankSymbols);
            return result;
        }

        /// <summary>
        /// Yields nothing, so no five-of-a-kind components are produced.
        /// </summary>
        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            yield break;
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new StartSlotStateMachineAnimationComponent("sound", false));
        }

        protected override void BuildIPadComponent(SlotsGame game)
        {
            _components.Add(new IPadComponent(new Vector2D(-50, 5), new Vector2D(1.09f, 1.09f)));
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, GameSession gameSession)
        {
            return new StaticLinesBetManager(gameSubTypeId, startGame, gameSession, EventAggregator);
        }
    }
}
