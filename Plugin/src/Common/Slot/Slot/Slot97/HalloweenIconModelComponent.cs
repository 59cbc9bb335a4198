/*
 * Builds the Halloween icon model on top of the base symbol icon model and keeps its magic-orb
 * flag in step with free-spin events: each free spin sets it from the event's argument, and the
 * end of free spins clears it. The handlers dereference the model, so CreateIconModel must run
 * before any of these events fire.
 */
using System.Collections.Generic;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot97
{
    internal class HalloweenIconModelComponent : SymbolIconModelComponent
    {
        private readonly HalloweenFreeSpinStateProvider _freeSpinStateProvider;
        private readonly List<IconDescr> _wildIcons;
        private readonly List<Symbol> _superSymbols;
        private HalloweenIconModel _iconModel;

        public HalloweenIconModelComponent(List<IconDescr> wildIcons, List<Symbol> superSymbols, HalloweenFreeSpinStateProvider freeSpinStateProvider)
        {
            _wildIcons = wildIcons;
            _superSymbols = superSymbols;
            _freeSpinStateProvider = freeSpinStateProvider;
        }

        public override void Subscribe()
        {
            _freeSpinStateProvider.FreeSpin += OnFreeSpin;
            _freeSpinStateProvider.EndFreeSpin += OnEndFreeSpin;
        }

        private void OnFreeSpin(bool isMagicOrb)
        {
            _iconModel.IsMagicOrbFsMode = isMagicOrb;
        }

        private void OnEndFreeSpin()
        {
            _iconModel.IsMagicOrbFsMode = false;
        }

        public override void Unsubscribe()
        {
            _freeSpinStateProvider.FreeSpin -= OnFreeSpin;
            _freeSpinStateProvider.EndFreeSpin -= OnEndFreeSpin;
        }

        protected override IIconModel CreateIconModel()
        {
            // The cast throws if the base component creates anything other than a SymbolIconModel.
            _iconModel = new HalloweenIconModel(_wildIcons, _superSymbols, (SymbolIconModel) base.CreateIconModel());
            return _iconModel;
        }
    }
}
