/*
 * Assembles slot 94 with cabaret-named footer, parameters, action plan builder and dancer
 * components. The auto-spin listener is created in BuildGameLogicComponentListener and kept in a
 * field. BuildExperienceAndEvenSendersComponents later hands that listener the ordinary dancers
 * component through SetDancer, so the listener hook must run first or that call finds a null
 * field. The mega and big win hooks are replaced with respin versions, and the anticipator hook
 * uses the reference anticipators activator.
 */
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.ReferenceAnticipators;
using Plugin.Common.Slot.Scatter;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot94;
using Plugin.Common.Slot.SlotEventSenders;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Factory.Components
{
    internal class Slot94Builder : CommonGameStateMachineBuilder
    {
        /// <summary>
        /// Assigned only in BuildGameLogicComponentListener and read in
        /// BuildExperienceAndEvenSendersComponents.
        /// </summary>
        private CabaretRougeAutoSpinGameLogicComponentListener _autoSpinGameLogicComponent;

        protected override void BuildWildActivatorComponent()
        {
            
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new SymbolIconModelComponent());
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new CabaretRougeSlotParams();
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new CabaretRougeFooterComponent();
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new CabaretRougeActionPlanBuilderComponent());
        }

        protected override void BuildIconEnumeratorComponent()
        {
            // Replaces the base enumerator with GameConfigIconEnumeratorComponent built on a
            // ShiftIconsConfigReelsPreparer.
            _components.Add(new GameConfigIconEnumeratorComponent(new Slot.ShiftIconsConfigReelsPreparer()));
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            base.BuildExperienceAndEvenSendersComponents();
            _components.Add(new WelcomeSoundComponent());
            _components.Add(new DefaultIconsDrawOrderComponent());
            _components.Add(new AlternativeFreeSpinsBgSoundComponent("sound", "stop_sound", "reels_spin_0"));
            _components.Add(new CabaretRougeStartGameRequestorComponent());
            _components.Add(new AnticipatorIconActivatorComponent(1));
            _components.Add(new CabaretRougeFreeSpinsDancersComponent());
            // Kept in a local so one instance is both added to the list and passed to the
            // listener.
            var ordinaryDancers = new CabaretRougeOrdinaryDancersComponent();
            _components.Add(ordinaryDancers);
            // Throws a NullReferenceException if BuildGameLogicComponentListener has not run yet,
            // since the field is assigned only there.
            _autoSpinGameLogicComponent.SetDancer(ordinaryDancers);
            _components.Add(new RandomSlotSoundsComponent());
        }

        protected override void BuildGameLogicComponentListener()
        {
            // Built from the builder's FooterComponent property and stored in the field so
            // BuildExperienceAndEvenSendersComponents can attach the dancers to it later.
            _autoSpinGameLogicComponent = new CabaretRougeAutoSpinGameLogicComponentListener(FooterComponent);
            _components.Add(_autoSpinGameLogicComponent);
        }

        protected override void BuildAnticipatorsActivatorComponent()
        {
            _components.Add(new ReferenceAnticipatorsActivatorComponent());
        }

        protected override void BuildEventSenders()
        {
            _components.Add(new FooterEventSenderComponent());
            _components.Add(new CabaretRougePopupEventSenderComponent());
        }

        /// <summary>
        /// Adds respin variants in place of the base components, without calling base.
        /// </summary>
        protected override void BuildMegaBigWinComponents()
        {
            _components.Add(new RespinMegaWinComponent());
            _components.Add(new RespinBigWinComponent());
        }
    }
}
