/*
 * Supplies rows to the contest rank table. The list asks for new ContestRankItem rows, then fills
 * each one with its data and the web image held for that index. The avatar address comes from each
 * data item, at the binding's ImageSize.
 */
using System;
using BrivaRix.Common.Screens.Contests.Rank;
using BrivaRix.Common.Screens.Contests.Data;
using BrivaRix.Common.Screens.Popups;
using Evtero;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.MVC;
using Index = Evtero.MVC.Index;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;

namespace BrivaRix.Common.Screens.Contests.Rank
{
    /// <summary>
    /// Binds the contest rank list and loads player avatars from the web for items of ImageSize.
    /// </summary>
    class ContestRankBinding : SimpleDataViewBindingWithWebImage<ContestRankItem, ContestRankItemData>
    {
        private readonly IContentManager _contentManager;

        public ContestRankBinding(IContentManager contentManager) : base(Static.Game, 3, 1)
        {
            // Kept so that every row created later can load its own scene.
            _contentManager = contentManager;
        }

        protected override void SetDataOverride(ContestRankItem sceneItem, ContestRankItemData data, Index index)
        {
            // The image is looked up by row index, so it must belong to the same row as the data.
            sceneItem.SetData(data, GetWebImage(index));
        }

        protected override ContestRankItem CreateSceneItem()
        {
            return new ContestRankItem(_contentManager);
        }

        protected override string GetUri(ContestRankItemData model)
        {
            // The address depends on ImageSize, so each avatar is requested at the size the
            // binding reports.
            return model.GetAvatarUri(ImageSize);
        }
    }
}
