/*
 * Restarts the slot with a fresh start-game request when free spins end or free spins are gifted,
 * then broadcasts a CabaretRougeRespins.Restored message with the new view reels. A cancelled
 * request or a null response ends the restart without any message.
 */
using System;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.EventArgs.FreeSpins;
using Slots.Common;

namespace Plugin.Common.Slot.Slot.Slot94
{
    internal class CabaretRougeStartGameRequestorComponent : StartGameRequestorComponent, IListener<GiftFreeSpins>
    {
        /// <summary>
        /// Being async void, the override returns to its caller at the first await and the restart
        /// completes afterwards.
        /// </summary>
        protected override async void OnEndFreeSpins(SpinResponse current, SpinResponse previous)
        {
            await RestartSlot();
        }

        private async System.Threading.Tasks.Task RestartSlot()
        {
            StartGameResponse response;
            try
            {
                response = await DoStartGameRequestAsync();
            }
            catch (OperationCanceledException)
            {
                return;
            }
            if (response == null)
            {
                return;
            }
            MachineEnvironment.EventAggregator.SendMessageAsync(new CabaretRougeRespins.Restored(response.SpinResponse.ViewReels));
        }

        public override void Subscribe()
        {
            base.Subscribe();
            MachineEnvironment.EventAggregator.AddListener(this);
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();
            MachineEnvironment.EventAggregator.RemoveListener(this);
        }

        public async void Handle(GiftFreeSpins message)
        {
            if (message.FreeSpin)
            {
                // The added reference keeps the gift flow's awaiter held until the restart request
                // and its broadcast are done.
                message.Awaiter.AddRef();
                await RestartSlot();
                message.Awaiter.Release();
            }
        }
    }
}
