namespace Plugin.Common.Slot.RespinsSlot
{
	using Plugin.Common.Slot.Components;
	using Plugin.Common.Slot.Slot;
	using ReelsEngine.BaseGame.ReelNetAPI;

	/// <summary>
	/// Base of a game's respin animations: keeps the load context for Initialize, where the game
	/// builds its animation builder and hands it to SetAnimation.
	/// </summary>
	internal abstract class RespinsAnimationComponent : SlotComponent
	{
		protected LoadContext LoadContext;

		public override void Load(LoadContext context)
		{
			base.Load(context);
			LoadContext = context;
		}

		public override void Unload(LoadContext context)
		{
			base.Unload(context);
			LoadContext = null;
		}

		/// <summary>
		/// Each respin transition plays the builder's animation for it, built from the response
		/// when the transition runs. The last respin's reels stop like any other respin's.
		/// </summary>
		protected void SetAnimation(RespinsStateMachine<SpinResponse> machine, IRespinsAnimationBuilder builder)
		{
			machine.RespinsRecoveryToRespin.SetLazyAnimation(current => builder.RespinsRecoveryAnimation(current));
			machine.RespinsToMakeRequest.SetLazyAnimation(() => builder.RespinsToMakeRequestAnimation(machine.Stop.CurrentResponse));
			machine.MakeRequestToStopBeginRespins.SetLazyAnimation(current => builder.MakeRequestToStopBeginRespinsAnimation(current));
			machine.StopToBeginRespins.SetLazyAnimation(current => builder.StopToBeginRespinsAnimation(current));
			machine.MakeRequestToStopRespins.SetLazyAnimation(current => builder.MakeRequestToStopRespinsAnimation(current));
			machine.MakeRequestToEndRespins.SetLazyAnimation(current => builder.MakeRequestToStopRespinsAnimation(current));
			machine.StopToRespins.SetLazyAnimation(current => builder.StopToRespinsAnimation(current));
			machine.StopToEndRespins.SetLazyAnimation(current => builder.StopToEndRespinsAnimation(current));
		}
	}
}
