using System;
using System.Collections.Generic;
using System.IO;
using Evtero.Storage;
using XLog;

namespace Evtero.Content
{
	/// <summary>
	/// Loads resources by name from one storage, reading each through the type reader for the type
	/// asked. Loaded resources are kept per name and type until UnLoad or Dispose, which dispose
	/// them. The storage is owned and disposed with the manager.
	/// </summary>
	public class ContentManager : IContentManager
	{
		private static readonly Dictionary<Type, object> _readers = FindReaders();

		private readonly Dictionary<string, Dictionary<Type, object>> _assets = new Dictionary<string, Dictionary<Type, object>>();

		private IContentProvidersFactory _contentProviderFactory;

		private bool _isDisposed;

		public Game Game { get; private set; }

		public IStorage Storage { get; private set; }

		public object Tag { get; set; }

		/// <summary>
		/// The platform's factory unless one was set; without a platform, the engine's own.
		/// </summary>
		public IContentProvidersFactory ContentProviderFactory
		{
			get
			{
				if (_contentProviderFactory == null)
				{
					if (Game != null && Game.Platform != null)
					{
						_contentProviderFactory = Game.Platform.ContentProviderFactory;
					}
					if (_contentProviderFactory == null)
					{
						_contentProviderFactory = new ContentProvidersFactory();
					}
				}
				return _contentProviderFactory;
			}
			set
			{
				_contentProviderFactory = value;
			}
		}

		public ContentManager(Game game, IStorage storage)
		{
			Game = game;
			Storage = storage;
		}

		/// <summary>
		/// Returns null when the storage has no stream of that name or the reader gives nothing. A
		/// type no reader handles throws NotSupportedException.
		/// </summary>
		public virtual T Load<T>(string name, object instance = null)
		{
			if (_isDisposed)
			{
				throw new ObjectDisposedException(ToString());
			}
			if (name == null)
			{
				return default(T);
			}
			object cached;
			if (TryGetLoaded(name, typeof(T), out cached))
			{
				return (T)cached;
			}
			IContentTypeReader<T> reader = GetReader<T>();
			T result;
			using (Stream stream = OpenStream(name))
			{
				if (stream == null)
				{
					return default(T);
				}
				result = reader.ReadType(new ContentReader(this, stream, name), instance);
			}
			if (result == null)
			{
				LogManager.Default.GetLogger("Content").Warn(string.Format("'{0}' could not be read as {1}", name, typeof(T).Name));
			}
			else
			{
				lock (_assets)
				{
					Dictionary<Type, object> byType;
					if (!_assets.TryGetValue(name, out byType))
					{
						byType = new Dictionary<Type, object>();
						_assets.Add(name, byType);
					}
					byType[typeof(T)] = result;
				}
			}
			return result;
		}

		public virtual Stream OpenStream(string name)
		{
			if (_isDisposed)
			{
				throw new ObjectDisposedException(ToString());
			}
			return (Storage != null && name != null) ? Storage.OpenStream(name) : null;
		}

		/// <summary>
		/// True when this manager's own storage holds the name, or it was loaded here already.
		/// </summary>
		public virtual bool Contains(string name)
		{
			if (name == null)
			{
				return false;
			}
			lock (_assets)
			{
				if (_assets.ContainsKey(name))
				{
					return true;
				}
			}
			return Storage != null && Storage.StreamExists(name);
		}

		public virtual void UnLoad(string name)
		{
			Dictionary<Type, object> byType;
			lock (_assets)
			{
				if (name == null || !_assets.TryGetValue(name, out byType))
				{
					return;
				}
				_assets.Remove(name);
			}
			foreach (object asset in byType.Values)
			{
				IDisposable disposable = asset as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
		}

		public void UnLoad()
		{
			List<string> names;
			lock (_assets)
			{
				names = new List<string>(_assets.Keys);
			}
			foreach (string name in names)
			{
				UnLoad(name);
			}
		}

		/// <summary>
		/// Resolves relativeName against the folder of assetName: "fonts/a.fnt" and "a.png" give
		/// "fonts/a.png".
		/// </summary>
		public string MakeAssetPath(string assetName, string relativeName)
		{
			int slash = assetName == null ? -1 : assetName.Replace('\\', '/').LastIndexOf('/');
			return slash < 0 ? relativeName : assetName.Substring(0, slash + 1) + relativeName;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (_isDisposed || !disposing)
			{
				return;
			}
			_isDisposed = true;
			UnLoad();
			IDisposable storage = Storage as IDisposable;
			if (storage != null)
			{
				storage.Dispose();
			}
		}

		public override string ToString()
		{
			return string.Format("{0}({1}, {2})", GetType().Name, Tag, Storage);
		}

		protected bool TryGetLoaded(string name, Type type, out object asset)
		{
			lock (_assets)
			{
				Dictionary<Type, object> byType;
				asset = null;
				return _assets.TryGetValue(name, out byType) && byType.TryGetValue(type, out asset);
			}
		}

		private static IContentTypeReader<T> GetReader<T>()
		{
			object reader;
			if (!_readers.TryGetValue(typeof(T), out reader))
			{
				throw new NotSupportedException("No content reader for " + typeof(T).FullName);
			}
			return (IContentTypeReader<T>)reader;
		}

		/// <summary>
		/// Every engine class implementing IContentTypeReader&lt;T&gt; with a parameterless
		/// constructor becomes the reader of its T.
		/// </summary>
		private static Dictionary<Type, object> FindReaders()
		{
			Dictionary<Type, object> readers = new Dictionary<Type, object>();
			foreach (Type type in typeof(ContentManager).Assembly.GetTypes())
			{
				if (!type.IsClass || type.IsAbstract || type.IsGenericTypeDefinition || type.GetConstructor(Type.EmptyTypes) == null)
				{
					continue;
				}
				foreach (Type face in type.GetInterfaces())
				{
					if (face.IsGenericType && face.GetGenericTypeDefinition() == typeof(IContentTypeReader<>))
					{
						readers[face.GetGenericArguments()[0]] = Activator.CreateInstance(type);
					}
				}
			}
			return readers;
		}
	}
}
