/*
 * Base for states that settle the game with the server. Collect and Close both go through one
 * routine, which picks the matching game-service call and runs it through the request facade's
 * retry helper while a global overlay is shown. The response is then fed back into the context. An
 * OperationCanceledException from the request is swallowed, so a cancelled request leaves the
 * context data unchanged and the calling state carries on.
 */
#region

using System;
using System.Threading.Tasks;
using Slots.Common.Lobby.Model.DOS;

#endregion

namespace BrivaRix.Common.Stages.DOS.DosStates
{
    public abstract class DosCollectableState : IDosState
    {
        public abstract Task Handle(IDosContext dosContext);

        protected async Task Collect(IDosContext dosContext)
        {
            await CollectInternal(dosContext, DosCollectType.Collect);
        }

        protected async Task Close(IDosContext dosContext)
        {
            await CollectInternal(dosContext, DosCollectType.Close);
        }

        private async Task CollectInternal(IDosContext dosContext, DosCollectType requestType)
        {
            try
            {
                // The delegate is only chosen here; no request is sent until the retry helper
                // invokes it.
                var task = SelectRequestDelegate(dosContext, requestType);
                // The overlay is disposed when the using block ends, including when the request
                // throws, so it does not stay up after a cancellation.
                using (dosContext.OverlayManager.ShowGlobalOverlay())
                {
                    DOSCollectResponse response =
                        await
                            dosContext.RequestFacade.CallAndRepeatWhileFails(async () => await task.Invoke(),
                                dosContext.DosScreen, dosContext.DosToken, showNetworkDialog: false);
                    // UpdateData runs only after a response arrives; on cancellation this line is
                    // skipped.
                    dosContext.UpdateData(response);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Only DosCollectType.Collect maps to CollectDOS; every other value maps to CloseDos.
        /// </summary>
        private Func<Task<DOSCollectResponse>> SelectRequestDelegate(IDosContext dosContext, DosCollectType requestType)
        {
            if (requestType == DosCollectType.Collect)
            {
                return dosContext.GameService.CollectDOS;
            }
            else
            {
                return dosContext.GameService.CloseDos;
            }
        }
    }
}
