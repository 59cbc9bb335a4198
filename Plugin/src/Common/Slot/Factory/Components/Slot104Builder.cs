/*
 * Configures a respin slot game with expanding wilds. The constructor fills one
 * DiamondSantaSlotParameters object, and the same instance goes to the icon model, icon enumerator
 * and respin animation components. Its UpperIconsOrder list goes to the draw order component.
 * Respin handling is spread across several hooks: a respin state machine in the game logic hook;
 * the gift-spin recovery component, respin animation and respin background sound in the experience
 * hook; respin footer events; the respin five-of-a-kind component; and a respin auto-spin
 * listener. The footer and feature manager are replaced with a lines-free max-bet footer and a
 * static-lines bet manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.ReferenceAnticipators;
using Plugin.Common.Slot.RespinsSlot;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot102;
using Plugin.Common.Slot.Slot.Slot104;
using Plugin.Common.Slot.SlotEventSenders;
using Plugin.VideoSlot;
using ReelsEngine;
using Slots.Common;
using Slots.Common.Plugin.Model;
using RespinGiftSpinEventBufferComponent = Plugin.Common.Slot.RespinsSlot.EndGiftSpinToRespinRecoveryComponent;
using FooterComp = Plugin.Common.Slot.Footer.FooterComponent;

namespace Plugin.Common.Slot.Factory.Components
{
    internal class Slot104Builder : CommonGameStateMachineBuilder
    {
        /// <summary>
        /// Assigned once in the constructor, so every component that receives it shares one
        /// parameter object and sees the same values.
        /// </summary>
        private readonly DiamondSantaSlotParameters _parameters;

        public Slot104Builder()
        {
            // LowIcons comes from Enumerable.Range(5, 5), which gives the ids 5 through 9.
            // UpperIconsOrder holds its own copies of 200 and 1200, the same values set as
            // ExpandengWildIcon and ExpandengWildBigIcon, so changing those properties does not
            // update the list.
            _parameters = new DiamondSantaSlotParameters
            {
                SlotRows = 4,
                WildIcons = new List<IconDescr>
                {
                    new IconDescr(2, 1),
                    new IconDescr(12, 1)
                },

                ExpandedWildId = 12,
                ExpandengWildId = 2,
                ExpandengWildIcon = 200,
                ExpandengWildBigIcon = 1200,

                UpperIconsOrder = new List<int>{1, 2, 0, 200, 1200},
                LowIcons = Enumerable.Range(5, 5).ToList(),

                BigWildMask = 14,
                BonusIcons = new List<int>{0}
            };
        }

        protected override FooterComp BuildFooterComponent()
        {
            return new FooterWithoutLinesComponent { IsMaxBetMode = true };
        }

        protected override void BuildAnticipatorsActivatorComponent()
        {
            _components.Add(new ReferenceAnticipatorsActivatorComponent());
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return _parameters;
        }

        protected override void BuildWildActivatorComponent()
        {
            // nothing to do
        }

        protected override void BuildGameLogicComponent()
        {
            // Only the state machine is added here. The recovery component is added in
            // BuildExperienceAndEvenSendersComponents instead.
            _components.Add(new RespinStateMachineComponent());
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new DiamondSantaIconModelComponent(_parameters));
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new DiamondSantaActionPlanBuilderComponent());
        }

        protected override void BuildIconEnumeratorComponent()
        {
            _components.Add(new DiamondSantaIconEnumeratorComponent(_parameters));
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            base.BuildExperienceAndEvenSendersComponents();
            _components.Add(new CustomAnticipatorsReelSoundModelComponent());
            // RespinGiftSpinEventBufferComponent is a using alias, so the type added here is
            // EndGiftSpinToRespinRecoveryComponent.
            _components.Add(new RespinGiftSpinEventBufferComponent());
            _components.Add(new EnvironmentComponents.StickyIconComponent());
            _components.Add(new DiamondSantaRespinsAnimationComponent(_parameters));
            _components.Add(new UpperOrderedIconsDrawOrderComponent(_parameters.UpperIconsOrder));
            _components.Add(new RespinsFreeSpinsBgSoundComponent("play", "stop", new[] { "fs_bg_sound" }));
            _components.Add(new RandomSlotSoundsComponent(false));
        }

        protected override void BuildEventSenders()
        {
            _components.Add(new RespinFooterEventSenderComponent());
            _components.Add(new PopupEventSenderComponent());
        }

        protected override void BuildMegaBigWinComponents()
        {
            _components.Add(new CustomExtraWinComponent("slot/popups/bigwin/scene.object", "show",
                "slot/popups/megawin/scene.object", "show", 0.5f));
        }

        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            yield return new FiveOakRespinsComponent();
        }

        protected override void BuildGameLogicComponentListener()
        {
            // Needs FooterComponent from the base builder to be set before this hook runs.
            _components.Add(new RespinsAutoSpinLogicComponentListener(FooterComponent));
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new DiamondSantaStartSlotAnimationComponent());
        }

        public override Plugin.VideoSlot.GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, GameSession gameSession)
        {
            return new StaticLinesBetManager(gameSubTypeId, startGame, gameSession, EventAggregator);
        }
    }
}
