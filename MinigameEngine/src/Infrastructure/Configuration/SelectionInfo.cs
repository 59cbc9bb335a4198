using System.Collections.Generic;
using System.Linq;

namespace MinigameEngine.Infrastructure.Configuration
{
	/// <summary>
	/// The pickable items of a round (index and scene id of each) and which of them are picked.
	/// </summary>
	public class SelectionInfo
	{
		private readonly List<int> _allIndex;
		private readonly List<string> _allId;
		private readonly List<int> _selectedIndex = new List<int>();
		private readonly List<string> _selectedId = new List<string>();

		public SelectionInfo(IEnumerable<int> indexes, IEnumerable<string> ids)
		{
			_allIndex = indexes.ToList();
			_allId = ids.ToList();
			CurrentSelectedIndex = -1;
		}

		public bool IsRestored { get; set; }

		public List<int> AllIndex
		{
			get { return _allIndex.ToList(); }
		}

		public List<string> AllId
		{
			get { return _allId.ToList(); }
		}

		public int CurrentSelectedIndex { get; private set; }

		public string CurrentSelectedId { get; private set; }

		public List<int> AllSelectedIndex
		{
			get { return _selectedIndex.ToList(); }
		}

		public List<string> AllSelectedId
		{
			get { return _selectedId.ToList(); }
		}

		public List<int> NotSelectedIndex
		{
			get { return _allIndex.Except(_selectedIndex).ToList(); }
		}

		public List<string> NotSelectedId
		{
			get { return _allId.Except(_selectedId).ToList(); }
		}

		/// <summary>
		/// Records a pick; it becomes the current one. A pick already recorded is not added twice.
		/// </summary>
		public void Select(int index, string id)
		{
			if (!_selectedIndex.Contains(index))
			{
				_selectedIndex.Add(index);
			}
			if (id != null && !_selectedId.Contains(id))
			{
				_selectedId.Add(id);
			}
			CurrentSelectedIndex = index;
			CurrentSelectedId = id;
		}

		/// <summary>
		/// Takes over the picks of a restored selection, in their order.
		/// </summary>
		public void RestoreSelect(SelectionInfo restored)
		{
			var indexes = restored.AllSelectedIndex;
			var ids = restored.AllSelectedId;
			for (int i = 0; i < indexes.Count; i++)
			{
				Select(indexes[i], i < ids.Count ? ids[i] : null);
			}
		}
	}
}
