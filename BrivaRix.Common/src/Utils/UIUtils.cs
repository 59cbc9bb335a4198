/*
 * Builders and small helpers for list widgets: a scrolling table with even columns, an optional
 * scroll bar sized from a sprite frame, and count badges whose state depends on the size of the
 * count.
 */
using System;
using System.Linq;

using Evtero;
using Evtero.Graphics;
using Evtero.MVC;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;

namespace BrivaRix.Common.Utils
{
    public static class UIUtils
    {
        /// <summary>
        /// Mutable and read only when a list is created, so changing it affects lists built
        /// afterwards.
        /// </summary>
        public static Int32 DefaultRowHeight = 40;

        public static TableView CreateList(DataViewBinding binding, Size size, Int32 columns = 1)
        {
            var table = new TableView(Static.Game, binding);
            var scrollBehavio = new BounceableScrollBehavior(table.FramePulse);
            table.Model.Size = size;
            table.ScrollBehaviour = scrollBehavio;
            // Columns share the width evenly: a 600-wide list with 3 columns gets 200 per column.
            table.DefaultColumnWidth = size.Width / columns;
            table.DefaultRowHeight = DefaultRowHeight;
            table.DefaultRowResizeMode = ResizeMode.Manual;

            return table;
        }

        public static void CreateScrollBar(TableView table, ISprite sprite = null)
        {
            try
            {
                if (sprite == null)
                {
                    // Without a sprite the table gets no vertical bar.
                    return;
                }

                var scrollBarSvr = new FixedScrollBar(Static.Game, sprite.SpriteFrameSheet, sprite, Direction.Vertical);
                scrollBarSvr.Effect = new ColorModulation(table.RenderSupport);
                scrollBarSvr.Model.Size = sprite.SpriteFrameSheet.GetFrames()[sprite.Frame].Dimension;
                // With a 400-wide table and a 20-wide frame, the bar's x position is 400 - 10 =
                // 390.
                scrollBarSvr.Model.Position = new Vector2D(table.Model.Size.Width - scrollBarSvr.Model.Size.Width / 2, 0);
                table.AddChild(scrollBarSvr);

                table.VerticalBar = scrollBarSvr;
            }
            catch (Exception)
            {
                // Глотаем исключение, так не можем гарантировать, что спрайт валиден
            }
        }

        public static void SetTipCount(SceneObject[] tip, TextSceneObject[] numberTextbox, Int32 count)
        {
            // Zip stops at the shorter array, so extra badges or text boxes are left unchanged.
            foreach (var pair in tip.Zip(numberTextbox, (a, b) => new { Tip = a, NumberText = b }))
            {
                SetTipCount(pair.Tip, pair.NumberText, count);
            }
        }

        public static void SetTipCount(this SceneObject tip, TextSceneObject numberTextbox, Int32 count)
        {
            // 0 hides the badge, 1 to 9 gives little, 10 to 99 medium, and 100 or more long; a
            // negative count falls into little.
            if (count == 0)
            {
                tip.PostStateMachineEvent("hide");
            }
            else if (count < 10)
            {
                tip.PostStateMachineEvent("little");
            }
            else if (count < 100)
            {
                tip.PostStateMachineEvent("medium");
            }
            else
            {
                tip.PostStateMachineEvent("long");
            }

            // The number is written even when the badge is hidden.
            numberTextbox.Num = count;
        }
    }
}
