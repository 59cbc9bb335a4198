/*
 * Binds the Java interface com/galsazo/events/EventCallback to C#, so its single pass method,
 * which takes an Event, can be implemented or called from managed code.
 */
using System;
using Java.Interop;

using Android.Runtime;

namespace Com.Galsazo.Events {
	[global::Android.Runtime.Register ("com/galsazo/events/EventCallback", "", "Com.Galsazo.Events.IEventCallbackInvoker")]
	public interface IEventCallback : IJavaObject, IDisposable {

		[global::Android.Runtime.Register ("pass", "(Lcom/galsazo/events/Event;)V", "GetPass_Lcom_galsazo_events_Event_Handler:Com.Galsazo.Events.IEventCallbackInvoker, Android.OneReward")]
		void Pass (global::Com.Galsazo.Events.Event p0);
	}
}
