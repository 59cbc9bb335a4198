/*
 * Builds one composite Effect from a list of effect descriptions. ReadType gets the descriptions
 * from a provider for the stream. ReadEffect maps each description's runtime type to a capability
 * interface. CreateEffect then asks the game's EffectRegistrator for a single effect that
 * implements all those interfaces, and applies parameters from each description to it.
 * Descriptions with no mapping are left out of the interface list but still reach ApplyParams. The
 * mapping and parameter steps are virtual and can be overridden to handle more description types.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using Evtero.Graphics;
using Evtero.Scene;
using Evtero.Scene.Resource;

namespace Evtero.Content
{
	public class EffectsReader : IContentTypeReader<Effect>
	{
		public object ReadObject (ContentReader reader, object instance)
		{
			return ReadType (reader, instance);
		}

		public Effect ReadType (ContentReader reader, object instance)
		{
			Effect resultEffect = null;
			IEffectResourceProvider provider = reader.ContentManager.ContentProviderFactory.GetEffectResourceProvider (reader.BaseStream);
			if (provider != null) {
				IEnumerable resource = provider.GetEffectResource ();
				resultEffect = ReadEffect (resource, reader.ContentManager.Game.EffectRegistrator);
			}
			return resultEffect;
		}

		/// <summary>
		/// Only a description whose exact type is VertexColorEffect is acted on, and only when the
		/// created effect implements IColorModulation; every other description leaves the effect
		/// unchanged.
		/// </summary>
		protected virtual void ApplyParams (object description, Effect effect)
		{
			if (description.GetType() == typeof(VertexColorEffect)) {
				VertexColorEffect colorModulationDescription = description as VertexColorEffect;
				IColorModulation colorModulation = effect as IColorModulation;
				if (colorModulation != null) {
					colorModulation.TextureFunction = colorModulationDescription.TextureFunction;
				}
			}
		}

		private Effect CreateEffect (IEnumerable descriptions,
			List<Type> effectTypes, EffectRegistrator registrator)
		{
			Effect result = registrator.CreateEffect (effectTypes.ToArray());
			// A null effect from the registrator skips all parameter copying, so null is returned.
			if (result != null) {
				foreach (var description in descriptions) {
					ApplyParams (description, result);
				}
			}
			return result;
		}

		public Effect ReadEffect (IEnumerable descriptions, EffectRegistrator registrator)
		{
			// Example: BrightnessEffect, an unmapped description, then VertexColorEffect give the
			// interfaces IBrightness and IColorModulation, in that order. The descriptions are
			// enumerated a second time in CreateEffect.
			List<Type> effectTypes = new List<Type> ();
			foreach (var description in descriptions) {
				Type effectType = ResourceTypeToEffectType (description.GetType ());
				if (effectType != null) {
					effectTypes.Add (effectType);
				}
			}
			return CreateEffect (descriptions, effectTypes, registrator);
		}

		/// <summary>
		/// Types are compared exactly, so a subclass of a listed description type maps to null and
		/// is skipped.
		/// </summary>
		protected virtual Type ResourceTypeToEffectType (Type resourceType)
		{
			Type result = null;
			if (resourceType == typeof(VertexColorEffect)) {
				result = typeof(IColorModulation);
			} else if (resourceType == typeof(BrightnessEffect)) {
				result = typeof(IBrightness);
			} else if (resourceType == typeof(ContrastEffect)) {
				result = typeof(IContrast);
			} else if (resourceType == typeof(SaturationEffect)) {
				result = typeof(ISaturation);
			} else if (resourceType == typeof(HueEffect)) {
				result = typeof(IHue);
			} else if (resourceType == typeof(MaskEffect)) {
				result = typeof(IMask);
			}

			return result;
		}
	}
}
