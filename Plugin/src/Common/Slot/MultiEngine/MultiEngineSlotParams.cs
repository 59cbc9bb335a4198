/*
 * Describes a slot made of several reel engines. Subclasses fill Params (one entry per engine) and
 * ReelMappings inside the two abstract Define methods, which the constructor calls. Each Create
 * override builds one item per Params entry and stores the results in a Multi* collection. These
 * overrides return null, or the first line model, instead of one combined value, so callers must
 * read the Multi* properties afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using ReelsEngine;
using ReelsEngine.Lines;
using Evtero;
using Evtero.Scene;
using Plugin.Common.Slot.Common.LineModel;
using Evtero.Content;
using System.Collections.ObjectModel;


namespace Plugin.Common.Slot.MultiEngine
{
    abstract class MultiEngineSlotParams : DefaultGraphicsSlotParams
    {
        public ReadOnlyCollection<IReelsConfig> MultiReelConfigs { get; private set; }
        public ReadOnlyCollection<IIconEnumerator> MultIconEnumerators { get; private set; }
        public ReadOnlyCollection<ILineModel> MultiLineModels { get; protected set; }
        public readonly List<IGraphicsSlotParams> Params = new List<IGraphicsSlotParams>();
        public readonly List<MultiEngineReelMapping> ReelMappings = new List<MultiEngineReelMapping>();

        public MultiEngineSlotParams()
        {
            SlotColumns = -1;
            SlotRows = -1;
            // The abstract Define methods are called from this constructor, so a subclass's
            // overrides run before that subclass's own constructor body.
            Initiliaze();
        }

        private void Initiliaze()
        {
            DefineSlotParams();
            DefineMapReels();
        }

        protected abstract void DefineSlotParams();
        
        protected abstract void DefineMapReels();

        public override IReelsConfig CreateReelConfig(SceneObject so)
        {
            var multiConfigs = new List<IReelsConfig>(Params.Count);
            for(int i = 0; i < Params.Count; i++)
            {
                var p = Params[i];
                // Scene objects are found by name with the engine index as a suffix, for example
                // icons_holder_0, slot_start_0 and slot_end_0 for engine 0.
                var iconHolder = so.BFSearch<SceneObject>($"icons_holder_{i}");

                SceneObjectModel slotStartModel = iconHolder.BFSearch<SceneObject>($"slot_start_{i}").Model;
                SceneObjectModel slotEndModel = iconHolder.BFSearch<SceneObject>($"slot_end_{i}").Model;

                // The symbol width is the distance between the start and end markers divided by
                // the number of column gaps: start X 100, end X 500 and 5 columns give 400 / 4 =
                // 100. With one column there is no gap, so the end marker's own width is used and
                // a division by zero is avoided.
                var x = p.SlotColumns == 1 ?
                    slotEndModel.Size.Width :
                    (float) (slotEndModel.Position.X - slotStartModel.Position.X) / (p.SlotColumns - 1);

                var y = p.SlotRows == 1 ?
                    slotEndModel.Size.Height :
                    (float) (slotEndModel.Position.Y - slotStartModel.Position.Y) / (p.SlotRows - 1);

                var symbolSize = new Vector2D(x, y);
                var reelsConfig = CreateReelsConfig(i, iconHolder, symbolSize, p);

                // The reels are shifted up by one fewer than the tallest super symbol's height,
                // counted in symbol heights: a tallest height of 3 with a symbol height of 100
                // gives an offset Y of −200.
                if (SuperSymbols != null && SuperSymbols.Count > 0)
                {
                    var symbol = SuperSymbols.Max(s => s.Height) - 1;
                    reelsConfig.Offset = new Vector2D(0, (-reelsConfig.SymbolSize.Y) * symbol);
                }

                multiConfigs.Add(reelsConfig);
            }

            MultiReelConfigs = new ReadOnlyCollection<IReelsConfig>(multiConfigs);

            // The per-engine configs are read from MultiReelConfigs, so the return value is null.
            return null;
        }

        protected abstract Size ViewReelsSize
        {
            get;
        }

        protected virtual DefaultReelsConfig CreateReelsConfig(int engineIndex, SceneObject iconHolder, Vector2D symbolSize, IGraphicsSlotParams currentParams)
        {
            return new DefaultReelsConfig(new Vector2D(iconHolder.Model.Position),
                new Vector2D(symbolSize.X * currentParams.SlotColumns, symbolSize.Y * currentParams.SlotRows),
                symbolSize,
                currentParams.SlotColumns, currentParams.SlotRows);
        }

        public override IIconEnumerator CreateIconEnumerator()
        {
            // Each engine gets an enumerator sized by its own columns and rows, and the results
            // are kept in MultIconEnumerators.
            var enumerators = new List<IIconEnumerator>(Params.Count);
            for(int i = 0; i < Params.Count; i++)
            {
                var enumerator = CreateIconEnumerator(i, Params[i].SlotColumns, Params[i].SlotRows);
                enumerators.Add(enumerator);
            }

            MultIconEnumerators = new ReadOnlyCollection<IIconEnumerator>(enumerators);

            return null;
        }

        private IIconEnumerator CreateIconEnumerator(int engineIndex, int slotColumns, int slotRows)
        {
            return new DefaultIconEnumerator(slotColumns, slotRows);
        }

        public override ILineModel CreateLineModel(SceneObject scene, IContentManager contentManager)
        {
            // The provider creates one line model per engine and is also stored in
            // _lineModelProvider.
            var provider = new MultiLineProvider(Params.Count);
            _lineModelProvider = provider;

            provider.Create(scene, contentManager, ResourceConvention);

            MultiLineModels = provider.LineModels;

            // Engine 0's model is returned as the single result, and every engine's model stays
            // available in MultiLineModels.
            return MultiLineModels[0];
        }
    }
}
