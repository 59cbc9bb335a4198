/*
 * Resolves the ids the reels use for each wild icon and, once initialized, switches one scene
 * object per wild between its "wild" and "default" state-machine states and starts the animation
 * on stopped reel cells showing a chosen wild. The index passed to StaticToWild, StaticToDefault
 * and TransformToWild is a position in the wild icon list given to the constructor. Initialize
 * must run before any other method, because they read the scene objects or the game environment it
 * stores.
 */
using System.Collections.Generic;
using System.Linq;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Scene;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;

namespace Plugin.Common.Slot.Slot.Slot97
{
    internal class HalloweenFreeSpinWildActivator
    {
        private readonly int[] _wildIds;

        private SceneObject[] _statickWilds;
        private GameEnvironment _gameEnvironment;

        public HalloweenFreeSpinWildActivator(List<IconDescr> wildIcons, List<Symbol> superSymbols)
        {
            _wildIds = new int[wildIcons.Count];
            for (int i = 0; i < _wildIds.Length; i++)
            {
                // A wild that is also a super symbol is identified on the reels by its complex
                // index, otherwise by its plain icon index; _wildIds keeps the order of wildIcons.
                var complexIndex = superSymbols.FindIndex(x => x.Index == wildIcons[i].IconIndex);
                if(complexIndex < 0)
                {
                    _wildIds[i] = wildIcons[i].IconIndex;
                }
                else
                {
                    _wildIds[i] = superSymbols[complexIndex].ComplexIndex;                    
                }
            }
        }

        public void Initialize(GameEnvironment gameEnvironment)
        {
            _gameEnvironment = gameEnvironment;
            // Must run after the icon model exists; a wild icon whose first component is not a
            // SceneObject gives null.
            _statickWilds = _wildIds.Select(x => _gameEnvironment.IconModel.Icon(x, false).Components.All.First() as SceneObject).ToArray();
        }

        public void StaticToWild(int index)
        {
            // Indexes past the list, and wilds whose icon has no SceneObject as its first
            // component, are ignored.
            if (index >= _statickWilds.Length || _statickWilds[index] == null) return;
            _statickWilds[index].PostStateMachineEvent("wild");
        }

        public void StaticToDefault(int index)
        {
            if (index >= _statickWilds.Length || _statickWilds[index] == null) return;
            _statickWilds[index].PostStateMachineEvent("default");
        }

        public void AllToDefault()
        {
            foreach (var item in _statickWilds)
            {
                item.PostStateMachineEvent("default");
            }
        }

        public void TransformToWild(int index)
        {
            var reelConfig = _gameEnvironment.ReelConfig;
            var start = System.Convert.ToInt32(reelConfig.Offset.Y / reelConfig.SymbolSize.Y);
            
            for (var r = 0; r < reelConfig.ReelCount; r++)
            {
                for (var line = start; line < reelConfig.LineCount; line++)
                {
                    // Only cells whose stopped icon index equals the chosen wild's id are
                    // animated.
                    if (_gameEnvironment.ReelEngine.GetStopedIconIndex(r, line) != _wildIds[index])
                        continue;

                    var icon = _gameEnvironment.ReelEngine.GetStopedEntity(r, line);
                    if (icon != null)
                        _gameEnvironment.ReelEngine.StartAnimation(icon, string.Empty);
                }
            }
        }
    }
}
