/*
 * Decides what a click on an available slot icon does: download the game if it is not downloaded,
 * offer an update if HasUpdate reports one, or otherwise mark it ready to run. Downloads and
 * updates go through the machine manager together with the download message box service.
 * NeedRunGame tells the caller whether to launch the game after OnClick completes.
 */
using Slots.Common.Lobby.Model.Games;
using System.Threading.Tasks;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Screens;
using Slots.Common.Machines;
using System.Threading;
using BrivaRix.Common.Managers.Plugins;
using Slots.Common.Helpers;

namespace BrivaRix.Common.Stages.Plugin
{
	public class SlotIconUpdateSlotState : SlotIconState
	{
		protected readonly ScreenFactory _screenFactory;
		private readonly IViewContext _screen;
		protected readonly IMachineManager _machineManager;
		private readonly IMachinesDownloadMessageBoxService _machinesDownloadMessageBoxService;
		protected readonly CancellationToken _cancellationToken;
		protected readonly IPluginFactory _pluginsFactory;

		public SlotIconUpdateSlotState(ScreenFactory screenFactory, IViewContext screen, IMachineManager machineManager, 
			IMachinesDownloadMessageBoxService machinesDownloadMessageBoxService,
			CancellationToken cancellationToken, IPluginFactory pluginsFactory, IPluginsManager pluginsManager) : base(pluginsManager)
		{
			_screenFactory = screenFactory;
			_screen = screen;
			_machineManager = machineManager;
			_machinesDownloadMessageBoxService = machinesDownloadMessageBoxService;
			_cancellationToken = cancellationToken;
			_pluginsFactory = pluginsFactory;
		}

		private async Task DownloadGame(GameSubType gameInfo)
		{
			var needDownload = true;
			// When IsPending is true, the player is asked through a popup first, and a refusal
			// skips PrioritizeGame; otherwise prioritising happens without asking.
			if(_machineManager.IsPending(gameInfo.gameSubTypeId))
			{
				needDownload = await ShowDownloadPopup(gameInfo);
			}
			if(needDownload)
			{
				await _machineManager.PrioritizeGame(gameInfo.gameSubTypeId, _machinesDownloadMessageBoxService);
			}
		}

		/// <summary>
		/// Virtual so subclasses can change the confirmation step; a true result means the download
		/// is prioritised.
		/// </summary>
		protected virtual async Task<bool> ShowDownloadPopup(GameSubType gameInfo)
		{
			var popup = await _screenFactory.MachineDownloadPopup().WithCancellation(_cancellationToken);
			popup.MachineName = _pluginsFactory.GetSlotName(gameInfo.gameSubTypeId);
			return await _screen.ShowModal(popup, _cancellationToken);
		}

        private async Task UpdateSlotResources (GameSubType gameInfo)
		{
			var popup = await _screenFactory.UpdateIsRecommendedPopup().WithCancellation(_cancellationToken);
			var update = await _screen.ShowModal(popup, CancellationToken.None);
			if(update)
			{
				await _machineManager.UpdateGame(gameInfo.gameSubTypeId, _machinesDownloadMessageBoxService);
			} else 
			{
				// Declining the update still allows running the game unless the popup reports
				// HasNoChoises; after accepting, NeedRunGame is left unchanged.
				NeedRunGame = !popup.HasNoChoises;
			}
		}
		
		public override async Task OnClick (GameSubType gameInfo)
		{
			if(Available(gameInfo))
			{
				if(!_machineManager.IsDownloaded(gameInfo.gameSubTypeId))
				{
					// The download path leaves NeedRunGame unchanged.
					await DownloadGame(gameInfo);
				} else if(_machineManager.HasUpdate(gameInfo.gameSubTypeId))
				{
					await UpdateSlotResources(gameInfo);
				} else 
				{
					NeedRunGame = true;
				}
			}
		}
	}
}
