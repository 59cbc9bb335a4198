/*
 * Sets up a four-row expanding-wild slot with sticky wilds, re-spins and a princess feature. Two
 * fields keep the princess and line animation components so the action plan builder and the
 * component list use the same instances. A delegate field is passed by ref to the sticky wild
 * component and then handed to the wild activator. A StaticLinesBetManager, a re-spin footer and
 * custom big/mega win popups finish the setup.
 */
using System.Collections.Generic;
using Evtero;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Factory;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot74;
using Plugin.VideoSlot;
using ReelsEngine;
using Slots.Common;
using Slots.Common.Plugin.Model;
using Plugin.Common.Slot.Footer;

namespace Plugin.Common.Slot.Factory.Components
{
    class Slot74Builder : CommonComponentsBuilder
    {
        /// <summary>
        /// Starts as null and is only set if Slot74StickyWildComponent assigns it through the ref
        /// parameter.
        /// </summary>
        private System.Action<int> _OnWildAnimEnded;
        private Slot74PrincessComponent _princessComponent = new Slot74PrincessComponent();
        private Slot74LineAnimationComponent _lineAnimationComponent = new Slot74LineAnimationComponent();
        protected override FooterComponent BuildFooterComponent()
        {
            // The re-spin footer is later passed to Slot74ReSpinAnimationComponent through
            // FooterComponent.
            return new FooterComponentWithReSpin { IsMaxBetMode = true };
        }
        public override IGraphicsSlotParams GetSlotParameters()
        {
            // Reel 2 is listed in ExpandedWilds, and FullReelWildEnumerator is built with 4,
            // matching SlotRows.
            return new LongIconsSlotParams
                   {
                       SlotType = SlotType.ExpandingWild,
                       SlotRows = 4,
                       OffSet = 4,
                       WildEnumerator = new FullReelWildEnumerator(4),
                       ExpandedWilds = new List<int> {2},
                       LongIcons = new List<IconDescr>
                                   {
                                       new IconDescr(12, 4),
                                   },
                       WildIcons = new List<IconDescr>
                                   {
                                       new IconDescr(2, 4),
                                   }
                   };
        }

        protected override System.Collections.Generic.IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            yield return new Slot74FiveOAKRegularSpinComponent();
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new FadeReSpinStartSlotAnimationComponent("anim", true));
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new Slot74ActionPlanBuilderComponent(_princessComponent, _lineAnimationComponent));
        }

        protected override void BuildIPadComponent(SlotsGame game)
        {
            // Unlike builders that always add it, this one adds the iPad component only on an
            // iPad, so other devices get no transform component at all.
            if (game.DeviceScreen.IsIPad)
                _components.Add(new IPadComponent(new Vector2D(-59, 0), new Vector2D(1.1f, 1.1f)));
        }

        protected override void BuildMegaBigWinComponents()
        {
            // Takes the big win popup path with its "show" animation, the mega win popup path with
            // its "anim" animation, and a float value.
            _components.Add(new CustomExtraWinComponent("slot/popups/bigwin/scene.object", "show", "slot/popups/megawin/scene.object", "anim", 0.5f));
        }
        protected override void BuildWildActivatorComponent()
        {
            // The field goes in by ref, so the sticky wild constructor can assign it; that is why
            // this component has to be created before the activator below.
            _components.Add(new Slot74StickyWildComponent(new List<int>
                                                          {
                                                              2,
                                                              12
                                                          },
                                                          ref _OnWildAnimEnded));
            // Receives the delegate's value after the sticky wild constructor returns; with the
            // two lines swapped it would get the field's initial null. GetSlotParameters builds a
            // new object here, so WildIcons is a new list holding IconDescr(2, 4).
            _components.Add(new Slot74WildActivatorComponent(5, GetSlotParameters().WildIcons, 1, new List<int> {1, 2, 3}, _OnWildAnimEnded));
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, GameSession gameSession)
        {
            return new StaticLinesBetManager(gameSubTypeId, startGame, gameSession, EventAggregator);
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            _components.Add(_princessComponent);
            _components.Add(_lineAnimationComponent);
            // Shares the builder's re-spin footer so the re-spin animation can act on it.
            _components.Add(new Slot74ReSpinAnimationComponent(FooterComponent));
        }
    }
}
