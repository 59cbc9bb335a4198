using System;
using System.Collections.Generic;

namespace Evtero.Graphics
{
	/// <summary>
	/// What drawing needs beside the device: the blend and stencil states, generated textures and
	/// the shader program of each variant (one per program kind and defines).
	/// </summary>
	public class RenderSupport
	{
		private readonly Dictionary<KeyValuePair<Type, ulong>, object> _programs = new Dictionary<KeyValuePair<Type, ulong>, object>();

		public RenderSupport(IGraphicsDevice device)
		{
			Device = device;
			BlendStatesManager = new BlendStatesManager();
			StencilStatesManager = new StencilStatesManager();
			TextureManager = new TextureManager(device);
		}

		public IGraphicsDevice Device { get; private set; }

		public BlendStatesManager BlendStatesManager { get; private set; }

		public StencilStatesManager StencilStatesManager { get; private set; }

		public TextureManager TextureManager { get; private set; }

		/// <summary>
		/// The program of kind T for these defines; the default program is the only kind.
		/// </summary>
		public T GetProgram<T>(ulong defines) where T : class
		{
			KeyValuePair<Type, ulong> key = new KeyValuePair<Type, ulong>(typeof(T), defines);
			object program;
			lock (_programs)
			{
				if (!_programs.TryGetValue(key, out program))
				{
					if (!typeof(T).IsAssignableFrom(typeof(DefaultProgram)))
					{
						throw new NotSupportedException("No program of kind " + typeof(T).Name);
					}
					program = new DefaultProgram((ProgramDefines)defines);
					_programs.Add(key, program);
				}
			}
			return (T)program;
		}
	}
}
