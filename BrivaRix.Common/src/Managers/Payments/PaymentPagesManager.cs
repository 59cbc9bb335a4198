/*
 * Refreshes the payment page through a thirty-minute polling cache and lets callers wait for its
 * content. The loader fetches the page from the lobby service, then starts a background task that
 * opens and disposes a stream for the background and radio URLs. It does this through an
 * HttpContentManager built over the cache manager, and that task is what the cache stores. Update
 * ticks the cache on every call, and WaitAsync awaits the stored task.
 */
using System;
using System.Threading.Tasks;
using Evtero;
using Evtero.Content;
using Slots.Common;
using Slots.Common.Cache;
using Slots.Common.Content;
using Slots.Common.Exceptions;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model.Payments;
using Slots.Common.Utils;

namespace BrivaRix.Common.Managers.Payments
{
	public class PaymentPagesManager
	{
		private readonly LobbyService _lobbyService;
		private readonly GameSession _gameSession;

		private readonly HttpContentManager _httpContentManager;

		private readonly CacheWithPolling _paymentPageRefresher;

		private readonly TimeSpan _updateInterval = TimeSpan.FromMinutes(30);

		public PaymentPagesManager(LobbyService lobbyService, GameSession gameSession, CacheManager streamManager, Game game)
		{
			_lobbyService = lobbyService;
			_gameSession = gameSession;

			_httpContentManager = new HttpContentManager(game, streamManager);

			_paymentPageRefresher = new CacheWithPolling(_updateInterval);
			_paymentPageRefresher.SetLoaderFunc(RefreshPaymentPageAsync);
		}

		public void Update(GameTime time)
		{
			_paymentPageRefresher.HandleTick();
		}

		public async Task WaitAsync()
		{
			// The cached item is itself a Task, so it is awaited twice: once to get it and once to
			// let the content requests finish.
			var refreshTask = await _paymentPageRefresher.GetItemsAsync<Task>();
			if (refreshTask != null)
			{
				await refreshTask;
			}
		}

		private async Task<Task> RefreshPaymentPageAsync()
		{
			try
			{
				var paymentPage = await _lobbyService.GetPaymentPageAsync();
				// Each URL has its own try block, so a failed background request does not prevent
				// the radio request; errors are discarded.
				return Task.Run(() =>
				{
					try
					{
						using (var contentStream = _httpContentManager.OpenStream(paymentPage.BackgroundUrl))
						{
						}
					}
					catch (Exception)
					{
					}

					try
					{
						using (var contentStream = _httpContentManager.OpenStream(paymentPage.RadioUrl))
						{
						}
					}
					catch (Exception)
					{
					}
				});
			}
			catch (PaymentPageMissingException)
			{
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception)
			{
			}

			// Failure paths return an already-completed task, so WaitAsync finishes at once after
			// a failed fetch.
			return Task.FromResult<object>(null);
		}
	}
}
