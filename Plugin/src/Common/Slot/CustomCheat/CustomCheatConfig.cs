/*
 * Holds a list of cheat reel layouts and which one is active. Each entry pairs a grid of icon ids
 * with a cheat type and a name. ActiveViewReels and CheatType read the entry at ActiveIndex, so
 * ActiveIndex must point inside the list when they are read. ChangeValue edits the active grid's
 * list in place. Because the struct holds the list by reference, this also changes the stored
 * entry.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Slots.Common.Network.ApiRequests;

namespace Plugin.Common.Slot.CustomCheat
{
    class CustomCheatConfig
    {
        public int ActiveIndex { get; private set; }

        public List<List<int>> ActiveViewReels
        {
            get
            {
                return _allConfigs[ActiveIndex].ViewReels;
            }
        }
        
        public List<CheatConfigDto> AllConfigs
        {
            get
            {
                return _allConfigs;
            }
        }

        public ApiRequest.Cheat CheatType
        {
            get
            {
                return _allConfigs[ActiveIndex].Type;
            }
        }

        private readonly List<CheatConfigDto> _allConfigs = new List<CheatConfigDto>();

        public void RemoveSpecificConfigsForSlot()
        {
            // Iterates over a copy so entries can be removed during the loop. Every entry whose
            // type is not None is removed, and ActiveIndex returns to 0 only if at least one entry
            // was removed.
            foreach (CheatConfigDto arrayConfig in _allConfigs.ToArray().Where(arrayConfig => arrayConfig.Type != ApiRequest.Cheat.None))
            {
                _allConfigs.Remove(arrayConfig);
                ActiveIndex = 0;
            }
        }

        public void SetActiveConfig(int index)
        {
            ActiveIndex = index;
        }

        public void ChangeValue(int value, int column, int row)
        {
            ActiveViewReels[column][row] = value;
        }

        public void AddConfig(List<List<int>> configValue, ApiRequest.Cheat type = ApiRequest.Cheat.None, string name = "")
        {
            _allConfigs.Add(new CheatConfigDto(configValue, type, name));
        }

        public void RemoveConfig(int index)
        {
            CheatConfigDto cheatConfigDto = _allConfigs[index];
            _allConfigs.Remove(cheatConfigDto);
            // The last remaining entry becomes active; removing the only entry leaves ActiveIndex
            // at -1.
            SetActiveConfig(_allConfigs.Count - 1);
        }
    }

    [Serializable]
    struct CheatConfigDto
    {
        public List<List<int>> ViewReels;
        public ApiRequest.Cheat Type;
        public string Name;

        public CheatConfigDto(List<List<int>> viewReels, ApiRequest.Cheat type, string name = "")
        {
            ViewReels = viewReels;
            Type = type;
            Name = name;
        }
    }
}
