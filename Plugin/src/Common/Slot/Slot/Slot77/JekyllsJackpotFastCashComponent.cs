/*
 * Keeps one value provider per reel column in step with the game's spin responses. Load takes the
 * slot params, and ProcessEnvironment takes the icon model and state machine; Initialize needs
 * both. Initialize builds each column's provider from that column's icon 0 in normal and animated
 * form, then subscribes to two state events. Entering the init state sets every provider to the
 * bet value, and leaving the request state overwrites a column with the win amount of qualifying
 * win lines.
 */
#region Using Directives

using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;

#endregion

namespace Plugin.Common.Slot.Slot.Slot77
{
    internal class JekyllsJackpotFastCashComponent : EnvironmentComponent
    {
        private IGraphicsSlotParams _slotParams;
        private IIconModel _iconModel;
        private GameStateMachine<SpinResponse> _gameStateMachine;
        private JekyllsJackpotIconsValueProvider[] _icons;

        public override void Load(LoadContext context)
        {
            _slotParams = context.SlotParams;
        }

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            _iconModel = environment.IconModel;
            _gameStateMachine = environment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
        }

        public override void Initialize()
        {
            _icons = new JekyllsJackpotIconsValueProvider[_slotParams.SlotColumns];
            for (int i = 0; i < _slotParams.SlotColumns; i++)
            {
                _icons[i] = new JekyllsJackpotIconsValueProvider(_iconModel.Icon(0, false, i),_iconModel.Icon(0, true, i));
            }
            _gameStateMachine.MakeRequest.ParamedExited += MakeRequestOnParamedExited;
            _gameStateMachine.InitGame.ParamedEntering += InitGameOnParamedEntered;
        }

        private void InitGameOnParamedEntered(SpinResponse current, SpinResponse previous)
        {
            foreach (var jekyllsJackpotIconsValueProvider in _icons)
            {
                jekyllsJackpotIconsValueProvider.SetValue(current.Bet.Value);
            }
        }

        private void MakeRequestOnParamedExited(SpinResponse current, SpinResponse previous)
        {
            foreach (var line in current.WinLines)
            {
                // Only win lines with index 0 and a single icon count. The icon index modulo the
                // reel count picks the column; for example, 5 reels and index 7 update column 2.
                if (line.LineIndex == 0 && line.IconsIndexes.Count == 1)
                {
                    _icons[line.IconsIndexes[0] % current.ViewReels.Count].SetValue(line.WinAmount);
                }
            }
        }

        public override void Unsubscribe()
        {
            // This is null when ProcessEnvironment never ran, and then nothing was subscribed.
            if (_gameStateMachine != null)
            {
                _gameStateMachine.MakeRequest.ParamedExited -= MakeRequestOnParamedExited;
                _gameStateMachine.InitGame.ParamedEntering -= InitGameOnParamedEntered;
            }
        }
    }
}
