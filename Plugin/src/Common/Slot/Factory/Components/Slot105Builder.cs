/*
 * Assembles the component list for one slot game by overriding hooks of
 * CommonGameStateMachineBuilder. Each Build method appends its component to the shared _components
 * list. GetSlotParameters and BuildFeatureManager return objects instead of adding them. The
 * parameters object is made once in the constructor and returned on every call. The hooks swap in
 * a shift-icons reel preparer, reference anticipators and a game-specific action plan builder, and
 * the wild activator hook is left empty.
 */
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.ReferenceAnticipators;
using Plugin.Common.Slot.Scatter;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot105;
using Plugin.Common.Slot.Slot.Slot87;
using Plugin.Common.Slot.Slot.Slot89;
using Plugin.Common.Slot.Slot.Slot94;
using Plugin.Common.Slot.Slot.Slot97;
using Plugin.Common.Slot.Slot.Slot99;
using Plugin.Common.Slot.Footer;
using Plugin.VideoSlot;
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Factory.Components
{
    internal class Slot105Builder : CommonGameStateMachineBuilder
    {
        /// <summary>
        /// Created once in the constructor and never replaced, so every GetSlotParameters call
        /// returns the same instance.
        /// </summary>
        private readonly SymbolIconsSlotParams _parameters;

        public Slot105Builder()
        {
            _parameters = new TexasOilSlotParams();
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new Plugin.Common.Slot.Slot.FooterWithoutLinesComponent { IsMaxBetMode = true };
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return _parameters;
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new SymbolIconModelComponent());
        }

        /// <summary>
        /// Empty body, so this hook adds no wild activator component.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
        }

        protected override void BuildIconEnumeratorComponent()
        {
            _components.Add(new GameConfigIconEnumeratorComponent(new ShiftIconsConfigReelsPreparer()));
        }

        protected override void BuildAnticipatorsActivatorComponent()
        {
            _components.Add(new ReferenceAnticipatorsActivatorComponent());
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new StartSlotStateMachineAnimationComponent("sound", false));
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            // The action plan builder type is given as a generic argument rather than as an
            // instance.
            _components.Add(new BaseActionPlanBuilderComponent<TexasOilActionPlanBuilder>());
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, GameSession gameSession)
        {
            return new StaticLinesBetManager(gameSubTypeId, startGame, gameSession, EventAggregator);
        }

        protected override void BuildGameLogicComponentListener()
        {
            _components.Add(new TexasOilGameLogicComonentListener(FooterComponent));
        }

        /// <summary>
        /// This does not call the base implementation, so only these two components come from this
        /// hook. Insert(0, ...) puts the animation component ahead of every component already in
        /// the list, while the sound component goes to the end.
        /// </summary>
        protected override void BuildAdditionalComponents()
        {
            _components.Insert(0, new TexasOilSurpriseWildsAmimationComponent());
            _components.Add(new RandomSlotSoundsComponent(false));
        }
    }
}
