/*
 * Credits a bonus to the game session at once, then plays coin animations on a scene object and
 * reports a rising balance as each one finishes, so the shown balance climbs in equal steps to the
 * final total. Each animation's continuation bumps a shared counter and raises
 * CoinAnimationCompleted with the in-between balance. The last one calls CancelAnimation, which
 * cancels the shared token source, raises AllCoinsAnimationsCompleted and clears IsAnimating.
 * Continuations that find the token cancelled stop without reporting.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Scene;
using Slots.Common;

namespace BrivaRix.Common.Screens
{
	public class CoinsAnimator
	{
		public bool IsAnimating {
			get;
			private set;
		}

		/// <summary>
		/// Made anew by each Animate call and cancelled by CancelAnimation; every continuation
		/// checks it before it reports a step.
		/// </summary>
		private CancellationTokenSource _cancellationTokenSource;

		public event Action<long> CoinAnimationCompleted = (long a) => {};
		public event Action AllCoinsAnimationsCompleted = () => {};

		public void AnimateAsync(SceneObject animationSceneObject, long bonus, GameSession gameSession)	{
			IsAnimating = true;
			_cancellationTokenSource = new CancellationTokenSource ();

			// The balance is read before the bonus is added, so each step can be worked out as a
			// share of the bonus on top of it.
			long coinsBeforeBonus = gameSession.CurrentCoins;
			gameSession.AddToCoins (bonus);

			int currentCoinIndex = 0;

			for (int i = 0; i < 12; i++) {
				animationSceneObject.PostStateMachineEventAsync("coins" + i).ContinueWith((r) => {
					if(_cancellationTokenSource.IsCancellationRequested) {
						return;
					}

					// Continuations may run at the same time, so the counter is bumped atomically;
					// step counts finished coins in order of completion (1 to 12), not which coin
					// finished.
					int step = Interlocked.Increment(ref currentCoinIndex);
					CoinAnimationCompleted(CalculateBalanceToDisplay(coinsBeforeBonus, bonus, gameSession, 12, step));

					if(step == 12) {
						CancelAnimation();
					}
				}, TaskContinuationOptions.OnlyOnRanToCompletion);
			}
		}

		public void AnimateV2Async(SceneObject animationSceneObject, long bonus, IGameSession gameSession, Action endedCallback)	{
			IsAnimating = true;
			_cancellationTokenSource = new CancellationTokenSource ();

			long coinsBeforeBonus = gameSession.CurrentCoins;
			gameSession.AddToCoins (bonus);

			var coinsAnimations = new System.Collections.Generic.List<Evtero.States.AbstractState> ();

			// Exception: COINS_POOL can't be resolved in common dll
			// because runtime values may vary on both clients. 
			int stateIndex = 0;
			// Looks up states coins0, coins1, … and stops at the first missing id, so the coin
			// count comes from the state machine; a gap in the numbering ends the scan.
			while(true) {
				var coinState = animationSceneObject.StateMachine.FindStateById (FastString.Make (string.Format ("coins{0}", stateIndex)));

				if(coinState != null) {
					coinsAnimations.Add (coinState);
					++stateIndex;
				} else {
					break;
				}
			}

			int currentCoinIndex = 0;
			int totalCoins = coinsAnimations.Count;

			foreach (var state in coinsAnimations) {
				animationSceneObject.PostStateMachineEventAsync(state.Id).ContinueWith((r) => {
					if(_cancellationTokenSource.IsCancellationRequested) {
						// Swapping in null makes sure endedCallback runs at most once, even when
						// several continuations see cancellation or the last step at the same
						// time.
						Action ended = Interlocked.Exchange(ref endedCallback, null);
						if(ended != null) {
							ended();
						}
						return;
					}
					
					int step = Interlocked.Increment(ref currentCoinIndex);
					CoinAnimationCompleted(CalculateBalanceToDisplay(coinsBeforeBonus, bonus, gameSession, totalCoins, step));

					// With no coin states found, totalCoins is 0 and no continuation is posted, so
					// neither this branch nor endedCallback ever runs.
					if(step == totalCoins) {
						CancelAnimation();
						Action ended = Interlocked.Exchange(ref endedCallback, null);
						if(ended != null) {
							ended();
						}
					}
				}, TaskContinuationOptions.OnlyOnRanToCompletion);
			}
		}

		/// <summary>
		/// Acts only while an animation is running, so a call after the run has ended does nothing.
		/// </summary>
		public void CancelAnimation() {
			if(IsAnimating) {
				_cancellationTokenSource.Cancel();
				AllCoinsAnimationsCompleted();
				IsAnimating = false;
			}
		}

		private long CalculateBalanceToDisplay(long coinsBeforeBonus, long bonus, IGameSession gameSession, int totalCoins, int currentCoinIndex) {
			// Example: bonus 1200 over 12 coins at step 3 gives 300; with 5000 before and
			// CurrentCoins 6200 the correction is 0, so 5300 is shown; had CurrentCoins since
			// become 6250, the correction of 50 gives 5350.
			double roundWinningSoFar = (double)bonus / totalCoins * currentCoinIndex;
			//sometimes gameSession.CurrentCoins are updated after win animation start
			long balanceCorrectiveValue = gameSession.CurrentCoins - bonus - coinsBeforeBonus;

			return (long)(coinsBeforeBonus + roundWinningSoFar + balanceCorrectiveValue);
		}
	}
}
