using System;
using MinigameEngine.Infrastructure.Interface;
using MinigameEngine.Infrastructure.Messaging;

namespace MinigameEngine.Infrastructure.Configuration
{
	/// <summary>
	/// The touchable items of a round: raises OnTouch for a pick and keeps the round's selection.
	/// </summary>
	public interface IButtonsComponent : IRoundComponent
	{
		event EventHandler<SelectionEventArgs> OnTouch;

		SelectionInfo GetSelectionInfo();
	}
}
