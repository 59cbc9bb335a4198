/*
 * Builds the line model with frame polylines shifted vertically per reel column, and creates the
 * long icon enumerator with columns as reels and rows as lines. CreateReelConfig records the
 * symbol size that CorrectSymbolBounds relies on, so it must run before CreateLineModel.
 */
using Evtero;
using Evtero.Graphics;
using Evtero.Scene;
using ReelsEngine.Lines;
using System.Collections.Generic;

namespace Plugin.Common.Slot.Slot.Slot72
{
    class Slot72LongIconsSlotParams : LongIconsSlotParams
    {
        /// <summary>
        /// Per column, this factor times the symbol height is subtracted from Y: columns 0 and 4
        /// move a full symbol, 1 and 3 move half, and column 2 does not move.
        /// </summary>
        readonly float[] _correctionIndexes = new float[] { 1f, 0.5f, 0f, 0.5f, 1f };
        Vector2D _symbolSize;

        public override ILineModel CreateLineModel(SceneObject scene, Evtero.Content.IContentManager contentManager)
        {
            var linesSheet = contentManager.Load<PolylineSheet>(ResourceConvention.LineFile);
            var frameLines = contentManager.Load<PolylineSheet>(ResourceConvention.FrameLineFile);
            var correctFrameLines = new PolylineSheet(CorrectSymbolBounds(frameLines));
            var reelBounds = contentManager.Load<PolylineSheet>(ResourceConvention.ReelBoundFileName);
            var lineWidthSceneObject = scene.FindById<SceneObject>("line_width");
            // Width 8 is used unless a "line_width" scene object has a non-zero width.
            var lineWidth = 8;
            if (lineWidthSceneObject != null && lineWidthSceneObject.Model.Size.Width != 0)
                lineWidth = lineWidthSceneObject.Model.Size.Width;
            return new LongIconsLineModel(linesSheet, correctFrameLines, reelBounds, lineWidth, ExpandedWilds);
        }

        List<PolylineData> CorrectSymbolBounds(PolylineSheet symbolBounds)
        {
            var result = new List<PolylineData>();
            for (int symbolIndex = 0; symbolIndex < symbolBounds.Count; symbolIndex++)
            {
                var symbolBound = symbolBounds[symbolIndex];

                var polylineDataItems = new List<PolylineDataItem>();
                var averageValue = 0f;
                for (int pointIndex = 0; pointIndex < symbolBound.Count; pointIndex++)
                {
                    averageValue += symbolBound[pointIndex].Point.X;
                }

                averageValue /= symbolBound.Count;

                // The column is the polyline's mean X divided by the symbol width: a mean of 250
                // with width 100 gives column 2. Negatives clamp to 0, and the column must stay
                // within the five factors.
                var columnIndex = (int)(averageValue / _symbolSize.X);

                if (columnIndex < 0)
                    columnIndex = 0;

                for (int pointIndex = 0; pointIndex < symbolBound.Count; pointIndex++)
                {
                    var newPolylineDataItem = new PolylineDataItem(symbolBound[pointIndex].Point, symbolBound[pointIndex].Color);
                    // Only Y changes; X and colour are copied from the source point.
                    newPolylineDataItem.Point = new Vector2D(newPolylineDataItem.Point.X, newPolylineDataItem.Point.Y - _symbolSize.Y * _correctionIndexes[columnIndex]);
                    polylineDataItems.Add(newPolylineDataItem);
                }

                PolylineData correctPolylineData = new PolylineData(polylineDataItems);
                result.Add(correctPolylineData);
            }

            return result;

        }

        public override ReelsEngine.IIconEnumerator CreateIconEnumerator()
        {
            return new Slot72LongIconEnumerator(SlotColumns, SlotRows, LongIcons);
        }

        public override ReelsEngine.IReelsConfig CreateReelConfig(SceneObject so)
        {
            var result = base.CreateReelConfig(so);
            _symbolSize = result.SymbolSize;
            return result;
        }
    }
}
