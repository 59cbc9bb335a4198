/*
 * Extends the free-fall footer with reactions to the cascade messages from
 * Slot93FreeFallActionPlanBuilder, and with one skip exception.
 */
namespace Plugin.Common.Slot.Slot.Slot93
{
    using ReelsEngine.BaseGame.ReelNetAPI;

    using Plugin.Common.Slot.Footer;
    using Plugin.Common.Slot.ReelNetAPI;

    using Slots.Common;

    internal class Slot93FreeFallFooterComponent :
        FreeFallFooterComponent, 
        IListener<Slot93Events.SandFallShow>, 
        IListener<Slot93Events.GiantIconShow>
    {
        private ResponseWrapper _responseWrapper;

        public override void Load(LoadContext context)
        {
            base.Load(context);

            this._responseWrapper = context.ResponseWrapper;
        }

        protected override void ToSkip(SpinResponse response)
        {
            if (response.WinLines.Count == 1 && response.WinLines[0].LineIndex == 0)
            {
                return;
            }

            base.ToSkip(response);
        }

        public void Handle(Slot93Events.SandFallShow message)
        {
            this._freeFallFooter.ToBusySpin();
        }

        /// <summary>
        /// Converts the spin result held by the response wrapper stored in Load and skips to it, so
        /// the footer catches up when a giant icon appears.
        /// </summary>
        public void Handle(Slot93Events.GiantIconShow message)
        {
            this.ToSkipInternal(SpinResponseProvider.ToInternalSpinRespone(this._responseWrapper.SpinResult));
        }
    }
}
