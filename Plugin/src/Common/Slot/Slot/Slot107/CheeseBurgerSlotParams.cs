/*
 * Describes the reel layout: three one-row engines of three columns each and a 3x3 animation
 * engine, all mapped into one 3x3 view. DefineMapReels places the small engines in rows 0, 1 and 2
 * of the view and gives the last engine the whole grid. Every engine shares one line model, and
 * the engines other than the animation engine get taller symbol cells.
 */
using System.Collections.ObjectModel;
using Evtero;
using Evtero.Scene;
using Plugin.Common.Slot.Common.LineModel;
using Plugin.Common.Slot.MultiEngine;
using ReelsEngine;
using ReelsEngine.Lines;

namespace Plugin.Common.Slot.Slot.Slot107
{
    internal class CheeseBurgerSlotParams : MultiEngineSlotParams
    {
        public CheeseBurgerSlotParams()
        {
            ResourceConvention = new SeparatedResourceNameConvention();
        }

        protected override void DefineSlotParams()
        {
            // List position is the engine index, so the fourth entry is the engine at
            // AnimEngineIndex 3.
            Params.Add(new DefaultGraphicsSlotParams
            {
                SlotColumns = 3,
                SlotRows = 1
            });

            Params.Add(new DefaultGraphicsSlotParams
            {
                SlotColumns = 3,
                SlotRows = 1
            });

            Params.Add(new DefaultGraphicsSlotParams
            {
                SlotColumns = 3,
                SlotRows = 1
            });

            Params.Add(new DefaultGraphicsSlotParams
            {
                SlotColumns = 3,
                SlotRows = 3
            });
        }

        protected override void DefineMapReels()
        {
            // Engine 0 takes the top row of the 3x3 view, and the next two mappings put engines 1
            // and 2 in the rows below it.
            ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(0, 0, 3, 1), ViewReelsSize, new WinLinesMapping(41, 0)));
            ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(0, 1, 3, 1), ViewReelsSize, new WinLinesMapping(41, 0)));
            ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(0, 2, 3, 1), ViewReelsSize, new WinLinesMapping(41, 0)));
            ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(0, 0, 3, 3), ViewReelsSize, new WinLinesMapping(0, 40)));
        }

        protected override Size ViewReelsSize => new Size(3, 3);

        public override ILineModel CreateLineModel(SceneObject scene, Evtero.Content.IContentManager contentManager)
        {
            _lineModelProvider = new DefaultLineModelProvider();
            ILineModel lineModel = _lineModelProvider.Create(scene, contentManager, ResourceConvention);
            // One array slot per engine, all holding the same line model; slot 0 is returned as
            // the main model.
            var lineModelArray = new ILineModel[Params.Count];
            for (int i = 0; i < Params.Count; i++)
            {
                lineModelArray[i] = lineModel;
            }

            MultiLineModels = new ReadOnlyCollection<ILineModel>(lineModelArray);
            return lineModelArray[0];
        }

        protected override DefaultReelsConfig CreateReelsConfig(int engineIndex, SceneObject iconHolder, Vector2D symbolSize, IGraphicsSlotParams currentParams)
        {
            if (engineIndex != CheeseBurgerConstants.AnimEngineIndex)
            {
                // Engines other than the animation engine get symbols 15% taller with the width
                // unchanged, so a height of 200 becomes 230.
                symbolSize = new Vector2D(symbolSize.X, symbolSize.Y * 1.15f);
            }

            return base.CreateReelsConfig(engineIndex, iconHolder, symbolSize, currentParams);
        }
    }
}
