/*
 * Configures a slot game whose parameter type is JekyllsJackpotGraphicsSlotParams, used here under
 * the alias SlotsParams. The constructor sets the grid size, wild icons, stacked icons and bonus
 * icon, and the object stays the same for the builder's lifetime. The reel engine hook derives its
 * braking offset from the stacked icon lengths, so editing StackedIcons also changes the value
 * given to the reel engine. Other hooks append fast cash, sound and draw order components, and
 * replace the footer and feature manager with a lines-free max-bet footer and a static-lines bet
 * manager.
 */
using System.Collections.Generic;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.ReferenceAnticipators;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot103;
using Plugin.Common.Slot.Slot.Slot77;
using Plugin.Common.Slot.Slot.Slot102;
using Plugin.Common.Slot.Footer;
using Plugin.VideoSlot;
using ReelsEngine;
using Slots.Common;
using Slots.Common.Plugin.Model;
using SlotsParams = Plugin.Common.Slot.Slot.Slot77.JekyllsJackpotGraphicsSlotParams;
using System.Linq;

namespace Plugin.Common.Slot.Factory.Components
{
    internal class Slot103Builder : CommonGameStateMachineBuilder
    {
        private readonly SlotsParams _parameters;

        public Slot103Builder()
        {
            // The three StackedIcons entries use the same ids as WildIcons. The largest Length
            // among them is the value BuildReelEngineComponent passes to the reel engine.
            _parameters = new SlotsParams
            {
                SlotRows = 4,
                SlotColumns = 5,
                WildIcons = new List<IconDescr>
                {
                    new IconDescr(2, 1),
                    new IconDescr(0, 1),
                    new IconDescr(13, 1)
                },
                StackedIcons = new List<IconDescr>()
                {

                    new IconDescr(2, 4),
                    new IconDescr(0, 4),
                    new IconDescr(13, 4)
                },
                BonusIcons = new List<int>{14}
            };
        }

        protected override Plugin.Common.Slot.Footer.FooterComponent BuildFooterComponent()
        {
            return new Plugin.Common.Slot.Slot.FooterWithoutLinesComponent { IsMaxBetMode = true };
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return _parameters;
        }

        /// <summary>
        /// Empty override, so no wild activator is added from this hook.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
            // nothing to do
        }

        protected override void BuildAnticipatorsActivatorComponent()
        {
            _components.Add(new ReferenceAnticipatorsActivatorComponent());
        }
        
        public override void BuildIconModelComponent()
        {
            _components.Add(new JekyllsJackpotIconModelComponent());
        }

        protected override void BuildIconEnumeratorComponent()
        {
            _components.Add(new GameConfigIconEnumeratorComponent());
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            base.BuildExperienceAndEvenSendersComponents();
            // The base components come first, and the fast cash component is appended ahead of the
            // sound and draw order components.
            _components.Add(new JekyllsJackpotFastCashComponent());
            _components.Add(new WelcomeSoundComponent());
            _components.Add(new CustomAnticipatorsReelSoundModelComponent());
            _components.Add(new RandomSlotSoundsComponent(false));
            _components.Add(new JekyllsJackpotIconsDrawOrderComponent());
        }

        public override Plugin.VideoSlot.GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, GameSession gameSession)
        {
            return new StaticLinesBetManager(gameSubTypeId, startGame, gameSession, EventAggregator);
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new JekyllsSantaJackpotActionPlanBuilderComponent());
        }

        protected override void BuildReelEngineComponent()
        {
            // Max over the three stacked lengths gives 4 here. Max throws on an empty sequence, so
            // StackedIcons must keep at least one entry.
            _components.Add(new BrakingOffsetReelEngineComponent(_parameters.StackedIcons.Max(x => x.Length)));
        }

        protected override void BuildMegaBigWinComponents()
        {
            _components.Add(new CustomExtraWinComponent("slot/popups/bigwin/scene.object", "show",
                "slot/popups/megawin/scene.object", "show", 0.5f));
        }

        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            // Because this is an iterator, a new FiveOAKRegularSpinComponent is made each time the
            // sequence is enumerated.
            yield return new FiveOAKRegularSpinComponent();
        }
    }
}
