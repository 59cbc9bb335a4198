using System.IO;
using Evtero.Storage;

namespace Evtero.Content
{
	/// <summary>
	/// A content manager whose missing names are asked of its parent. The parent is not owned:
	/// disposing the child leaves it as it is.
	/// </summary>
	public class HierarchicContentManager : ContentManager, IHierarchicContentManager
	{
		public IContentManager Parent { get; private set; }

		public HierarchicContentManager(Game game, IStorage storage)
			: this(null, game, storage)
		{
		}

		public HierarchicContentManager(IContentManager parent, Game game, IStorage storage)
			: base(game, storage)
		{
			Parent = parent;
		}

		public override T Load<T>(string name, object instance = null)
		{
			if (Parent == null || Contains(name))
			{
				return base.Load<T>(name, instance);
			}
			return Parent.Load<T>(name, instance);
		}

		public override Stream OpenStream(string name)
		{
			Stream stream = base.OpenStream(name);
			if (stream == null && Parent != null)
			{
				stream = Parent.OpenStream(name);
			}
			return stream;
		}
	}
}
