using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.Common.Slot.MultiEngine
{
	/// <summary>
	/// Desides engine active if all icons inside viewReels its in AllowedIcons
	/// </summary>
	internal class IconsRangeEngineDetector : IActivityEngineDetector
	{
		public IconsRangeEngineDetector(int[] allowedIcons)
		{
			_allowedIcons = allowedIcons;
		}

		/// <summary>
		/// True only if every icon on every reel is in the allowed list; an empty view counts as
		/// active.
		/// </summary>
		public bool IsActive(List<List<int>> viewReels)
		{
			return viewReels.All(r => r.All(i => Array.IndexOf(_allowedIcons, i) >= 0));
		}

		private readonly int[] _allowedIcons;
	}
}
