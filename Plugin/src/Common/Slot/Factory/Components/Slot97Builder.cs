/*
 * Configures slot 97, a Halloween-named game with four rows. It relies on a parameter object and a
 * free-spin state provider that the constructor creates once and every hook reuses. The provider
 * is passed to the footer, icon model, progress panel, free-spin panel and sticky wild component,
 * and is also added to _components, so all of them share one free-spin state. Wild icons, super
 * symbols, low icons and the orb, progress and sticky icons are read from _params, which
 * GetSlotParameters returns. Bonuses and panel components are tagged through WithId.
 */
using System.Collections.Generic;
using System.Linq;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.Scatter;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot97;
using Plugin.Common.Slot.SlotEventSenders;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Factory.Components
{
    internal class Slot97Builder : CommonGameStateMachineBuilder
    {
        /// <summary>
        /// Readonly and created in the constructor, so it exists before any build hook runs,
        /// whatever order the hooks are called in.
        /// </summary>
        private readonly HalloweenFreeSpinStateProvider _freeSpinStateProvider;
        private readonly HalloweenSlotParams _params;

        public Slot97Builder()
        {
            _freeSpinStateProvider = new HalloweenFreeSpinStateProvider();
            // Several hooks read these values: the icon model, both panels, the sticky wild
            // component and the draw order component.
            _params = new HalloweenSlotParams
            {
                SlotRows = 4,
                WildIcons = new List<ReelsEngine.IconDescr>
                {
                    new ReelsEngine.IconDescr(2, 1),
                    new ReelsEngine.IconDescr(3, 1),
                    new ReelsEngine.IconDescr(14, 4),
                    new ReelsEngine.IconDescr(15, 1),
                    new ReelsEngine.IconDescr(16, 1),
                    new ReelsEngine.IconDescr(17, 1)
                },
                SuperSymbols = new List<ReelsEngine.Symbol>
                {
                    new ReelsEngine.Symbol(4, 4, 1),
                    new ReelsEngine.Symbol(14, 4, 1)
                },
                LowIcons = new List<int> { 8, 9, 10, 11 },
                MagicOrbIcon = 12,
                ProgressIcon = 18,
                ProgressAdditionalIcon = 21,
                StickyWildIcon = 20
            };
        }

        protected override void BuildReelEngineComponent()
        {
            _components.Add(new HalloweenReelEngineComponent());
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new HalloweenFooterComponent(_freeSpinStateProvider)
            {
                IsMaxBetMode = true
            };
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            // Returns the same stored instance on each call, the one the other hooks read their
            // icons from.
            return _params;
        }

        protected override void BuildIconEnumeratorComponent()
        {
            _components.Add(new GameConfigIconEnumeratorComponent());
        }

        protected override void BuildWildActivatorComponent()
        {

        }

        protected override void BuildAnticipatorsActivatorComponent()
        {
            _components.Add(new HalloweenAnticipatorsActivatorComponent());
        }

        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            yield return new FiveOAKRegularSpinComponent();
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new BaseActionPlanBuilderComponent<HalloweenActionPlanBuilder>());
        }

        public override void BuildIconModelComponent()
        {
            // Skip(2) drops the first two wild entries, icons 2 and 3, so the icon model gets 14,
            // 15, 16 and 17.
            _components.Add(new HalloweenIconModelComponent(_params.WildIcons.Skip(2).ToList(), _params.SuperSymbols, _freeSpinStateProvider));
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            base.BuildExperienceAndEvenSendersComponents();
            // Added to the list as a component in its own right, in addition to being shared by
            // reference with the other components.
            _components.Add(_freeSpinStateProvider);
            _components.Add(new WelcomeSoundComponent());
            // Unlike the other slots, two trailing names follow the play and stop names.
            _components.Add(new AlternativeFreeSpinsBgSoundComponent("play", "stop", "sticky_pumpkin_fs", "magic_orb_fs"));
            // The scatter bonus is tagged with id 1.
            _components.Add(new FreeSpinsOrMinigameScatterComponent(new HalloweenScatterBonus(new HalloweenScatterScene(), EventAggregator).WithId(1)));
            // The progress bonus gets id 2 and the panel component gets id 1. The icon list holds
            // only ProgressIcon, while ProgressAdditionalIcon goes to the view.
            _components.Add(new HalloweenProgressPanelComponent(new HalloweenProgressPanel(new HalloweenProgressPanelView(EventAggregator, _params.ProgressAdditionalIcon),
                new List<int> { _params.ProgressIcon }), new HalloweenProgressBonus(EventAggregator).WithId(2), _freeSpinStateProvider).WithId(1));
            // Uses the same Skip(2) wild list as the icon model, rebuilt as a separate list here.
            // The bonus gets id 3 and the panel component gets id 2, and MagicOrbIcon is the only
            // icon in its list.
            _components.Add(new HalloweenFreeSpinPanelComponent(new HalloweenFreeSpinPanel(new HalloweenFreeSpinPanelView(new HalloweenFreeSpinWildActivator(_params.WildIcons.Skip(2).ToList(), _params.SuperSymbols), EventAggregator),
                new List<int>{ _params.MagicOrbIcon}), new HalloweenFreeSpinBonus(EventAggregator).WithId(3), _freeSpinStateProvider).WithId(2));
            // Receives StickyWildIcon, LowIcons 8 to 11 and the shared provider.
            _components.Add(new HalloweenStickyWildComponent(_params.StickyWildIcon, _params.LowIcons, _freeSpinStateProvider));
            // The draw order gets the sticky wild icon plus the ComplexIndex of each super symbol,
            // which gives two entries because SuperSymbols holds two.
            _components.Add(new HalloweenIconsDrawOrderComponent(_params.StickyWildIcon, _params.SuperSymbols.Select(x => x.ComplexIndex).ToList()));
            _components.Add(new RandomSlotSoundsComponent());
        }

        protected override void BuildEventSenders()
        {
            _components.Add(new FooterEventSenderComponent());
            _components.Add(new HalloweenPopupEventSenderComponent());
        }
    }
}
