/*
 * Configures a four-row expanding-wild slot with long icons and supplies its own response provider
 * factory. That factory registers a spin provider that, after the base conversion, rewrites cells
 * holding 15 in each view reel so they take the id of an adjacent listed long icon, plus the
 * shared start and scatter providers. Wild handling appends sticky and substitute wild components
 * after the base activator, and the scatter game uses the advanced component.
 */
using System.Collections.Generic;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.ReelNetAPI;
using Plugin.Common.Slot.Scatter;
using Plugin.Common.Slot.Slot;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Factory.Components
{
    public class Slot52Builder : CommonComponentsBuilder
    {

        public class Slot52SpinResponseProvider : SpinResponseProvider
        {
            public override SpinResponse ConvertObject(SpinGameResponse obj)
            {
                var spinResponse = base.ConvertObject(obj);

                // These are the LongIcons ids from GetSlotParameters minus 15; keep the two lists
                // in step so the fill-in below covers the same long icons.
                var lIds = new List<int> { 3, 4, 5, 6, 7, 13, 14, 16, 17, 18, 19, 25};

                // Each reel is edited through bufRoll, and the fixed indexes 0, 1 and 2 mean every
                // reel needs at least three entries.
                for (int _Cur = 0; _Cur < spinResponse.ViewReels.Count; _Cur++)
                {
                    var bufRoll = spinResponse.ViewReels[_Cur];
                    
                    // When rows 1 and 2 are both 15 under a listed icon in row 0, they are marked
                    // -15 so neither pass below overwrites them; they are set back to 15 at the
                    // end.
                    if (bufRoll[1] == 15 && bufRoll[2] == 15 && lIds.Contains(bufRoll[0]))
                    {
                        bufRoll[1] = -15;
                        bufRoll[2] = -15;
                    }

                    // Forward pass: a 15 at the index just before a listed icon takes that icon's
                    // id, one cell per match. Example: [15, 5, 15, 3] becomes [5, 5, 3, 3].
                    for (int _Row = 1; _Row < bufRoll.Count; _Row++)
                    {
                        if (bufRoll[_Row - 1] == 15 && lIds.Contains(bufRoll[_Row]))
                        {
                            bufRoll[_Row - 1] = bufRoll[_Row];
                        }
                    }
                    // Backward pass: a 15 at the index just after a listed icon takes that icon's
                    // id. Example: [4, 7, 7, 15] becomes [4, 7, 7, 7].
                    for (int _Row = bufRoll.Count - 2; _Row >= 0; _Row--)
                    {
                        if (bufRoll[_Row + 1] == 15 && lIds.Contains(bufRoll[_Row]))
                        {
                            bufRoll[_Row + 1] = bufRoll[_Row];
                        }
                    }

                    // Restores the protected pair, so those two cells end as 15.
                    if (bufRoll[1] == -15 && bufRoll[2] == -15)
                    {
                        bufRoll[1] = 15;
                        bufRoll[2] = 15;
                    }
                }
                return spinResponse;
            }
        }


        public class Slot52ResponseProviderFactory : ProviderFactory
        {
            public Slot52ResponseProviderFactory()
            {
                // Only the spin provider is game-specific; start and scatter messages go through
                // the shared providers.
                Register<SpinGameResponse, SpinResponse>(new Slot52SpinResponseProvider());
                Register<Slots.Common.Plugin.Model.StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(new StartGameResponseProvider());
                Register<ScatterMiniGameMessage, ScatterResponse>(new ScatterGameResponseProvider());
            }
        }


        public override IGraphicsSlotParams GetSlotParameters()
        {
            // Wild icons 13 and 14 also appear in LongIcons, and 15, which the spin provider fills
            // in and StickyWildComponent receives, is long but not wild.
            return new LongIconsSlotParams
                       {
                           SlotType = SlotType.ExpandingWild,
                           SlotRows = 4,
                           OffSet = 4,
                           WildIcons = new List<IconDescr>
                                           {
                                               new IconDescr(13, 2),
                                               new IconDescr(14, 2)
                                           },
                           WildEnumerator = new BaseWildEnumerator(2),
                           LongIcons = new List<IconDescr>
                                           {
                                               new IconDescr(3, 2),
                                               new IconDescr(4, 2),
                                               new IconDescr(5, 2),
                                               new IconDescr(6, 2),
                                               new IconDescr(7, 2),
                                               new IconDescr(13, 2),
                                               new IconDescr(14, 2),
                                               new IconDescr(15, 2),
                                               new IconDescr(16, 2),
                                               new IconDescr(17, 2),
                                               new IconDescr(18, 2),
                                               new IconDescr(19, 2),
                                               new IconDescr(25, 2)
                                           }
            };
        }


        protected override void BuildWildActivatorComponent()
        {
            base.BuildWildActivatorComponent();
            // The base activator runs first, then StickyWildComponent, given 15, and
            // SubstituteWildComponent are appended.
            _components.Add(new StickyWildComponent(15));
            _components.Add(new SubstituteWildComponent());
        }


        #region Overrides of CommonComponentsBuilder

        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            yield return new FiveOAKRegularSpinComponent();
        }
        #endregion

        public override ProviderFactory BuildResponseProviderFactory()
        {
            return new Slot52ResponseProviderFactory();
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new BaseActionPlanBuilderComponent<Slot52ActionPlanBuilder>());
        }

        protected override void BuildScatterGameComponent()
        {
            // Same scatter arguments as in Slot54Builder.
            _components.Add(new AdvancedScatterGameComponent(new ScatterType(true, 1), false, 0.35f));
        }
    }
}
