using System.Collections.Generic;
using System.IO;

namespace Evtero.Content
{
	/// <summary>
	/// Groups several content managers under one parent: a name is looked for in the added managers
	/// in the order they were added, then in the parent. The added managers are disposed with the
	/// node; the parent is not.
	/// </summary>
	public class ContentManagerNode : IHierarchicContentManager
	{
		private readonly List<IContentManager> _contents = new List<IContentManager>();

		public IContentManager Parent { get; private set; }

		public object Tag { get; set; }

		public ContentManagerNode(IContentManager parent)
		{
			Parent = parent;
		}

		public void AddContent(IContentManager contentManager)
		{
			lock (_contents)
			{
				_contents.Add(contentManager);
			}
		}

		public void RemoveContent(IContentManager contentManager)
		{
			lock (_contents)
			{
				_contents.Remove(contentManager);
			}
		}

		public T Load<T>(string name, object instance = null)
		{
			foreach (IContentManager content in Contents())
			{
				T result = content.Load<T>(name, instance);
				if (result != null)
				{
					return result;
				}
			}
			return Parent != null ? Parent.Load<T>(name, instance) : default(T);
		}

		public Stream OpenStream(string name)
		{
			foreach (IContentManager content in Contents())
			{
				Stream stream = content.OpenStream(name);
				if (stream != null)
				{
					return stream;
				}
			}
			return Parent != null ? Parent.OpenStream(name) : null;
		}

		public void UnLoad(string name)
		{
			foreach (IContentManager content in Contents())
			{
				content.UnLoad(name);
			}
		}

		public void UnLoad()
		{
			foreach (IContentManager content in Contents())
			{
				content.UnLoad();
			}
		}

		public void Dispose()
		{
			foreach (IContentManager content in Contents())
			{
				content.Dispose();
			}
			lock (_contents)
			{
				_contents.Clear();
			}
		}

		private IContentManager[] Contents()
		{
			lock (_contents)
			{
				return _contents.ToArray();
			}
		}
	}
}
