using System;

namespace Evtero.Graphics
{
	/// <summary>
	/// A way of drawing, set up around each batch it draws: Begin binds its program and textures on
	/// the device, End unbinds them. Effects is the list of effect interfaces it implements.
	/// </summary>
	public abstract class Effect
	{
		protected Effect(RenderSupport renderSupport, params Type[] effects)
		{
			RenderSupport = renderSupport;
			Effects = effects;
		}

		public RenderSupport RenderSupport { get; private set; }

		public Type[] Effects { get; private set; }

		public Type[] GetImplementedInterfaces()
		{
			return Effects;
		}

		protected IGraphicsDevice Device
		{
			get { return RenderSupport.Device; }
		}

		protected T GetProgram<T>(ulong defines) where T : class
		{
			return RenderSupport.GetProgram<T>(defines);
		}

		public abstract void Begin();

		public abstract void End();

		/// <summary>
		/// Two equal effects draw alike, so batches under them may be merged.
		/// </summary>
		public virtual bool Equals(Effect other)
		{
			return ReferenceEquals(this, other);
		}
	}
}
