/*
 * Caches the slot state in Initialize, then uses its IsAutospins flag to choose between the
 * free-spin and regular spin config and sound model. Initialize must run before either helper,
 * because both read the cached state.
 */
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using Plugin.Common.Slot.Common.Infra;
using Plugin.Common.Slot.Components;

namespace Plugin.Common.Slot.Actions.Components
{
	internal class AnimationComponentBase : SlotComponent 
	{
		public AnimationComponentBase()
			: base()
		{
		}

		public override void Initialize()
		{
			this._slotState = this.MachineEnvironment.SlotState;
		}

		protected ISpinConfig GetRegularSpinConfig()
		{
			return (!this._slotState.IsAutospins) ? this.MachineEnvironment.GameConfig.RegularSpinConfig : this.MachineEnvironment.GameConfig.FreeSpinConfig;
		}

		protected IReelSoundModel GetRegularSoundModel()
		{
			return (!this._slotState.IsAutospins) ? this.MachineEnvironment.RegularSpinSoundModel : this.MachineEnvironment.FreeSpinSoundModel;
		}

		protected SlotStateProvider _slotState;
	}
}
