/*
 * A cheat grid cell: a button that shows its icon id as text. It draws the matching icon sprite
 * through a shared icons scene object rather than as its own child. Clicking raises Selected with
 * the cell. SetPosition sizes and places the cell and adds the sprite at that position, and
 * ChangeIconIndex replaces the text and sprite when the id differs. CheatIconInfo carries an icon
 * id with its grid column and row between the grid and its listeners.
 */
using System;

using ReelsEngine.ReelsSceneObjects;

using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using ReelsEngine;

namespace Plugin.Common.Slot.CustomCheat
{
    class CustomCheatIcon : Button
    {
        private readonly IIconModel _iconModel;
        private readonly IconsSceneObject _iconsSceneObject;
        private IconsInfo _iconInfo;
        private readonly Size _iconSize;
        private readonly TextSceneObject _txtSceneObject;

        private int _index = -1;
        public int IconIndex { get { return _index; } }
        public event Action<CustomCheatIcon> Selected;

        public bool IsSpritePresent { get; private set; }

        public CustomCheatIcon(int iconIndex, Game game, IIconModel iconModel, TextSceneObject txtSceneObject, IconsSceneObject iconsSceneObject, Size iconSize) : base(game, null)
        {
            _index = iconIndex;
            _iconModel = iconModel;
            _iconsSceneObject = iconsSceneObject;
            _iconSize = iconSize;

            AddChild(txtSceneObject);
            _txtSceneObject = txtSceneObject;
            _txtSceneObject.Text = iconIndex.ToString();

            Clicked += ButtonOnClicked;
        }

        public void SetPosition(int column, int row)
        {
            TouchableArea = new Rectangle(0, 0, _iconSize.Width, _iconSize.Height);
            Model.Size = _iconSize;
            IsTouchable = true;

            // Position must be set before AddIconSprite, which copies Model.Position into the
            // drawn icon entry; e.g. column 2, row 1 with 100×100 cells gives (200, 100).
            Model.Position = new Vector2D(column * _iconSize.Width, row * _iconSize.Height);
            AddIconSprite(_index);
        }

        public void ChangeIconIndex(int newIndex)
        {
            // For the same id, the text and sprite are kept as they are.
            if (newIndex == _index)
            {
                return;
            }

            _index = newIndex;
            _txtSceneObject.Text = newIndex.ToString();
            RemoveIconSprite();
            AddIconSprite(newIndex);
        }

        private void ButtonOnClicked()
        {
            Selected.SafeInvoke(this);
        }

        private void AddIconSprite(int iconId)
        {
            SceneObject sceneIcon = _iconModel.Icon(iconId);
            // When the model has no icon for the id, a positive id is retried as id * 100 + 1;
            // e.g. 7 becomes 701. Ids of zero or below get no retry.
            if (sceneIcon == null && iconId > 0)
            {
                int reelEngineIconId = iconId * 100 + 1;
                sceneIcon = _iconModel.Icon(reelEngineIconId);
            }

            // When no sprite is found, the cell shows only its text.
            if (sceneIcon == null)
            {
                return;
            }

            IsSpritePresent = true;
            _iconInfo = new IconsInfo
                {
                    Icon = sceneIcon,
                    Position = Model.Position
                };
            _iconsSceneObject.DrawableIcons.Add(_iconInfo);
        }

        private void RemoveIconSprite()
        {
            if (_iconsSceneObject.DrawableIcons.Contains(_iconInfo))
            {
                _iconsSceneObject.DrawableIcons.Remove(_iconInfo);
            }
        }
    }

    struct CheatIconInfo
    {
        public int DrawIndex;
        public int Column;
        public int Row;

        public CheatIconInfo(int drawIndex,int column,int row)
        {
            DrawIndex = drawIndex;
            Column = column;
            Row = row;
        }
    }
}
