/*
 * Configures a three-row slot with long icons and a random wild feature, with its own response
 * provider factory and slot parameters. The factory registers a spin provider that turns listed
 * wild positions into 19 cells, a start provider that defers to the base, and the shared scatter
 * provider. Slot55Params rebuilds the reel strips in the start response from the static or
 * free-spin config. The wild hook wires a mammoth component, a hide-under-wild activator, a random
 * wild component that reads the mammoth's hide action through a lambda, and a shake component; ids
 * 2 and 19 are shared across these parts.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Slot.Slot55;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Plugin.Model;
using StartGameResponse = ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse;
using SpinGameResponse = Slots.Common.Plugin.Model.SpinGameResponse;
using StartGameResponseProvider = Plugin.Common.Slot.ReelNetAPI.StartGameResponseProvider;
using SpinResponseProvider = Plugin.Common.Slot.ReelNetAPI.SpinResponseProvider;
using ScatterGameResponseProvider = Plugin.Common.Slot.ReelNetAPI.ScatterGameResponseProvider;

namespace Plugin.Common.Slot.Factory.Components
{
    public class Slot55Builder : CommonComponentsBuilder
    {
        #region Overrides of CommonComponentsBuilder

        public override IGraphicsSlotParams GetSlotParameters()
        {
            // Icon 2 is both wild and long with second value 2, matching BaseWildEnumerator(2); 19
            // is wild only, with value 1, and is the id the spin provider writes and
            // RandomWildComponent receives.
            return new Slot55Params
                 {
                     WildIcons = new List<IconDescr>()
                                     {
                                         new IconDescr(2, 2),
                                         new IconDescr(19, 1)
                                     }, 
                     WildEnumerator = new BaseWildEnumerator(2),
                     LongIcons = new List<IconDescr>()
                                         {
                                             new IconDescr(2, 2)
                                         },
                     SlotRows = 3,
                     OffSet = 3
                 };
        }

        public override ProviderFactory BuildResponseProviderFactory()
        {
            return new Slot55ResponseProviderFactory();
        }

        #endregion

        #region Nested type: Slot55ResponseProviderFactory

        private class Slot55ResponseProviderFactory : ProviderFactory
        {
            public Slot55ResponseProviderFactory()
            {
                Register<SpinGameResponse, SpinResponse>(new Slot55SpinResponseProvider());
                // Through the alias, StartGameResponse here is the ReelsEngine type, so the model
                // start response is mapped to it.
                Register<Slots.Common.Plugin.Model.StartGameResponse, StartGameResponse>(
                    new Slot55StartResponseProvider());
                Register<ScatterMiniGameMessage, ScatterResponse>(
                    new ScatterGameResponseProvider());
            }
        }

        #endregion

        #region Nested type: Slot55SpinResponseProvider

        private class Slot55SpinResponseProvider : SpinResponseProvider
        {
            public override SpinResponse ConvertObject(SpinGameResponse response)
            {
                var spinResponse = base.ConvertObject(response);
                
                for (int i = 0; i < spinResponse.ViewReels.Count; i++)
                {
                    var wildInfo = response.spinResult.wildIconInfo;
                    // Without wildIconInfo nothing changes and the base conversion is returned as
                    // is.
                    if (wildInfo != null)
                    {
                        // The raw viewReels are indexed [row][column], so the first row's length
                        // is the column count used to split the flat wild ids.
                        var reelsCount = response.spinResult.viewReels[0].Count;
                        foreach (int wildId in wildInfo.wildIds)
                        {
                            // Flat ids run row by row: with 5 columns, id 7 gives column 7 % 5 = 2
                            // and row 7 / 5 = 1.
                            var colNum = wildId%reelsCount;
                            var rowNum = wildId/reelsCount;
                            // Cells already holding 2 keep it; any other cell becomes 19 both in
                            // the incoming response, indexed [row][column], which the caller's
                            // object therefore also shows, and in the converted ViewReels, indexed
                            // [column][row].
                            if (response.spinResult.viewReels[rowNum][colNum] != 2)
                            {

                                response.spinResult.viewReels[rowNum][colNum] = 19;
                                spinResponse.ViewReels[colNum][rowNum] = 19;
                            }
                                
                        }
                    }
                    
                }

                return spinResponse;
            }
        }

        #endregion

        #region Nested type: Slot55StartResponseProvider

        private class Slot55StartResponseProvider : StartGameResponseProvider
        {
            public override StartGameResponse ConvertObject(Slots.Common.Plugin.Model.StartGameResponse gameResponse)
            {
                // Returns the base conversion with no change.
                return base.ConvertObject(gameResponse);
            }
        }

        #endregion

        #region Nested type: Slot55Params

        private class Slot55Params : LongIconsSlotParams
        {
            public override void ValidateStartGameResponse(StartGameResponse gameResp, IGameConfig gameConfig)
            {
                // Base validation runs first; the SpinedReels list it leaves is then cleared and
                // rebuilt.
                base.ValidateStartGameResponse(gameResp, gameConfig);
                var spinedReels = gameConfig.StaticConfig.SpinedReels;
                // Any remaining free spins select the free-spin strips instead of the static ones.
                if (gameResp.SpinResponse.CurrentFreeSpins > 0)
                {
                    spinedReels = gameConfig.FreeSpinConfig.SpinedReels;
                }
                gameResp.SpinedReels.Clear();
                // Transposes the config: entry [i][j] is appended to SpinedReels[j], creating
                // lists as needed. Example: [[a, b], [c, d, e]] gives [[a, c], [b, d], [e]]. An
                // empty config leaves SpinedReels empty.
                for (int i = 0; i < spinedReels.Length; i++)
                {
                    for (int j = 0; j < spinedReels[i].Length; j++)
                    {
                        if (gameResp.SpinedReels.Count <= j)
                        {
                            gameResp.SpinedReels.Add(new List<int>());
                        }
                        gameResp.SpinedReels[j].Add(spinedReels[i][j]);
                    }
                }
            }
        }

        #endregion

        #region Overrides of CommonComponentsBuilder

        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            yield return new FiveOAKRegularSpinComponent();
        }

        protected override void BuildLineCountComponent()
        {
            _components.Add(new LineCountComponent(true));
        }

        #endregion

        protected override void BuildWildActivatorComponent()
        {
            // Kept in a local so the lambda below can capture it.
            var mammoth = new MammoothComponent("slot/mammoth.object");
            _components.Add(mammoth);
            _components.Add
                (
                    new CommonHideIconUnderWildActivatorComponent(5, new List<IconDescr>
                                                                         {
                                                                             new IconDescr(2, 2)
                                                                         })
                );
                
            // The lambda reads mammoth.HideAction each time it is invoked, not when this component
            // is built, so it sees the value the mammoth holds at that moment.
            _components.Add(new RandomWildComponent(19, () => mammoth.HideAction, 2));
            _components.Add(new ShakeSlotComponent());
        }
    }
}
