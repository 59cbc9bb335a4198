/*
 * Configures a slot game built around secret symbols. The constructor builds one
 * MoonlightSantaSlotParameters object together with its SecretToIcon mapping. That object is then
 * passed to the icon enumerator, the secret symbol animation, and the scatter and sticky icon
 * components. BuildExperienceAndEvenSendersComponents inserts the secret symbol animation directly
 * after the reel engine component instead of at the end of _components. For that position to hold,
 * a BaseReelEngineComponent must already be in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.ReferenceAnticipators;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot102;
using Plugin.VideoSlot;
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Factory.Components
{
    internal class Slot102Builder : CommonGameStateMachineBuilder
    {
        private readonly MoonlightSantaSlotParameters _parameters;

        public Slot102Builder()
        {
            // LowIcons comes from Enumerable.Range(4, 8), which gives the eight ids 4 through 11.
            _parameters = new MoonlightSantaSlotParameters
            {
                SlotRows = 4,

                SecretIconId = 13,
                SecretIconsEntry = 17,
                SecretIconsOffset = 15,
                SubstituteDelay = 300f,
                StickyIconId = 17,
                PlusOneIcons = new List<int> {14, 15, 30, 31},
                GoldSantaIcons = new List<int> {0, 14, 28, 30},
                UpperStaticIcons = new List<int> {16, 1, 15, 0, 14, 17},
                LowIcons = Enumerable.Range(4, 8).ToList(),
                BonusIcons = new List<int>{16}
            };
            // Maps a secret icon id to the icon shown in its place: 28, 29, 30 and 31 map to 0, 1,
            // 14 and 15. Any other id has SecretIconsOffset subtracted, so with the offset of 15,
            // id 17 becomes 2. The lambda reads the offset from _parameters each time it is
            // called, so a later change to the offset changes the mapping.
            _parameters.SecretToIcon = (x => {
                switch (x){
                    case 28: return 0;
                    case 29: return 1;
                    case 30: return 14;
                    case 31: return 15;
                    default: return x - _parameters.SecretIconsOffset;
                }
            });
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

        public override void BuildIconModelComponent()
        {
            _components.Add(new MoonlightSantaIconModelComponent());
        }

        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            yield return new FiveOAKRegularSpinComponent();
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new CustomBonusActionPlanBuilderComponent());
        }

        protected override void BuildIconEnumeratorComponent()
        {
            _components.Add(new MoonlightSantaIconEnumeratorComponent(_parameters));
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            base.BuildExperienceAndEvenSendersComponents();
            _components.Add(new WelcomeSoundComponent());
            _components.Add(new CustomAnticipatorsReelSoundModelComponent());
            // FindIndex returns the position of the first BaseReelEngineComponent, and adding 1
            // places the insert right after it. If there is none, FindIndex returns -1, the index
            // becomes 0, and the component goes to the front.
            var index = _components.FindIndex(x => x is BaseReelEngineComponent) + 1;
            _components.Insert(index, new SecretSymbolAnimationComponent(new SecretSymbolAnimationBuilder(_parameters), _parameters, FooterComponent));
            // Both scatter animations get the same FooterComponent, which must already exist at
            // this point.
            _components.Add(new MoonlightSantaScatterComponent(_parameters.PlusOneIcons, new MoonlightSantaScatterAnimation(FooterComponent, new PlusOneScatterAnimation(FooterComponent))));
            _components.Add(new MoonlightSantaStickyIconComponent(_parameters.GoldSantaIcons, new MoonlightSantaStickyIconAnimation(_parameters.StickyIconId)));
            _components.Add(new UpperOrderedIconsDrawOrderComponent(_parameters.UpperStaticIcons));
            _components.Add(new RandomSlotSoundsComponent(false));
            _components.Add(new MoonlightSantaCustomScatterSoundComponent());

        }

        protected override void BuildMegaBigWinComponents()
        {
            _components.Add(new CustomExtraWinComponent("slot/popups/bigwin/scene.object", "show",
                "slot/popups/megawin/scene.object", "show", 0.5f));
        }

    }
}
