/*
 * Base for popups: loads the scene resource at scenePath and builds its object named root into
 * RootSceneObject. It also creates a TaskCompletionSource that nothing here completes, so it stays
 * pending until other code sets it.
 */
using Evtero;
using Evtero.SceneV2;
using Evtero.Scene;
using Evtero.Content;
using Evtero.Entities;



using ReelsEngine.BaseGame;
using Slots.Common;
using Slots.Common.Plugin.Model;

using System.Threading.Tasks;

namespace Plugin.Common.Slot.Components.PopupsComponents
{
    public class BaseSlotPopup
    {
        private const string ROOT = "root";

        public readonly SceneObject RootSceneObject;
        public readonly TaskCompletionSource<bool> TaskCompletionSource;

        protected BaseSlotPopup(IContentManager contentManager, SceneBuilder builder, string scenePath)
        {
            var sceneResource = contentManager.Load<Evtero.SceneV2.Resource.SceneResource>(scenePath);
            RootSceneObject = builder.BuildSceneObject<SceneObject>(ROOT, sceneResource);
            TaskCompletionSource = new TaskCompletionSource<bool>();
        }
    }
}
