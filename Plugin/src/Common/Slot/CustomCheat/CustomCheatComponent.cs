/*
 * Provides an in-game editor for custom reel layouts, opened and closed by a long touch on the
 * cheat area. The first long touch builds the editor from its own asset package. It loads stored
 * configs and sets up two grids: the current config and a picker with all icons, plus the bottom
 * panel strip. Clicking a cell in the current grid remembers that cell and switches to the picker.
 * Picking an icon writes it into the grid, the active config and the panel text, then switches
 * back. Closing the editor turns the active config into the session's cheat value and saves every
 * config to storage. Run keeps the bottom panel's reel snapshot current.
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
using Evtero.Storage;
using Plugin.Common.Minigame;
using Plugin.Common.Slot.Components;
using ReelsEngine;
using Slots.Common.Network.ApiRequests;
using SceneType = Evtero.SceneV2.Resource.SceneResource;
using SlotsUtils = Plugin.Utils;
using XLog;

namespace Plugin.Common.Slot.CustomCheat
{
    class CustomCheatComponent : SlotComponent, IRunnerComponent
    {
        /// <summary>
        /// Storage key under which all configs are saved, including ones this slot cannot use.
        /// </summary>
        private const string CUSTOM_CHEAT_INFO = "CustomCheat";

        private HierarchicContentManager _cheatContentManager;
        private SceneObject _cheatScene;
        private bool _isActive;

        private CustomCheatGrid _allIconsGrid;
        private CustomCheatGrid _currentConfigGrid;
        private CheckBox _allIconsCheckBox;
        private CheckBox _currentConfigCheckBox;
        private SceneObject _panel;
        private CheatIconInfo _changeCheatIconInfo;
        private CustomCheatEventFilter _eventFilter;

        private CustomCheatBottomPanel _bottomPanel;
        private int _columnsCount;
        private int _rowsCount;
        private CustomCheatConfig _cheatConfigs;

        /// <summary>
        /// Stored configs that fail the type or shape check but still have reels; they are kept
        /// here only so they can be written back on close.
        /// </summary>
        private readonly List<CheatConfigDto> _unSupportedConfigDtos = new List<CheatConfigDto>();
        
        private List<List<int>> ViewReels
        {
            get
            {
                // Uses the current spin result when there is one, otherwise the last spin result
                // in the game response.
                return (MachineEnvironment.ResponseWrapper.SpinResult ?? MachineEnvironment.ResponseWrapper.GameResponse.lastSpinResult).viewReels;
            }
        }

        private List<List<int>> ViewReelsCopy
        {
            get
            {
                // Deep copy: the outer list and every inner list are new, so editing a config
                // never changes the spin result's lists.
                List<List<int>> innerList = ViewReels;
                var list = new List<List<int>>(innerList.Count);
                list.AddRange(innerList.Select(reelIcons => new List<int>(reelIcons)));

                return list;
            }
        }

        public override void Subscribe()
        {
            MachineEnvironment.CheatArea.LongTouch += CheatAreaOnLongTouch;
        }

        public override void Unsubscribe()
        {
            MachineEnvironment.CheatArea.LongTouch -= CheatAreaOnLongTouch;
        }

        public override void Dispose()
        {
            // Disposes only when Create got far enough to make the content manager.
            _cheatContentManager.DisposeIfNotNull();
        }

        private void Create()
        {
            Game game = MachineEnvironment.Game;
            Rectangle rect = game.GraphicsDevice.CoordinateSystem;
            IIconModel iconModel = MachineEnvironment.IconModel;

            // Editor assets come from the Dev/CustomCheat/ folder inside package.zip in the
            // platform's asset storage.
            _cheatContentManager = new HierarchicContentManager(game, new ZipFileStorage(ZipFile.CreateZipFile(game.Platform.FileSystem.AssetStorage, "package.zip"), "Dev/CustomCheat/"));
            SceneType sceneType = _cheatContentManager.Load<SceneType>("scene.object");
            if (sceneType == null)
            {
                // If the scene resource is missing, _cheatScene stays null, so the long-touch
                // handler tries to load again next time and otherwise does nothing.
                return;
            }

            var builder = new SceneBuilder(game, _cheatContentManager);
            _cheatScene = builder.BuildSceneObject<SceneObject>("root", sceneType);
            // The highest draw order keeps the editor drawn above the game scene.
            _cheatScene.DrawOrder = int.MaxValue;

            MachineEnvironment.GameScene.AddChild(_cheatScene);
            MachineEnvironment.Tickable.AddChild(_cheatScene);

            _cheatScene.Model.Position = new Vector2D(rect.Width, rect.Height);

            _allIconsCheckBox = _cheatScene.BFSearch<CheckBox>("all_icons_btn");
            _currentConfigCheckBox = _cheatScene.BFSearch<CheckBox>("current_cheat_btn");

            _panel = _cheatScene.BFSearch<SceneObject>("iconsPlaceholder");
            SlotsUtils.SetVisibility(_cheatScene.BFSearch<SceneObject>("no_icon"), false);

            _allIconsCheckBox.Clicked += OnAllIconsButtonClicked;
            _currentConfigCheckBox.Clicked += OnCurrentCheatButtonClicked;
            _currentConfigCheckBox.Down = true;

            // The grid follows the shape of the reels: the inner list length is the column count
            // and the outer list length is the row count. Stored configs are checked against this
            // same shape.
            _columnsCount = ViewReels[0].Count;
            _rowsCount = ViewReels.Count;

            _allIconsGrid = new CustomCheatAllIconsGrid(_cheatContentManager, _cheatScene.BFSearch<SceneObject>("icons_holder"), iconModel, _columnsCount, _rowsCount);
            _allIconsGrid.Create();
            _allIconsGrid.Clicked += OnAllIconsGridClicked;

            _currentConfigGrid = new CustomCheatGrid(_cheatContentManager, _cheatScene.BFSearch<SceneObject>("cheat_holder"), iconModel, _columnsCount, _rowsCount);
            _currentConfigGrid.Create();
            _currentConfigGrid.Clicked += OnCurrentConfigGridClicked;

            _eventFilter = new CustomCheatEventFilter(_cheatScene);

            _cheatConfigs = new CustomCheatConfig();

            // Stored CUSTOM configs with the matching shape are loaded. Other configs that have
            // reels are set aside for saving back, and configs with null reels are dropped.
            if (MachineEnvironment.Storage.Contains(CUSTOM_CHEAT_INFO))
            {
                foreach (CheatConfigDto cheatConfigDto in MachineEnvironment.Storage.Get<List<CheatConfigDto>>(CUSTOM_CHEAT_INFO))
                {
                    if (IsValidConfigForCurrentSlot(cheatConfigDto))
                    {
                        _cheatConfigs.AddConfig(cheatConfigDto.ViewReels, cheatConfigDto.Type, cheatConfigDto.Name);
                    }
                    else if (cheatConfigDto.ViewReels != null)
                    {
                        _unSupportedConfigDtos.Add(cheatConfigDto);
                    }
                }
            }

            // If nothing usable was stored, the current reels become the first config, so the
            // bottom panel always gets at least one.
            if (_cheatConfigs.AllConfigs.Count == 0)
            {
                _cheatConfigs.AddConfig(ViewReelsCopy, ApiRequest.Cheat.CUSTOM);
            }

            // The result is indexed as [col][row] when filling the current-config grid.
            List<List<int>> symbols = Plugin.Common.Slot.Slot.ReelsProbe.ToReelLine(_cheatConfigs.ActiveViewReels, _columnsCount);
            for (int row = 0; row < _rowsCount; row++)
            {
                for (int col = 0; col < _columnsCount; col++)
                {
                    _currentConfigGrid.CreateIcon(new CheatIconInfo(symbols[col][row], col, row));
                }
            }

            _bottomPanel = new CustomCheatBottomPanel(_cheatContentManager, builder, _cheatScene);
            // The bottom panel gets one panel per config, in AllConfigs order, which keeps panel
            // indices and config indices aligned.
            _bottomPanel.Create(ViewReelsCopy, _cheatConfigs.AllConfigs);
            _bottomPanel.AddPanel += OnAddPanel;
            _bottomPanel.RemovePanel += OnRemovePanel;
            _bottomPanel.ChangedPanel += OnChangedPanel;

            // The editor is built hidden; the toggle in the long-touch handler then shows it.
            SlotsUtils.SetVisibility(_cheatScene, false);
        }

        private void OnAllIconsButtonClicked()
        {
            _panel.PostStateMachineEvent("all_icons");

            _currentConfigCheckBox.Down = false;
            _allIconsCheckBox.Down = true;
        }

        private void OnCurrentCheatButtonClicked()
        {
            _panel.PostStateMachineEvent("current_cheat");

            _allIconsCheckBox.Down = false;
            _currentConfigCheckBox.Down = true;
        }

        private void OnCurrentConfigGridClicked(CheatIconInfo info)
        {
            // Remembers which cell to change; the next pick in the icons grid is applied to it.
            _changeCheatIconInfo = info;
            OnAllIconsButtonClicked();
        }

        private void OnAllIconsGridClicked(CheatIconInfo info)
        {
            int id = info.DrawIndex;

            // The picked cell's DrawIndex replaces the draw index of the cell stored by the last
            // click in the current grid.
            _changeCheatIconInfo.DrawIndex = id;

            _currentConfigGrid.ChangeIcon(_changeCheatIconInfo);

            // The config model takes the row before the column.
            _cheatConfigs.ChangeValue(id, _changeCheatIconInfo.Row, _changeCheatIconInfo.Column);
            _bottomPanel.CurrentCheatUpdate(_cheatConfigs.ActiveViewReels);

            OnCurrentCheatButtonClicked();
        }

        private void OnChangedPanel(int configIndex)
        {
            _cheatConfigs.SetActiveConfig(configIndex);

            _currentConfigGrid.UpdateAll(_cheatConfigs.ActiveViewReels);

            OnCurrentCheatButtonClicked();
        }

        private void OnRemovePanel(int configIndex)
        {
            _cheatConfigs.RemoveConfig(configIndex);

            _currentConfigGrid.UpdateAll(_cheatConfigs.ActiveViewReels);

            OnCurrentCheatButtonClicked();
        }

        private void OnAddPanel()
        {
            _cheatConfigs.AddConfig(ViewReelsCopy, ApiRequest.Cheat.CUSTOM);
            // The new config is appended and made active at the last index, matching the panel
            // that the bottom panel appends at the end of its strip.
            _cheatConfigs.SetActiveConfig(_cheatConfigs.AllConfigs.Count - 1);

            _currentConfigGrid.UpdateAll(_cheatConfigs.ActiveViewReels);

            OnCurrentCheatButtonClicked();
        }

        private void CheatAreaOnLongTouch()
        {
            // The editor is built lazily on the first long touch.
            if (_cheatScene == null)
            {
                Create();
            }

            if (_cheatScene == null)
            {
                return;
            }

            // Each long touch flips between open and closed. While the editor is open the game
            // scene is inactive and the event filter is enabled.
            _isActive = !_isActive;

            MachineEnvironment.GameScene.Active = !_isActive;
            SlotsUtils.SetVisibility(_cheatScene, _isActive);
            _eventFilter.Enable = _isActive;

            if (!_isActive)
            {
                // On close, the active config is first applied as the session cheat value, and
                // then all configs are saved.
                UpdateCheatConfig();

                var configsToSave = _cheatConfigs.AllConfigs;
                if (_unSupportedConfigDtos.Count > 0)
                {
                    // Unsupported configs are added to the saved list once, and the holding list
                    // is then cleared so a later close does not add them again.
                    configsToSave.AddRange(_unSupportedConfigDtos);
                    _unSupportedConfigDtos.Clear();
                }

                MachineEnvironment.Storage.Put(CUSTOM_CHEAT_INFO, configsToSave);
            }
        }

        /// <summary>
        /// Serializes the active config. Each inner list is wrapped in braces, every value is
        /// followed by a comma, and every list is followed by a semicolon, so [[1,2],[3]] gives
        /// "{1,2,};{3,};".
        /// </summary>
        private void UpdateCheatConfig()
        {
            List<List<int>> viewReels = _cheatConfigs.ActiveViewReels;
            var stringBuilder = new StringBuilder();
            foreach (List<int> reel in viewReels)
            {
                stringBuilder.Append("{");
                foreach (int icon in reel)
                {
                    stringBuilder.Append(icon);
                    stringBuilder.Append(",");
                }
                stringBuilder.Append("};");
            }

            MachineEnvironment.GameSession.CheatValue = stringBuilder.ToString();
        }

        private bool IsValidConfigForCurrentSlot(CheatConfigDto dto)
        {
            // The Count > 0 check guards the ViewReels[0] access that follows it.
            return dto.Type == ApiRequest.Cheat.CUSTOM && dto.ViewReels != null &&
                   dto.ViewReels.Count == _rowsCount && dto.ViewReels.Count > 0 && dto.ViewReels[0].Count == _columnsCount;
        }

        public void Run(Awaiter<bool> awaiter)
        {
            // Does nothing until the editor is built; otherwise it refreshes the snapshot that a
            // newly added panel will show.
            if (_bottomPanel != null)
            {
                _bottomPanel.ViewReelsUpdate(ViewReelsCopy);
            }
        }
    }
}
