/*
 * Slot86FooterComponent's constructors pass straight to FooterComponent, and its CreateFooter
 * override returns the base footer unchanged, so it behaves exactly like FooterComponent.
 */
using Evtero.Scene;
using Plugin.Common.Slot.Footer;
using Newtonsoft.Json;
using Evtero;
using Slots.Common.Plugin.Model;
using ReelsEngine.BaseGame;
using XLog;
using ReelsEngine;
using Slots.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot86
{
	public class Slot86FooterComponent : FooterComponent
	{
		public Slot86FooterComponent(int stepLines) : base(stepLines)
		{
		}

		public Slot86FooterComponent() : base()
		{
		}

		protected override SpinStopFooter CreateFooter(LoadContext context, SceneObject standardFooterScene)
		{
			return base.CreateFooter(context, standardFooterScene);
		}
	}
}
