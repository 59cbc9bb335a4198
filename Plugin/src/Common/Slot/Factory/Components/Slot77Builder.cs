/*
 * Sets up a four-by-five slot whose wild icons also stack. GetSlotParameters stores the parameters
 * it builds in _parameters, and BuildReelEngineComponent reads the stacked icons from that field
 * to size the braking offset. GetSlotParameters therefore has to run before the reel engine hook.
 * The other overrides add the base icon model and experience components plus Jekyll's Jackpot icon
 * model, fast cash, welcome sound and draw-order components, a game-config icon enumerator and a
 * fixed iPad transform.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Factory;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot77;
using Plugin.VideoSlot;
using Slots.Common;
using Slots.Common.Plugin.Model;
using Plugin.Common.Slot.Footer;
using ReelsEngine;

namespace Plugin.Common.Slot.Factory.Components
{
    class Slot77Builder : CommonGameStateMachineBuilder
    {
        /// <summary>
        /// Null until GetSlotParameters runs; each call replaces it with a new object.
        /// </summary>
        private JekyllsJackpotGraphicsSlotParams _parameters;
        protected override FooterComponent BuildFooterComponent()
        {
            return new Plugin.Common.Slot.Slot.FooterWithoutLinesComponent { IsMaxBetMode = true };
        }
        protected override void BuildWildActivatorComponent() { }
        public override IGraphicsSlotParams GetSlotParameters()
        {
            // The same three icon codes appear as single wilds and as stacked icons.
            _parameters = new JekyllsJackpotGraphicsSlotParams
                          {
                              SlotRows = 4,
                              SlotColumns = 5,

                              WildIcons = new List<IconDescr>
                                          {
                                              new IconDescr(0x02, 1),
                                              new IconDescr(0x00, 1),
                                              new IconDescr(0x0D, 1)
                                          },
                              StackedIcons = new List<IconDescr>
                                             {
                                                 new IconDescr(0x02, 4),
                                                 new IconDescr(0x00, 4),
                                                 new IconDescr(0x0D, 4)
                                             }
                          };
            // Returns the object just stored, so the caller and _parameters point to the same
            // instance.
            return _parameters;
        }
        public override void BuildIconModelComponent()
        {
            // Keeps the base icon model and adds the game's own after it.
            base.BuildIconModelComponent();
            _components.Add(new JekyllsJackpotIconModelComponent());
        }

        protected override void BuildIconEnumeratorComponent()
        {
            // Icons are listed from the game config instead of the base enumerator.
            _components.Add(new GameConfigIconEnumeratorComponent());
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            // Base experience components come first, then fast cash, welcome sound and icon draw
            // order.
            base.BuildExperienceAndEvenSendersComponents();
            _components.Add(new JekyllsJackpotFastCashComponent());
            _components.Add(new WelcomeSoundComponent());
            _components.Add(new JekyllsJackpotIconsDrawOrderComponent());
        }

        public override GameFeatureManager BuildFeatureManager(
            int gameSubTypeId,
            StartGameResponse startGame,
            GameSession gameSession)
        {
            return new StaticLinesBetManager(gameSubTypeId, startGame, gameSession, EventAggregator);
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new JekyllsJackpotActionPlanBuilderComponent());
        }
        protected override void BuildReelEngineComponent()
        {
            // Takes the largest Length among the stacked icons; it throws if _parameters is still
            // null, which happens when GetSlotParameters has not run yet.
            _components.Add(new BrakingOffsetReelEngineComponent(_parameters.StackedIcons.Max(x => x.Length)));
        }

        protected override void BuildIPadComponent(SlotsGame game)
        {
            // Always added, with offset (-43, 5) and a scale of 1.085 on both axes.
            _components.Add(new IPadComponent(new Vector2D(-43, 5), new Vector2D(1.085f, 1.085f)));
        }
    }
}
