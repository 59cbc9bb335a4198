namespace Plugin.Common.Slot.RespinsSlot
{
	using Plugin.Common.Slot.Slot;
	using ReelsEngine.BaseGame.ReelNetAPI;

	/// <summary>
	/// The free-spin background sound of a slot with respins: it also plays through the respins,
	/// and stops after them unless free spins or auto spins go on.
	/// </summary>
	internal class RespinsFreeSpinsBgSoundComponent : AlternativeFreeSpinsBgSoundComponent
	{
		private RespinsStateMachine<SpinResponse> _respinsStateMachine;

		public RespinsFreeSpinsBgSoundComponent(string playSoundState, string stopSoundState, params string[] freeSpinSoundNames)
			: base(playSoundState, stopSoundState, freeSpinSoundNames)
		{
		}

		public override void Subscribe()
		{
			base.Subscribe();
			_respinsStateMachine = MachineEnvironment.GetGameStateMachine<RespinsStateMachine<SpinResponse>>();
			if (_respinsStateMachine != null)
			{
				_respinsStateMachine.BeginRespins.Entered += OnRespinsBegin;
				_respinsStateMachine.EndOfRespins.Exited += OnRespinsEnd;
			}
		}

		public override void Unsubscribe()
		{
			base.Unsubscribe();
			if (_respinsStateMachine != null)
			{
				_respinsStateMachine.BeginRespins.Entered -= OnRespinsBegin;
				_respinsStateMachine.EndOfRespins.Exited -= OnRespinsEnd;
				_respinsStateMachine = null;
			}
		}

		private void OnRespinsBegin()
		{
			// Already playing in free spins and auto spins.
			if (!MachineEnvironment.SlotState.IsFreespins && !IsAutoSpins)
			{
				PlayFreeSpinsBgSound();
			}
		}

		private void OnRespinsEnd()
		{
			if (!MachineEnvironment.SlotState.IsFreespins && !IsAutoSpins)
			{
				StopFreeSpinsBgSound();
			}
		}
	}
}
