/*
 * Builds the all-icons picker grid, sized to hold every icon the icon model can supply rather than
 * only the slot's visible rows. Create first probes icon ids to find the last row that holds an
 * icon. If that row is past the configured rows, it stretches the base container and wraps the
 * icons scene in a scroll area before the base grid is created. Cells are then created row by row
 * with consecutive indices, and the AddIcon override sends each cell into the scroll area when one
 * exists.
 */
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using ReelsEngine;
using BrivaRix.Common.Widgets;

namespace Plugin.Common.Slot.CustomCheat
{
    class CustomCheatAllIconsGrid : CustomCheatGrid
    {
        /// <summary>
        /// Upper bound on probed icon ids, so ids 0 to 32 are tried.
        /// </summary>
        private const int MAX_AVAILABLE_ICONS_COUNT = 33;
        private const int MIN_LONG_ICON_INDEX = 100;

        private ScrollArea _scrollArea;

        public CustomCheatAllIconsGrid(HierarchicContentManager contentManager,
            SceneObject placeholder,
            IIconModel iconModel,
            int columnsCount,
            int rowsCount) : base(contentManager, placeholder, iconModel, columnsCount, rowsCount)
        {
        }

        public override void Create()
        {
            int currentRow = 1;
            int column = 0;
            int realRowsCount = 0;

            for (int iconId = 0; iconId < MAX_AVAILABLE_ICONS_COUNT; iconId++)
            {
                SceneObject icon = _iconModel.Icon(iconId);
                //если иконка может быть длинной, будем проверять её в таком варианте. в nova и ufo так
                if (icon == null)
                {
                    // Long variant id: id 3 gives 301, while id 0 gives 1, which fails the check
                    // below, so id 0 has no long fallback.
                    var longIconIndex = iconId * MIN_LONG_ICON_INDEX + 1;
                    if (longIconIndex > MIN_LONG_ICON_INDEX)
                    {
                        icon = _iconModel.Icon(longIconIndex);
                    }
                }
                if (icon != null)
                {
                    // Records the 1-based row of the latest found icon, so empty ids after the
                    // last real icon add no rows.
                    realRowsCount = currentRow;
                }

                // Row-major wrap: with 5 columns, ids 0 to 4 sit in row 1 and id 32 lands in row
                // 7.
                if ((++column) % _columnsCount == 0)
                {
                    column = 0;
                    currentRow++;
                }
            }

            //update grid and create it
            if (realRowsCount > _rowsCount)
            {
                // Height grows by the ratio of needed to visible rows: 7 needed over 3 visible
                // with height 300 gives 700.
                float multipler = (float)realRowsCount / _rowsCount;
                Size placeholderSize = _container.Model.Size;
                _container.Model.Size = new Size(_container.Model.Size.Width, (int)(_container.Model.Size.Height * multipler));
                _rowsCount = realRowsCount;

                // The scroll content takes the stretched size, while the viewport and touch area
                // keep the original placeholder size, so the extra rows are reached by scrolling.
                _scrollArea = new ScrollArea(_game, _container.Model.Size) { TouchableArea = new Rectangle(placeholderSize) };
                _iconsScene.Model.Size = _container.Model.Size;
                _scrollArea.Model.Size = placeholderSize;

                _container.AddChild(_scrollArea);
                _scrollArea.AddContent(_iconsScene);
            }
            base.Create();

            var iteratorIndex = 0;
            for (int row = 0; row < _rowsCount; row++)
            {
                for (int col = 0; col < _columnsCount; col++)
                {
                    CreateIcon(new CheatIconInfo(iteratorIndex++, col, row));
                }
            }
        }

        protected override void AddIcon(CustomCheatIcon cell)
        {
            if (_scrollArea != null)
            {
                _scrollArea.AddContent(cell);
            }
            else
            {
                base.AddIcon(cell);
            }
        }
    }
}
