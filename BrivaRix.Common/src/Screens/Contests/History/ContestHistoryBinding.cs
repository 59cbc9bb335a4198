/*
 * Supplies the contest-history list with rows: CreateSceneItem builds each row from the stored
 * content manager, and SetDataOverride passes a history entry to that row's SetData.
 */
namespace BrivaRix.Common.Screens.Contests.History
{
    using Screens.Contests.Data;

    using BrivaRix.Common.Screens.Popups;

    using Evtero;
    using Evtero.Content;
    using Evtero.MVC;

    /// <summary>
    /// Binds each winning-history entry to a reusable ContestHistoryItem row. The row index is not
    /// used.
    /// </summary>
    internal class ContestHistoryBinding : SimpleDataViewBinding<ContestHistoryItem, ContestWinningHistoryItemData>
    {
        private readonly IContentManager _contentManager;

        public ContestHistoryBinding(IContentManager contentManager)
        {
            _contentManager = contentManager;
        }

        protected override void SetDataOverride(ContestHistoryItem sceneItem, ContestWinningHistoryItemData data, Index index)
        {
	        // Rebinding a reused row runs SetData again, which moves the entry's single machine
	        // button into this row and shows the share button again if a share action exists.
	        sceneItem.SetData(data);
        }

        protected override ContestHistoryItem CreateSceneItem()
        {
            return new ContestHistoryItem(_contentManager);
        }
    }
}
