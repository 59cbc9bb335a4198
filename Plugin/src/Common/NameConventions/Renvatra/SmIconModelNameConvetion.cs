/*
 * Builds icon asset and sound names by appending the icon index minus one to a pattern the caller
 * passes in. Sound names always use the static pattern.
 */
using ReelsEngine;

namespace Plugin.Common.NameConventions.Renvatra
{
	public class SmIconModelNameConvetion : IIconNameConvention
	{
		private readonly string _staticPattern;
		private readonly string _animatedPattern;

		public SmIconModelNameConvetion(string staticPattern, string animatedPattern)
		{
			_staticPattern = staticPattern;
			_animatedPattern = animatedPattern;
		}

		public string GetName(int iconIndex, bool isAnimated)
		{
			// With static pattern P, index 3 gives P2 and index 1 gives P0.
			iconIndex--;
			return isAnimated ? _animatedPattern + iconIndex : _staticPattern + iconIndex;
		}

		public string GetSoundName(int iconIndex)
		{
			iconIndex--;
			return _staticPattern + iconIndex;
		}
	}
}
