/*
 * Wraps a symbol icon model and, while IsMagicOrbFsMode is set, swaps certain icon ids for their
 * wild counterparts before delegating; every other member passes straight through.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Scene;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot97
{
    internal class HalloweenIconModel : IIconModel
    {
        private readonly IIconModel _baseModel;
        private readonly Dictionary<int, int> _wildIconMap;

        public bool IsMagicOrbFsMode { get; set; }

        public HalloweenIconModel(List<IconDescr> wildIcons, List<Symbol> superSymbols, SymbolIconModel baseModel)
        {
            _baseModel = baseModel;
            _wildIconMap = new Dictionary<int, int>(wildIcons.Count);

            foreach (var wild in wildIcons)
            {
                // Each wild replaces the icon whose index is ten below its own; for example, wild
                // 15 replaces 5. When that icon is a super symbol, complex indexes are mapped
                // instead, and the pair is skipped if the wild has no super symbol. A later wild
                // with the same key overwrites an earlier one.
                var icon = wild.IconIndex - 10;
                var symbol = superSymbols.FirstOrDefault(x => x.Index == icon);
                if (symbol != null)
                {
                    var newSymbol = superSymbols.FirstOrDefault(x => x.Index == wild.IconIndex);
                    if (newSymbol != null)
                    {
                        _wildIconMap[symbol.ComplexIndex] = newSymbol.ComplexIndex;
                    }
                }
                else
                {
                    _wildIconMap[icon] = wild.IconIndex;
                }
            }
        }

        public int IconCount(int reelIndex)
        {
            return _baseModel.IconCount(reelIndex);
        }

        public SceneObject Icon(int iconIndex, bool animated, int reelIndex = 0)
        {
            // The swap applies to every icon lookup, but only while the flag is on.
            if (IsMagicOrbFsMode && _wildIconMap.TryGetValue(iconIndex, out var newIcon))
            {
                iconIndex = newIcon;
            }

            return _baseModel.Icon(iconIndex, animated, reelIndex);
        }

        public BaseSoundSceneObject GetIconSound(int iconIndex)
        {
            return _baseModel.GetIconSound(iconIndex);
        }
    }
}
