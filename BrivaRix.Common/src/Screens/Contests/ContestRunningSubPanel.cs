/*
 * Shows the running contest's ranking as a list of rank rows that cannot be scrolled, filled
 * through a ContestRankBinding. Update compares the incoming rank list with the rows already
 * shown, by player name and order. A different set or order of names drops the model and resets
 * the binding, and then a new model is built. The same names only refresh the existing model in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivaRix.Common.Screens.Contests.Rank;
using BrivaRix.Common.Screens.Contests.Data;
using BrivaRix.Common.Screens.Contests.Rank;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;

namespace BrivaRix.Common.Screens.Contests
{
    internal class ContestRunningSubPanel : ContestSubPanel
    {
        private readonly TableView _list;
        private readonly ContestRankBinding _binding;
        private SimpleListModel<ContestRankItemData> _dataModel;

        public override SceneObject SceneObject
        {
            get { return _list; }
        }

        public ContestRunningSubPanel(IContentManager contentManager, Size size)
        {
            _binding = new ContestRankBinding(contentManager);
            _list = UIUtils.CreateList(_binding, new Size(size.Width, size.Height), 1);
            // The replacement behaviour's handlers do nothing, so touch down, move and up never
            // scroll the list.
            _list.ScrollBehaviour = new DisableScrollBehavior();
        }

        public override void Update(ContestInfo contest)
        {
            var currentModel = (SimpleListModel<ContestRankItemData>)_list.DataModel;
            var dtoList = contest.Rank;
            // SequenceEqual with NameComparer is true only for lists of the same length with the
            // same names at each position. The same ten players with new points pass; a new player
            // or two players swapping places fails and forces a reset.
            if (currentModel == null || !currentModel.SequenceEqual(dtoList, new NameComparer()))
            {
                _list.DataModel = null;
                _dataModel = null;
                _binding.Reset();
            }

            // After a reset _dataModel is null, so this branch builds a fresh model. Names that
            // match in order imply equal counts, so unchanged rows fall through to the in-place
            // update below.
            if (_dataModel == null || _dataModel.RowsCount != contest.Rank.Count)
            {
                _dataModel = new SimpleListModel<ContestRankItemData>(dtoList);
                _list.DataModel = _dataModel;
                return;
            }

            _dataModel.Update(dtoList);
        }

        public override void Dispose()
        {
            _binding.Dispose();
            base.Dispose();
        }

        private class DisableScrollBehavior : ScrollBehavior
        {
            public override void Down(Vector2D position) { }

            public override void Move(Vector2D position, float dx, float dy, float dt, bool animated) { }

            public override void Up(Vector2D position, float dx, float dy, float dt) { }

            public override void SetParams(Size scrollSize, Size contentSize) { }
        }

        private class NameComparer : IEqualityComparer<ContestRankItemData>
        {
            public bool Equals(ContestRankItemData x, ContestRankItemData y)
            {
                // Rows are matched by Name alone, so changed points, prize or rank for the same
                // players still count as the same list.
                return x.Name == y.Name;
            }

            public int GetHashCode(ContestRankItemData obj)
            {
                return obj.Name.GetHashCode();
            }
        }
    }
}
