/*
 * Runs the strip of selectable panels under the cheat editor, one checkbox panel per cheat config,
 * each showing that config's numbers as text. Create wires the add and remove buttons, sizes the
 * editor panel, and builds one panel per config inside a horizontal scroll area. Exactly one panel
 * is kept pressed as the active one. Add, remove and select actions are reported to the owner
 * through the AddPanel, RemovePanel and ChangedPanel delegates. ViewReelsUpdate supplies the reels
 * that a newly added panel displays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Widgets;
using Plugin.Common.Minigame;
using SceneType = Evtero.SceneV2.Resource.SceneResource;
using BrivaRix.Common.Widgets;

namespace Plugin.Common.Slot.CustomCheat
{
    class CustomCheatBottomPanel
    {
        /// <summary>
        /// Raised before the new panel is built so the owner can add its matching config.
        /// RemovePanel and ChangedPanel pass the panel's index in _panels, which matches the
        /// owner's config list only while both lists grow and shrink in step.
        /// </summary>
        public Action AddPanel;
        public Action<int> RemovePanel;
        public Action<int> ChangedPanel;

        private const string DISABLE_STATE = "dis";
        private const string ENABLE_STATE = "up";

        private readonly SceneObject _rootScene;
        private readonly HierarchicContentManager _contentManager;
        private readonly SceneBuilder _builder;
        private readonly Game _game;

        private SceneType _panelResorces;
        private ScrollArea _scrollArea;
        private readonly List<CheckBox> _panels = new List<CheckBox>();
        private CheckBox _activePanel;
        private Button _removeBtn;
        private Button _addBtn;
        private Button _spinsBtn;
        private List<List<int>> _viewReels;

        public CustomCheatBottomPanel(HierarchicContentManager contentManager, SceneBuilder builder, SceneObject rootScene)
        {
            _rootScene = rootScene;
            _contentManager = contentManager;
            _builder = builder;
            _game = rootScene.Game;
        }

        /// <summary>
        /// The setter releases the old panel and presses the new one, so _activePanel must already
        /// be set; Create assigns the field directly for that reason.
        /// </summary>
        private CheckBox ActivePanel
        {
            get { return _activePanel; }
            set
            {
                _activePanel.Down = false;
                _activePanel = value;
                _activePanel.Down = true;
            }
        }

        public void Create(List<List<int>> viewReels, List<CheatConfigDto> configs)
        {
            _addBtn = _rootScene.BFSearch<Button>("AddBtn");
            _removeBtn = _rootScene.BFSearch<Button>("RemoveBtn");
            _spinsBtn = _rootScene.BFSearch<Button>("SpinsBtn");

            _addBtn.Clicked += AddBtnOnClicked;
            _removeBtn.Clicked += OnRemoveBtnClicked;

            // The spins button is shown disabled and made untouchable here, and nothing in this
            // class turns it back on.
            _spinsBtn.PostStateMachineEvent(DISABLE_STATE);
            _spinsBtn.IsTouchable = false;

            var gameScreenSize = _game.GraphicsDevice.CoordinateSystem;
            var editorPanel = _rootScene.BFSearch<SceneObject>("cheatsPanel");
            var controlsContainer = _rootScene.BFSearch<SceneObject>("navigationContorls");
            var controlsPosition = controlsContainer.Model.Position;
            // The editor panel's width is the screen width minus the navigation controls' width,
            // and it is placed so its right edge meets the controls' left edge.
            editorPanel.Model.Size = new Size(gameScreenSize.Width - controlsContainer.Model.Size.Width, editorPanel.Model.Size.Height);
            editorPanel.Model.Position = new Vector2D(controlsPosition.X - editorPanel.Model.Size.Width, editorPanel.Model.Position.Y);

            _panelResorces = SceneHelper.LoadResource(_contentManager, "sceneItem.object");
            // Content size starts empty and each CreatePanel call enlarges it.
            _scrollArea = new ScrollArea(_game, Size.Empty) { TouchableArea = new Rectangle(editorPanel.Model.Size) };
            editorPanel.AddChild(_scrollArea);

            for (int i = 0; i < configs.Count; i++)
            {
                CreatePanel(configs[i].ViewReels);
            }

            // Needs at least one config, because _panels[0] throws on an empty list.
            _activePanel = _panels[0];
            _activePanel.Down = true;

            if (_panels.Count <= 1)
            {
                SetActiveRemoveButton(false);
            }

            ViewReelsUpdate(viewReels);
        }

        public void ViewReelsUpdate(List<List<int>> viewReels)
        {
            _viewReels = viewReels;
        }

        public void CurrentCheatUpdate(List<List<int>> currentConfig)
        {
            SetInfo(ActivePanel, currentConfig);
        }

        private CheckBox CreatePanel(List<List<int>> currentConfig)
        {
            CheckBox currentPanel = _builder.BuildSceneObject<CheckBox>("root", _panelResorces);
            currentPanel.Clicked += () => OnConfigSelected(currentPanel);

            SetInfo(currentPanel, currentConfig);

            // Panels run left to right, each one starting at the previous panel's right edge.
            if (_panels.Count > 0)
            {
                SceneObjectModel model = _panels.Last().Model;
                currentPanel.Model.Position = model.Position + new Vector2D(model.Size.Width, 0);
            }

            _scrollArea.AddContent(currentPanel);
            // Content width reaches the new panel's right edge: with 200-wide panels the third
            // sits at X 400, which gives a width of 600.
            _scrollArea.ContentSize = new Size((int)(currentPanel.Model.Position.X + currentPanel.Model.Size.Width), (int)(currentPanel.Model.Size.Height * 0.5));

            _panels.Add(currentPanel);
            return currentPanel;
        }

        /// <summary>
        /// Renders a config as text. Values in each inner list are joined with dots and the lists
        /// are separated by line breaks, so [[1,2],[3,4]] becomes "1.2" and "3.4" on two lines. An
        /// empty config gives empty text.
        /// </summary>
        private static void SetInfo(CheckBox currentPanel, List<List<int>> currentConfig)
        {
            var multilineText = currentPanel.BFSearch<MultilineTextSceneObject>("MixTxt");

            var stringBuilder = new StringBuilder();
            for (int i = 0; i < currentConfig.Count; i++)
            {
                for (int j = 0; j < currentConfig[i].Count; j++)
                {
                    stringBuilder.Append(currentConfig[i][j]);
                    if (j + 1 < currentConfig[i].Count)
                    {
                        stringBuilder.Append(".");
                    }
                }
                if (i + 1 < currentConfig.Count)
                {
                    stringBuilder.Append(Environment.NewLine);
                }
            }

            multilineText.Text = stringBuilder.ToString();
        }

        private void AddBtnOnClicked()
        {
            // The owner is notified first so its config exists before the new panel becomes
            // active.
            AddPanel.SafeInvoke();
            ActivePanel = CreatePanel(_viewReels);
            SetActiveRemoveButton(true);
            // Scrolls to the end of the strip, where the new panel was appended.
            _scrollArea.ScrollTo(new Vector2D(_scrollArea.ContentSize.Width, 0), true);
        }

        private void OnConfigSelected(CheckBox selectedCheckBox)
        {
            // Selecting the active panel again keeps it pressed and raises no ChangedPanel.
            if (selectedCheckBox.Equals(ActivePanel))
            {
                ActivePanel.Down = true;
                return;
            }

            ActivePanel = selectedCheckBox;
            ChangedPanel.SafeInvoke(_panels.IndexOf(_activePanel));
        }

        private void OnRemoveBtnClicked()
        {
            // The index is taken before removal so the owner removes the same position from its
            // own list.
            int panelIndex = _panels.IndexOf(ActivePanel);
            CheckBox panel = ActivePanel;

            _panels.Remove(panel);
            _scrollArea.RemoveContent(panel, ComponentRemoveMode.DestroyOwner);
            for (int i = 0; i < _panels.Count; i++)
            {
                // Closes the gap by placing every remaining panel at its width times its index,
                // which assumes all panels have equal width.
                _panels[i].Model.Position = new Vector2D(_panels[i].Model.Size.Width * i, 0);
            }

            // After any removal, the last panel becomes the active one, whichever panel was
            // removed.
            ActivePanel = _panels.Last();
            _scrollArea.ContentSize = new Size((int)(ActivePanel.Model.Position.X + ActivePanel.Model.Size.Width), (int)(ActivePanel.Model.Size.Height * 0.5));

            // Once one panel is left the remove button is disabled, so the remove button can never
            // empty the strip.
            if (_panels.Count == 1)
            {
                SetActiveRemoveButton(false);
            }

            _scrollArea.ScrollTo(new Vector2D(_scrollArea.ContentSize.Width, 0), true);

            RemovePanel.SafeInvoke(panelIndex);
        }

        private void SetActiveRemoveButton(bool enable)
        {
            // The button's look follows the "up" or "dis" state, and its touchability switches
            // with it.
            _removeBtn.PostStateMachineEvent(enable ? ENABLE_STATE : DISABLE_STATE);
            _removeBtn.IsTouchable = enable;
        }
    }
}
