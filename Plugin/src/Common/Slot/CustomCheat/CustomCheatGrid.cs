/*
 * Lays out a grid of cheat icon cells inside a container and forwards cell clicks as icon info.
 * Create must run before the other calls, because it sizes the cell array, divides the container
 * size by the column and row counts, and adds the shared icons scene once. CreateIcon builds a
 * cell with a font text and that shared icons scene, registers it at its column and row, and wires
 * its selection to Clicked. UpdateAll and ChangeIcon later change the index shown by existing
 * cells.
 */
using ReelsEngine;
using ReelsEngine.ReelsSceneObjects;

using System;

using Evtero;
using Evtero.Content;
using Evtero.Scene;

namespace Plugin.Common.Slot.CustomCheat
{
    class CustomCheatGrid
    {
        private const string CELL_FONT_NAME = "1.fnt";

        private Size _gridSize;
        private Size _cellSize;
        private CustomCheatIcon[,] _cells;

        private readonly HierarchicContentManager _contentManager;

        protected readonly int _columnsCount;
        protected int _rowsCount;
        protected readonly SceneObject _container;
        protected readonly IIconModel _iconModel;
        protected readonly IconsSceneObject _iconsScene;
        protected readonly Game _game;

        /// <summary>
        /// Starts as a no-op delegate, so it can be invoked without a null check before anyone
        /// subscribes.
        /// </summary>
        public System.Action<CheatIconInfo> Clicked = a => { };

        public CustomCheatGrid(HierarchicContentManager contentManager, SceneObject container, IIconModel iconModel, int columnsCount, int rowsCount)
        {
            _contentManager = contentManager;
            _columnsCount = columnsCount;
            _rowsCount = rowsCount;
            _container = container;
            _iconModel = iconModel;

            _game = _container.Game;

            _iconsScene = new IconsSceneObject(_container.Game);
        }

        public virtual void Create()
        {
            Size gridSize = _container.Model.Size;
            _gridSize = gridSize;

            _cells = new CustomCheatIcon[_columnsCount, _rowsCount];

            // Example: a 500×300 container with 5 columns and 3 rows gives 100×100 cells.
            _cellSize = new Size(_gridSize.Width / _columnsCount, _gridSize.Height / _rowsCount);

            if (_iconsScene.SceneParent == null)
            {
                _container.AddChild(_iconsScene);
            }
        }

        public void CreateIcon(CheatIconInfo info)
        {
            CustomCheatIcon cell = CreateCheatIcon(info.DrawIndex);
            AddIcon(cell);

            cell.Selected += icon =>
            {
                // Reports the cell's current icon index at click time, together with the column
                // and row captured when the cell was created.
                Clicked(new CheatIconInfo(icon.IconIndex, info.Column, info.Row));
            };

            cell.SetPosition(info.Column, info.Row);
            _cells[info.Column, info.Row] = cell;
        }

        public void UpdateAll(System.Collections.Generic.List<System.Collections.Generic.List<int>> viewReels)
        {
            // viewReels is read with the row as the outer index and the column as the inner one;
            // every cell must already exist.
            for (int row = 0; row < _rowsCount; row++)
            {
                for (int column = 0; column < _columnsCount; column++)
                {
                    _cells[column,row].ChangeIconIndex(viewReels[row][column]);
                }
            }
        }

        protected virtual void AddIcon(CustomCheatIcon cell)
        {
            _container.AddChild(cell);
        }

        public void ChangeIcon(CheatIconInfo info)
        {
            _cells[info.Column, info.Row].ChangeIconIndex(info.DrawIndex);
        }

        private CustomCheatIcon CreateCheatIcon(int drawIndex)
        {
            var cellText = new TextSceneObject(_game, _contentManager, CELL_FONT_NAME);
            return new CustomCheatIcon(drawIndex, _game, _iconModel, cellText, _iconsScene, _cellSize);
        }
    }
}
