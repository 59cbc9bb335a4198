using System;
using System.IO;
using System.Linq;
using Evtero.Storage;

namespace Evtero.Content
{
	/// <summary>
	/// Reads files from the device's own file system rather than a package. A name that one of the
	/// path resolver's fonts ends with is read from that font's path ('$' marks a platform name and
	/// is dropped).
	/// </summary>
	public class ResolvingFileContentManager : ContentManager
	{
		private readonly IPathResolver _pathResolver;

		public ResolvingFileContentManager(Game game, IPathResolver pathResolver)
			: base(game, new FileStorage(null))
		{
			_pathResolver = pathResolver;
		}

		public override Stream OpenStream(string name)
		{
			return base.OpenStream(Resolve(name));
		}

		public override bool Contains(string name)
		{
			return base.Contains(Resolve(name));
		}

		private string Resolve(string name)
		{
			if (name == null || _pathResolver == null || _pathResolver.Fonts == null)
			{
				return name;
			}
			var font = _pathResolver.Fonts.FirstOrDefault(f => f.EndsWith(Path.GetFileName(name), StringComparison.OrdinalIgnoreCase));
			return font == null ? name : font.TrimStart('$');
		}
	}
}
