using System;
using System.Collections.Generic;

namespace Evtero.Graphics
{
	/// <summary>
	/// Knows the engine's effects and builds the one that implements every effect interface asked
	/// for; the first registered that does is taken. Null when none does.
	/// </summary>
	public class EffectRegistrator
	{
		private readonly RenderSupport _renderSupport;

		private readonly List<Func<RenderSupport, Effect>> _factories = new List<Func<RenderSupport, Effect>>();

		private readonly List<Type> _types = new List<Type>();

		public EffectRegistrator(RenderSupport renderSupport)
		{
			_renderSupport = renderSupport;
			Register(typeof(ColorModulation), rs => new ColorModulation(rs));
			Register(typeof(Mask), rs => new Mask(rs));
			Register(typeof(ImageAdjust), rs => new ImageAdjust(rs));
			Register(typeof(YUVConversion), rs => new YUVConversion(rs));
		}

		private void Register(Type effectType, Func<RenderSupport, Effect> factory)
		{
			_types.Add(effectType);
			_factories.Add(factory);
		}

		public Effect CreateEffect(params Type[] effectInterfaces)
		{
			for (int i = 0; i < _types.Count; i++)
			{
				bool all = true;
				foreach (Type face in effectInterfaces)
				{
					if (!face.IsAssignableFrom(_types[i]))
					{
						all = false;
						break;
					}
				}
				if (all)
				{
					return _factories[i](_renderSupport);
				}
			}
			return null;
		}
	}
}
