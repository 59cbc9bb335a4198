/*
 * Builds index-keyed tables of static icons, animated icons and sounds by finding scene objects
 * whose names come from a name convention. Plain icons 0 to count-1 are collected first, then each
 * super symbol under its ComplexIndex. Both passes share the dictionaries, so complex indexes must
 * differ from plain indexes and from each other, since Dictionary.Add throws on a duplicate key.
 * Each found icon is moved into a new ReferenceModelSceneObject wrapper placed under its old
 * parent, and animated wrappers get a parallel action per animation name. Icon lookup falls back
 * from a plain index to the matching super symbol.
 */
using Evtero;
using Evtero.Scene;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System;

namespace ReelsEngine
{
	public class SymbolIconModel : IIconModel
	{
		/// <summary>
		/// Base name, then height, then width: a base name N with height 2 and width 1 gives
		/// "N_2x1".
		/// </summary>
		const string SymbolNameFormat = "{0}_{1}x{2}";

		public readonly IReadOnlyCollection<Symbol> Symbols;

		/// <summary>
		/// Uses the number of components directly under the icons scene as the icon count.
		/// </summary>
		public SymbolIconModel(SceneObject iconsScene, SceneObject soundsScene, IIconNameConvention nameConvention, IList<Symbol> superSymbols, params FastString[] animationNames)
			: this(	iconsScene, 
				   soundsScene,
		           iconsScene.Components.All.Count, 
		           nameConvention, 
		           superSymbols,
		           animationNames)
		{			
		}
				
		protected readonly IDictionary<int, SceneObject> _static = new Dictionary<int, SceneObject>();
		protected readonly IDictionary<int, SceneObject> _animated = new Dictionary<int, SceneObject>();
		protected readonly IDictionary<int, BaseSoundSceneObject> _sounds = new Dictionary<int, BaseSoundSceneObject>();

		public SymbolIconModel(SceneObject iconsScene, SceneObject soundsScene, int iconsCount, IIconNameConvention nameConvention, IList<Symbol> superSymbols, params FastString[] animationNames)
		{
			// Symbols must be set before CollectSymbols iterates it; ReadOnlyCollection throws on
			// a null list.
			Symbols = new ReadOnlyCollection<Symbol>(superSymbols);

			CollectIcons(iconsScene, soundsScene, iconsCount, nameConvention, animationNames);
			CollectSymbols(iconsScene, soundsScene, nameConvention, animationNames);
		}

		void CollectIcons(SceneObject icons, SceneObject soundsScene, int iconsCount, IIconNameConvention nameConvention, FastString[] animationNames)
		{
			for (int iconIndex = 0; iconIndex < iconsCount; iconIndex++)
			{
				var staticId = GetStaticIconName(iconIndex, nameConvention);
				var animationId = GetAnimatedIconName(iconIndex, nameConvention);
				var soundId = GetIconSoundName(iconIndex, nameConvention);

				CreateIcon(iconIndex, icons, staticId, animationId, animationNames);
				CreateIconSound(iconIndex, soundsScene, soundId);
			}
		}

		void CollectSymbols(SceneObject icons, SceneObject soundsScene, IIconNameConvention nameConvention, FastString[] animationNames)
		{
			foreach (var symbol in Symbols)
			{
				var staticId = GetStaticSymbolName(symbol, nameConvention);
				var animationId = GetAnimatedSymbolName(symbol, nameConvention);
				var soundId = GetSymbolSoundName(symbol, nameConvention);

				CreateSymbol(symbol, icons, staticId, animationId, animationNames);
				CreateSymbolSound(symbol, soundsScene, soundId);
			}
		}

		protected virtual string GetStaticIconName(int index, IIconNameConvention nameConvention)
		{
			return nameConvention.GetName(index, false);
		}

		protected virtual string GetAnimatedIconName(int index, IIconNameConvention nameConvention)
		{
			return nameConvention.GetName(index, true);
		}


		protected virtual string GetIconSoundName(int index, IIconNameConvention nameConvention)
		{
			return nameConvention.GetSoundName(index);
		}

		protected virtual string GetStaticSymbolName(Symbol symbol, IIconNameConvention nameConvention)
		{
			return string.Format(SymbolNameFormat, nameConvention.GetName(symbol.Index, false), symbol.Height, symbol.Width);
		}

		protected virtual string GetAnimatedSymbolName(Symbol symbol, IIconNameConvention nameConvention)
		{
			return string.Format(SymbolNameFormat, nameConvention.GetName(symbol.Index, true), symbol.Height, symbol.Width);
		}

		protected virtual string GetSymbolSoundName(Symbol symbol, IIconNameConvention nameConvention)
		{
			return string.Format(SymbolNameFormat, nameConvention.GetSoundName(symbol.Index), symbol.Height, symbol.Width);
		}


		/// <summary>
		/// Missing static or animated objects are skipped, so a symbol may have only one of the
		/// two.
		/// </summary>
		protected virtual void CreateSymbol(Symbol symbol, SceneObject icons, string staticId, string animatedId, FastString[] animationNames)
		{
			
			var complexIndex = symbol.ComplexIndex;
			var staticSymol = icons.FindById<SceneObject>(staticId);
			var animatedSymbol = icons.FindById<SceneObject>(animatedId);
			
			if (staticSymol != null)
			{
				var wrap = CreateStaticSymbolWrap(symbol, staticSymol);

				_static.Add(complexIndex, wrap);
			}

			if (animatedSymbol != null)
			{
				var wrap = CreateAnimatedSymbolWrap(symbol, animatedSymbol, animationNames);
				_animated.Add(complexIndex, wrap);
			}
		}

		protected virtual void CreateIcon(int index, SceneObject icons, string staticId, string animationId, FastString[] animationNames)
		{
			var staticIcon = icons.FindById<SceneObject>(staticId);
            var animatedIcon = icons.FindById<SceneObject>(animationId);

			if (staticIcon != null)
			{
				var wrap = CreateStaticIconWrap(index, staticIcon);
				
				_static.Add(index, wrap);
			}

			if (animatedIcon != null)
			{
				var wrap = CreateAnimatedIconWrap(index, animatedIcon, animationNames);
				_animated.Add(index, wrap);
			}
		}

		protected virtual SceneObject CreateStaticSymbolWrap(Symbol symbol, SceneObject staticSymol)
		{
			return CreateStaticIconWrap(symbol.ComplexIndex, staticSymol);
		}

		/// <summary>
		/// The icon's parent must be a SceneObject, since the cast result is used unchecked. Detach
		/// leaves the icon intact so it can be re-added under the wrapper, which then takes its
		/// place under the old parent.
		/// </summary>
		protected virtual SceneObject CreateStaticIconWrap(int index, SceneObject staticIcon)
		{
			var reference = new ReferenceModelSceneObject(staticIcon.Game, null);

			var oldParent = staticIcon.Parent as SceneObject;

			oldParent.RemoveChild(staticIcon, ComponentRemoveMode.Detach);

			reference.AddChild(staticIcon);

			oldParent.AddChild(reference);

			return reference;
		}

		protected virtual SceneObject CreateAnimatedSymbolWrap(Symbol symbol, SceneObject animatedSymbol, FastString[] animationNames)
		{
			return CreateAnimatedIconWrap(symbol.ComplexIndex, animatedSymbol, animationNames);
		}

		protected virtual SceneObject CreateAnimatedIconWrap(int index, SceneObject animatedIcon, FastString[] animationNames)
		{
			var reference = new ReferenceModelSceneObject(animatedIcon.Game, null);

			var oldParent = animatedIcon.Parent as SceneObject;

			oldParent.RemoveChild(animatedIcon, ComponentRemoveMode.Detach);

			reference.AddChild(animatedIcon);

			oldParent.AddChild(reference);

			// Runs on the wrapper after the icon is its child, so actions are collected through
			// the new hierarchy.
			foreach (var animName in animationNames)
			{
				CollectAction(reference, animName);
			}

			return reference;
		}

		void CreateIconSound(int index, SceneObject soundsScene, string soundId)
		{
			var soundObject = soundsScene.FindById<SceneObject>(soundId);

			if (soundObject != null)
			{
				// Accepts the object itself when it is a sound, otherwise its first component,
				// which must exist; a non-sound result is skipped.
				var sound = (soundObject as BaseSoundSceneObject) ??
					(soundObject.Components.All[0] as BaseSoundSceneObject);

				if (sound != null)
				{
					_sounds.Add(index, sound);
				}
			}
		}

		void CreateSymbolSound(Symbol symbol, SceneObject soundsScene, string soundId)
		{
			CreateIconSound(symbol.ComplexIndex, soundsScene, soundId);
		}

		/// <summary>
		/// Replaces any action stored under the name. "repeated" is overwritten on each call, so
		/// after the loop it repeats only the last animation name's action.
		/// </summary>
		protected void CollectAction(SceneObject icon, FastString animName)
		{
			var parallelAction = icon.CollectParallelAction(animName);

			icon.Actions.Remove(animName);
			icon.Actions.Add(animName, parallelAction);
			icon.Actions["repeated"] = new Evtero.Actions.RepeatAction(parallelAction);
		}

		/// <summary>
		/// Counts every static entry, super symbols included, whatever the reel.
		/// </summary>
		public virtual int IconCount(int reelIndex)
		{
			return _static.Count;
		}

		/// <summary>
		/// Tries the index directly, then the ComplexIndex of the first super symbol whose Index
		/// matches; null if neither is registered.
		/// </summary>
		public virtual SceneObject Icon(int iconIndex, bool animated, int reelIndex = 0)
		{
			var icon = GetIcon(iconIndex, animated);
            if (icon != null)
            {
                return icon;
            }

            var symbol = GetSymbolIndex(iconIndex);
            if (symbol >= 0)
            {
                var symbolIcon = GetIcon(symbol, animated);
                if (symbolIcon != null)
                {
                    return symbolIcon;
                }
            }

			return null;
		}

	    private SceneObject GetIcon(int iconIndex, bool animated)
	    {
	        SceneObject result;

            if (animated)
            {
                _animated.TryGetValue(iconIndex, out result);
            }
            else
            {
                _static.TryGetValue(iconIndex, out result);
            }

	        return result;
	    }

	    private int GetSymbolIndex(int iconIndex)
	    {
	        var symbol = Symbols.FirstOrDefault(s => s.Index == iconIndex);
	        if (symbol != null)
	        {
	            return symbol.ComplexIndex;
	        }
	        return -1;
	    }

	    /// <summary>
	    /// Null when no sound was registered for the index.
	    /// </summary>
	    public BaseSoundSceneObject GetIconSound(int iconIndex)
		{
			BaseSoundSceneObject sound;

			_sounds.TryGetValue(iconIndex, out sound);

			return sound;
		}
	}
}
