/*
 * Adapts a plain callback to back navigation: OnNavigateBack runs the callback when one was given,
 * and always reports the back press as handled.
 */
using System;
using Slots.Common.Navigation;

namespace BrivaRix.Common.Stages.Slot
{
	public class BackSupportAction : INavigationBackSupport
	{
		private Action _onNavigateBack;

		public BackSupportAction(Action onNavigateBack)
		{
			_onNavigateBack = onNavigateBack;
		}

		public bool OnNavigateBack()
		{
			if (_onNavigateBack != null)
				_onNavigateBack();

			return true;
		}
	}
}
