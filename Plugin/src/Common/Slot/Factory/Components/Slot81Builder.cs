/*
 * Configures another slot game on CommonGameStateMachineBuilder, supplying its parameters and
 * replacing the reel engine, event senders, iPad layout, start animation, big-win popups and
 * game-logic listener with game-specific ones. Unlike some sibling builders, its experience hook
 * calls the base first and then appends surprise wilds, a scatter selector, an icon draw-order
 * rule and an alternative free-spins sound. The wild activator hook adds nothing.
 */
namespace Plugin.Common.Slot.Factory.Components
{
    using System.Collections.Generic;
    using Plugin.Common.Slot.Components;
    using Plugin.Common.Slot.Slot;
    using Plugin.Common.Slot.Slot.Slot81;
    using Plugin.Common.Slot.SlotEventSenders;
    using ReelsEngine;
    using Slots.Common;
    internal class Slot81Builder : CommonGameStateMachineBuilder
    {
        protected override void BuildWildActivatorComponent()
        {
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new DragonChaseSlotsParams();
        }

        protected override void BuildReelEngineComponent()
        {
            _components.Add(new DragonChaseReelEngineComponent());
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            // Base goes first, so the components below follow everything it adds.
            base.BuildExperienceAndEvenSendersComponents();

            _components.Add(new DragonChaseSurpriseWildsComponent());
            _components.Add(new DragonChaseScatterGameSelectorComponent());
            // The two wild icon indices are given to the draw-order component, with null as its
            // second argument.
            _components.Add(new DefaultIconsDrawOrderComponent(new List<int>
            {
                DragonChaseConstats.ORDINARY_WILD_INDEX,
                DragonChaseConstats.TRANSFORMED_WILD_INDEX
            }, null));

            _components.Add(new AlternativeFreeSpinsBgSoundComponent("sound", "default", "one_dragon", "double_dragon"));
        }

        protected override void BuildEventSenders()
        {
            _components.Add(new DragonChaseFooterEventSenderCopmonent());
            _components.Add(new PopupEventSenderComponent());
        }

        /// <summary>
        /// The game argument is not used; offset and scale come from constants.
        /// </summary>
        protected override void BuildIPadComponent(SlotsGame game)
        {
            _components.Add(new IPadComponent(DragonChaseConstats.IPAD_OFFSET, DragonChaseConstats.IPAD_SCALE));
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new StartSlotPopupComponent("anim", "slot/popups/start-slot/scene.object"));
        }

        protected override void BuildMegaBigWinComponents()
        {
            // Big-win and mega-win popups use their own scene paths, each with the "show" name and
            // a shared 0.5f value.
            _components.Add(new CustomExtraWinComponent(
                "slot/popups/bigwin/scene.object", "show",
                "slot/popups/megawin/scene.object", "show",
                0.5f
            ));
        }

        protected override void BuildGameLogicComponentListener()
        {
            _components.Add(new DragonChaseAutoSpinsListener(FooterComponent));
        }
    }
}
