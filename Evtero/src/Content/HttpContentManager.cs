using System;
using System.IO;
using Evtero.Graphics;
using Evtero.Storage;

namespace Evtero.Content
{
	/// <summary>
	/// Loads resources named by their URL from a storage that fetches them over HTTP. An image is
	/// asked for as a SpriteFrameSheet of one frame. ResourceLoadFailed tells the URL of each
	/// resource that could not be had.
	/// </summary>
	public class HttpContentManager : ContentManager
	{
		public event Action<string> ResourceLoadFailed;

		public HttpContentManager(Game game, IStorage storage)
			: base(game, storage)
		{
		}

		public override T Load<T>(string name, object instance = null)
		{
			T result;
			try
			{
				if (typeof(T) == typeof(SpriteFrameSheet))
				{
					using (Stream stream = OpenStream(name))
					{
						result = stream == null ? default(T)
							: (T)(object)SpriteFrameSheetReader.ReadTexture(stream, ContentProviderFactory, Game != null ? Game.Platform : null);
					}
				}
				else
				{
					result = base.Load<T>(name, instance);
				}
			}
			catch (NotSupportedException)
			{
				throw;
			}
			catch (Exception)
			{
				// A broken download or an undecodable image counts as a failed load.
				result = default(T);
			}
			if (result == null)
			{
				Action<string> handler = ResourceLoadFailed;
				if (handler != null)
				{
					handler(name);
				}
			}
			return result;
		}
	}
}
