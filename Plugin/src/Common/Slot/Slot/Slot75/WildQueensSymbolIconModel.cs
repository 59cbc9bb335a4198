/*
 * Symbol icon model that names static, animated and sound resources. Each name joins the
 * convention's name with the symbol's height, then its width. For example, name "w" with height 2
 * and width 1 gives "w21". The base receives the number of components in the icons scene.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Scene;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot75
{
	internal class WildQueensSymbolIconModel : SymbolIconModel
	{
		public WildQueensSymbolIconModel(SceneObject iconsScene, SceneObject soundsScene, IIconNameConvention nameConvention, IList<Symbol> superSymbols, params FastString[] animationNames)
			: base(iconsScene, soundsScene, iconsScene.Components.All.Count, nameConvention, superSymbols, animationNames)
		{
		}

		/// <summary>
		/// Virtual so that a subclass can change the format. Whatever the pattern, the arguments
		/// stay name, height, width.
		/// </summary>
		protected virtual string SymbolNamePattern { get { return "{0}{1}{2}";} }

		protected override string GetStaticSymbolName(Symbol symbol, IIconNameConvention nameConvention)
		{
			return string.Format(SymbolNamePattern, nameConvention.GetName(symbol.Index, false), symbol.Height, symbol.Width);
		}

		protected override string GetAnimatedSymbolName(Symbol symbol, IIconNameConvention nameConvention)
		{
			return string.Format(SymbolNamePattern, nameConvention.GetName(symbol.Index, true), symbol.Height, symbol.Width);
		}

		protected override string GetSymbolSoundName(Symbol symbol, IIconNameConvention nameConvention)
		{
			return string.Format(SymbolNamePattern, nameConvention.GetSoundName(symbol.Index), symbol.Height ,symbol.Width);
		}
	}
}
