/*
 * When the plugins manager reports the game available, a click loads an update-to-play popup and
 * opens the marketplace update page if the player accepts. NeedRunGame is never set in this class.
 */
using Slots.Common.Lobby.Model.Games;
using System.Threading.Tasks;
using BrivaRix.Common.Screens;
using Slots.Common;
using BrivaRix.Common.Screens.Popups;
using System.Threading;
using System.Linq;
using BrivaRix.Common.Managers.Plugins;
using Slots.Common.Helpers;

namespace BrivaRix.Common.Stages.Plugin
{
	public class SlotIconToStoreState : SlotIconState
	{
		protected readonly ScreenFactory _screenFactory;
		protected readonly IApplicationMarketplace _applicationMarketplace;
		private readonly IViewContext _screen;
		private readonly CancellationToken _cancellationToken;

		public SlotIconToStoreState(ScreenFactory screenFactory, IApplicationMarketplace applicationMarketplace, 
			IViewContext screen, CancellationToken cancellationToken, IPluginsManager pluginsManager) : base(pluginsManager)
		{
			_screenFactory = screenFactory;
			_applicationMarketplace = applicationMarketplace;
			_screen = screen;
			_cancellationToken = cancellationToken;
		}

		public override async Task OnClick (GameSubType gameInfo)
		{
			if(Available(gameInfo))
			{
				// Loading the popup honours the state's cancellation token, but showing it uses
				// CancellationToken.None, so once the modal is displayed it waits for the player's
				// answer regardless of that token.
				var popup = await _screenFactory.UpdateToPlay().WithCancellation(_cancellationToken);
				var update = await _screen.ShowModal(popup, CancellationToken.None);
				if(update)
				{
					_applicationMarketplace.OpenUpdatePage();
				}
			}
		}
	}
}
