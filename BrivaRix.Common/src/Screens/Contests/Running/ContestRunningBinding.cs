/*
 * Fills the running-contests list with ContestRunningItem rows built with the stored content
 * manager. New and reused rows both get their data through SetData, and no web image is involved.
 */
using BrivaRix.Common.Screens.Contests.Data;
using BrivaRix.Common.Screens.Popups;
using Evtero.Content;
using Evtero.MVC;
using Evtero.Scene;

namespace BrivaRix.Common.Screens.Contests.Running
{
    /// <summary>
    /// Binds running contests to rows without web images; each row carries its own machine button.
    /// </summary>
    class ContestRunningBinding : SimpleDataViewBinding<ContestRunningItem, ContestRunningItemData>
    {
        private readonly IContentManager _contentManager;

        public ContestRunningBinding(IContentManager contentManager)
        {
            _contentManager = contentManager;
        }

        protected override void SetDataOverride(ContestRunningItem sceneItem, ContestRunningItemData data, Index index)
        {
            // Every bind calls SetData, which also resets the row's countdown and progress bar.
            sceneItem.SetData(data);
        }

        protected override ContestRunningItem CreateSceneItem()
        {
            return new ContestRunningItem(_contentManager);
        }
    }
}
