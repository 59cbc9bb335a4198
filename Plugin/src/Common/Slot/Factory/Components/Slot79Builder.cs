/*
 * Sets up a four-row N-ways slot with multipliers and Rhino-specific reels, icon enumeration,
 * action plans and drawing. BuildFeatureManager returns a MultiplierManager, and
 * BuildGameLogicComponent adds the matching multiplier state machine. Reference anticipators, a
 * start popup and a no-win-lines tooltip are also added. Its additional components go into
 * _components before the base ones, the reverse of builders that call the base first.
 */
using System.Collections.Generic;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Factory;
using Plugin.Common.Slot.NoWinLineTooltips;
using Plugin.Common.Slot.ReferenceAnticipators;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot79;
using Plugin.VideoSlot;
using ReelsEngine;
using Plugin.Common.Slot.Footer;
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Factory.Components
{
    class Slot79Builder : CommonGameStateMachineBuilder
    {
        protected override FooterComponent BuildFooterComponent()
        {
            return new Plugin.Common.Slot.Slot.FooterWithoutLinesComponent { IsMaxBetMode = true };
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            // A new parameter object on each call, with three single-height wild icons.
            return new NWaysGraphicsSlotParams
                            {
                                SlotType = SlotType.Regular,
                                SlotRows = 4,
                                WildIcons = new List<IconDescr>
                                            {
                                                new IconDescr(2, 1),
                                                new IconDescr(14, 1),
                                                new IconDescr(15, 1)
                                            }
                            };
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, GameSession gameSession)
        {
            return new MultiplierManager(gameSubTypeId, startGame, gameSession, EventAggregator);
        }

        /// <summary>
        /// Empty override: no wild activator component is added for this game.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
        }

        protected override void BuildAnticipatorsActivatorComponent()
        {
            _components.Add(new ReferenceAnticipatorsActivatorComponent());
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new StartSlotPopupComponent("default", "slot/popups/start-slot/scene.object"));
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            // Plugs the Rhino action plan builder into the generic component.
            _components.Add(new BaseActionPlanBuilderComponent<RhinoActionPlanBuilder>());
        }

        protected override void BuildGameLogicComponent()
        {
            _components.Add(new MultiplierStateMachineComponent());
        }

        protected override void BuildReelEngineComponent()
        {
            _components.Add(new RhinoReelEngineComponent());
        }

        protected override void BuildIconEnumeratorComponent()
        {
            _components.Add(new RhinoIconEnumeratorComponent());
        }

        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            yield return new FiveOAKMultiplierSpinComponent();
        }

        protected override void BuildAdditionalComponents()
        {
            // The draw-order component is given the Rhino and bonus icon sets from RhinoConstants.
            _components.Add(new RhinoDrawOrderComponent(RhinoConstants.RHINO_ICONS, RhinoConstants.BONUS_ICONS));
            _components.Add(new NoWinLinesTooltipComponent());
            _components.Add(new RhinoDynamicIconUpdateComponent());
            // Called last, so the base additional components follow the three Rhino ones in
            // _components.
            base.BuildAdditionalComponents();
        }
    }
}
