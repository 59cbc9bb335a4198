/*
 * Keeps the Character and With2WildReels fields of the shared RobinHoodReelParams in step with the
 * game. At environment setup, both come from the last spin result. After that, state machine
 * events update them after each spin request and after game initialisation, and again on entering
 * free spins. In free spins the character is chosen by mode id; otherwise it is the first
 * configured character found on the view reels. Load must run before Initialize, which subscribes
 * the handlers that Unsubscribe removes.
 */
using System.Collections.Generic;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Plugin.Model;
using Plugin.Common.Slot.EnvironmentComponents;

namespace Plugin.Common.Slot.Slot.Slot106
{
	internal class RobinHoodCharacterProviderComponent : EnvironmentComponent
	{
		private readonly List<int> _characters;

		private readonly RobinHoodReelParams _parameters;
		private GameStateMachine<SpinResponse> _gameStateMachine;
		private LoadContext _loadContext;

		public RobinHoodCharacterProviderComponent(RobinHoodReelParams parameters)
		{
			_parameters = parameters;
			_characters = parameters.Characters;
		}

		public override void Load(LoadContext context)
		{
			_loadContext = context;
			_gameStateMachine = context.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
		}

		public override void ProcessEnvironment(MachineEnvironment environment)
		{
			var spinResult = _loadContext.ResponseWrapper.GameResponse.lastSpinResult;
			if (spinResult.freeSpins > 0)
			{
				// The mode id is taken modulo With2WildModeId + 1. With the default 4, modes 0 to
				// 3 pick a character directly. Mode 4 matches no case and so keeps the current
				// character while turning on two wild reels, and mode 5 wraps to 0.
				_parameters.Character = GetCharacter(spinResult.freeSpinModeId % (_parameters.With2WildModeId + 1));
				_parameters.With2WildReels = spinResult.freeSpinModeId == _parameters.With2WildModeId;
			}
			else
			{
				// Outside free spins only the character is refreshed here; With2WildReels keeps
				// its current value.
				_parameters.Character = GetCharacter(spinResult.viewReels);
			}
		}

		public override void Initialize()
		{
			_gameStateMachine.MakeRequest.ParamedExited += MakeRequestOnParamedExited;
			_gameStateMachine.InitGame.ParamedExited += MakeRequestOnParamedExited;
			_gameStateMachine.FreeSpin.ParamedEntered += FreeSpinOnParamedEntered;
		}

		private void MakeRequestOnParamedExited(SpinResponse current, SpinResponse previous)
		{
			_parameters.Character = GetCharacter(current.ViewReels); 
			_parameters.With2WildReels = current.freeSpinModeId == _parameters.With2WildModeId;
		}

		private void FreeSpinOnParamedEntered(SpinResponse current, SpinResponse previous)
		{
			_parameters.Character = GetCharacter(current.freeSpinModeId % (_parameters.With2WildModeId + 1));
			_parameters.With2WildReels = current.freeSpinModeId == _parameters.With2WildModeId;
		}

		public override void Unsubscribe()
		{
			if (_gameStateMachine != null)
			{
				_gameStateMachine.MakeRequest.ParamedExited -= MakeRequestOnParamedExited;
				_gameStateMachine.InitGame.ParamedExited -= MakeRequestOnParamedExited;
				_gameStateMachine.FreeSpin.ParamedEntered -= FreeSpinOnParamedEntered;
			}
		}

		private int GetCharacter(List<List<int>> viewReels)
		{
			// Scans reels and their cells in list order and returns the first value listed in
			// Characters. If none is found, the current Character is kept.
			foreach (var viewReel in viewReels)
			{
				foreach (var viewCharecter in viewReel)
				{
					if (_characters.Contains(viewCharecter))
					{
						return viewCharecter;
					}
				}
			}
			return _parameters.Character;
		}

		private int GetCharacter(int freeSpinModeId)
		{
			// Maps mode ids 0 to 3 onto the fixed character ids; any other id keeps the current
			// Character.
			switch (freeSpinModeId)
			{
				case 0:
					return _parameters.Marian;
				case 1:
					return _parameters.Robin;
				case 2:
					return _parameters.Sheriff;
				case 3:
					return _parameters.Tuck;
			}
			return _parameters.Character;
		}
	}
}
