/*
 * Adapts a ScatterGameRequestAsync delegate to IScatterGameRequestor, which ScatterMinigamePopup
 * uses to send each pick; every request passes the selection straight to the delegate and returns
 * its task as is.
 */
using System.Threading.Tasks;

using Evtero;
using Evtero.Content;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.SceneV2.Widgets;

using Slots.Common.Plugin.Model;

using ReelsEngine.BaseGame.ReelNetAPI;

using Evtero.Scene;

using XLog;
using Evtero.Entities;
using Evtero.Actions;
using System.Runtime.CompilerServices;
using static Plugin.Common.Slot.Slot.LoadContext;

namespace Plugin.Common.Slot.Components.PopupsComponents
{
    /// <summary>
    /// Adapts a ScatterGameRequestAsync delegate to IScatterGameRequestor; the selection is passed
    /// through unchanged.
    /// </summary>
    public class ScatterGameRequestor : IScatterGameRequestor
    {
        private readonly ScatterGameRequestAsync _requestor;

        public ScatterGameRequestor(ScatterGameRequestAsync requestor)
        {
            _requestor = requestor;
        }

        public Task<ScatterResponse> SendScatterRequestAsync(int selection)
        {
            // A null delegate given to the constructor only shows up here, as a
            // NullReferenceException on the first request.
            return _requestor(selection);
        }
    }

}
