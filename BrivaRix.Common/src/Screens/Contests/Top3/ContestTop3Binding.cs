/*
 * Binds contest top-three data to ContestTop3Item rows. It creates the rows, asks each model for
 * an avatar URI sized to the row's image area, and hands each row its data with the web image
 * loaded for that row's index.
 */
using BrivaRix.Common.Screens.Contests.Rank;
using BrivaRix.Common.Screens.Contests.Data;
using BrivaRix.Common.Screens.Popups;
using Evtero.Content;
using Evtero.MVC;
using Evtero.Scene;

namespace BrivaRix.Common.Screens.Contests.Top3
{
    class ContestTop3Binding : SimpleDataViewBindingWithWebImage<ContestTop3Item, ContestTop3ItemData>
    {
        private readonly IContentManager _contentManager;

        public ContestTop3Binding(IContentManager contentManager) : base(Static.Game, 3, 1)
        {
            _contentManager = contentManager;
        }

        protected override void SetDataOverride(ContestTop3Item sceneItem, ContestTop3ItemData data, Index index)
        {
            sceneItem.SetData(data, GetWebImage(index));
        }

        protected override ContestTop3Item CreateSceneItem()
        {
            return new ContestTop3Item(_contentManager);
        }

        protected override string GetUri(ContestTop3ItemData model)
        {
            return model.GetAvatarUri(ImageSize);
        }
    }
}
