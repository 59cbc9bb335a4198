/*
 * Assembles the component set for slot 91. The constructor builds the footer and an extra-wild
 * component up front so that several hooks share the same instances. The extra-wild component gets
 * the footer, the action plan builder gets the extra-wild component, and the auto-spin listener
 * also gets the footer. Because both fields are set in the constructor, these hooks work in
 * whatever order the base builder calls them.
 */
using System.Collections.Generic;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.Scatter;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot91;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Factory.Components
{
    internal class Slot91Builder : CommonGameStateMachineBuilder
    {
        private Slot91FooterComponent _footer;
        private Slot91ExtraWildComponent _extraWildComponent;

        public Slot91Builder()
        {
            // Created here rather than in BuildFooterComponent. That way BuildFooterComponent
            // returns this same instance, and the extra-wild component and auto-spin listener also
            // receive it.
            _footer = new Slot91FooterComponent { IsMaxBetMode = true };
            _extraWildComponent = new Slot91ExtraWildComponent(_footer);
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            // Wild icons are IconDescr entries for index 2 and indices 17 to 20, each with 1 as
            // its second argument.
            return new DefaultGraphicsSlotParams
            {
                WildIcons = new List<IconDescr>
                {
                    new IconDescr(2, 1),
                    new IconDescr(17, 1), new IconDescr(18, 1), new IconDescr(19, 1), new IconDescr(20, 1)
                }
            };
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return _footer;
        }

        public override ProviderFactory BuildResponseProviderFactory()
        {
            return new Game91NetAPIProviderFactory();
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new StartSlotAnimationComponent("sound"));
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new Slot91ActionPlanBuilderComponent(_extraWildComponent));
        }

        /// <summary>
        /// Empty override with no base call, so no wild activator component is added for this slot.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {

        }

        protected override void BuildGameLogicComponentListener()
        {
            _components.Add(new Slot91AutoSpinGameLogicComponentListener(_footer));
        }

        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            yield return new FiveOAKRegularSpinComponent();
        }

        protected override void BuildBonusGameComponent()
        {
            _components.Add(new Slot91StartBonusComponent());
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            base.BuildExperienceAndEvenSendersComponents();
            // This is the same instance that BuildActionPlanBuilderComponent passed to the action
            // plan builder, so both work on one object.
            _components.Add(_extraWildComponent);
            // The first list holds only icon 2, which is also the first wild entry in
            // GetSlotParameters.
            _components.Add(new DefaultIconsDrawOrderComponent(new List<int> { 2 }, null));
        }
    }
}
