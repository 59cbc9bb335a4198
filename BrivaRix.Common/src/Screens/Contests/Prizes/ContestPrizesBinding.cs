/*
 * Binds a list of prize amounts to ContestPrizeItem rows, creating each row with the shared
 * content manager.
 */
namespace BrivaRix.Common.Screens.Contests.Prizes
{
    using BrivaRix.Common.Screens.Popups;

    using Evtero.Content;

    using Slots.Common.Utils;
    using Evtero.MVC;
    using Evtero;

    internal class ContestPrizesBinding : SimpleDataViewBinding<ContestPrizeItem, double>
    {
        private readonly IContentManager _contentManager;

        public ContestPrizesBinding(IContentManager contentManager)
        {
            _contentManager = contentManager;
        }

        protected override void SetDataOverride(ContestPrizeItem sceneItem, double data, Index index)
        {
            // Rows are zero-based but places start at one, so row 0 shows place 1.
            sceneItem.SetData(index.Row + 1, data);
        }

        protected override ContestPrizeItem CreateSceneItem()
        {
            return new ContestPrizeItem(_contentManager);
        }
    }
}
