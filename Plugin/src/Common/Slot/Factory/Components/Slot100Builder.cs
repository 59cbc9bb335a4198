/*
 * Configures a respin slot game. The constructor fills one JackAndBeanSlotParams object with grid
 * size, icon ids and respin settings, and GetSlotParameters hands out that same object. The
 * overridden hooks append a respin state machine, a respin animation, a sticky icon and event
 * sender components to the shared _components collection. The respin animation component receives
 * the same parameter instance, so a value changed in the constructor reaches both. The footer and
 * feature manager are replaced with a lines-free footer in max-bet mode and a static-lines bet
 * manager.
 */
using System.Collections.Generic;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.ReferenceAnticipators;
using Plugin.Common.Slot.RespinsSlot;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot100;
using Plugin.Common.Slot.Slot.Slot102;
using Plugin.Common.Slot.SlotEventSenders;
using Plugin.VideoSlot;
using ReelsEngine;
using Slots.Common;

namespace Plugin.Common.Slot.Factory.Components
{
    internal class Slot100Builder : CommonGameStateMachineBuilder
    {
        /// <summary>
        /// Built once in the constructor and never reassigned, so GetSlotParameters and
        /// JackAndBeanRespinsAnimationComponent share one instance.
        /// </summary>
        private readonly JackAndBeanSlotParams _parameters;

        protected override Plugin.Common.Slot.Footer.FooterComponent BuildFooterComponent()
        {
            // IsMaxBetMode is set in the object initializer, so each call returns a new footer
            // that is already in max-bet mode.
            return new FooterWithoutLinesComponent { IsMaxBetMode = true };
        }

        public override Plugin.VideoSlot.GameFeatureManager BuildFeatureManager(int gameSubTypeId, Slots.Common.Plugin.Model.StartGameResponse startGame, Slots.Common.GameSession gameSession)
        {
            return new StaticLinesBetManager(gameSubTypeId, startGame, gameSession, EventAggregator);
        }

        public Slot100Builder()
        {
            _parameters = new JackAndBeanSlotParams
            {
                SlotColumns = 5,
                SlotRows = 4,
                LowIcons = new List<int>() { 9, 10, 11, 12, 13 },
                SuperSymbols = new List<Symbol> { new Symbol(1, 2, 1), new Symbol(3, 2, 1) },
                RespinIconId = 2,
                RespinAnimId = 21,  
                RespinEmptyWildId = 26,
                RespinWildId = 16,
                RespinStaticOffset = 5,
                
                BonusIcons = new List<int>(){6, 14, 15},
                WildIcons = new List<IconDescr>
                {
                    new IconDescr(0, 1),
                    new IconDescr(2, 1),
                    new IconDescr(17, 1),
                    new IconDescr(21, 1)
                }
            };
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return _parameters;
        }

        protected override void BuildEventSenders()
        {
            _components.Add(new RespinFooterEventSenderComponent());
            _components.Add(new PopupEventSenderComponent());
        }

        protected override void BuildGameLogicComponent()
        {
            // The three components are appended in this order: state machine first, then the
            // recovery component, then the respin animation.
            _components.Add(new RespinStateMachineComponent());
            _components.Add(new EndGiftSpinToRespinRecoveryComponent());
            _components.Add(new JackAndBeanRespinsAnimationComponent(_parameters));
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new CustomBonusActionPlanBuilderComponent());
        }

        protected override void BuildIconEnumeratorComponent()
        {
            _components.Add(new GameConfigIconEnumeratorComponent());
        }

        protected override void BuildAnticipatorsActivatorComponent()
        {
            _components.Add(new ReferenceAnticipatorsActivatorComponent());
        }

        protected override void BuildBonusGameComponent()
        {
            _components.Add(new JackAndBeanStartBonusComponent());
        }

        /// <summary>
        /// The empty body means this builder adds no wild activator from this hook.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
            //nothing to do
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new SymbolIconModelComponent());
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            // The base components come first, and the welcome sound, sticky icon and draw order
            // components are appended after them.
            base.BuildExperienceAndEvenSendersComponents();
            _components.Add(new WelcomeSoundComponent());
            _components.Add(new StickyIconComponent());
            // The icon ids in this list go to the draw order component exactly as written, so
            // editing the list changes which icons it orders.
            _components.Add(new UpperOrderedIconsDrawOrderComponent(new List<int> { 3, 1, 22, 23, 24, 25, 16, 17, 18, 19, 20, 21 }));
        }

        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            // Because this is an iterator, a new FiveOakRespinsComponent is created each time the
            // result is enumerated, not when the method is called.
            yield return new FiveOakRespinsComponent();
        }

        protected override void BuildGameLogicComponentListener()
        {
            // Uses FooterComponent from the base builder, so the footer must already exist when
            // this runs.
            _components.Add(new RespinsAutoSpinLogicComponentListener(FooterComponent));
        }
    }
}
