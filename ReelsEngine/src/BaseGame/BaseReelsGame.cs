/*
 * Runs a slot reel game as a state machine. The spin path goes through MakeRequest, which keeps
 * the old response and awaits a new SpinResponse from the DoSpinRequestAsync subscriber. The
 * MakeRequest-to-NextProcess transition then picks a stop animation and adds a one-shot handler
 * that waits for the reels to stop, updates the balance and raises EndSpin. NextProcess.Entered
 * then routes by the response flags to the bonus, scatter, re spin, free spin or regular branches.
 * Every lambda reads the shared currentResponse, previousResponse and auto spin fields when it
 * runs. StartGame must come first, since it sets the first response, the reel sets and the
 * behavior provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Events;
using ReelsEngine.BaseGame.Config;
using System.Threading.Tasks;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.BaseGame.SlotBehavior;
using ReelsEngine.EventArgs.ReSpins;

namespace ReelsEngine.BaseGame
{
	/// <summary>
	/// Most Create*, *OnStartGame and On*Entered methods are virtual, so a subclass can replace one
	/// phase's animation or routing. An override that skips the base call drops the handlers that
	/// phase adds to GameLogic.
	/// </summary>
	public class BaseReelsGame : AbstractReelsGame
	{
		#region events
		/// <summary>
		/// AutoSpinsStarted carries the requested count and AutoSpin carries the count before its
		/// decrement, so a run of 3 gives 3, 2, 1. AutoSpinsFinished carries the count left when
		/// the run ends: 0 after a full run, possibly more after StopAutoSpin in the AutoSpin
		/// state.
		/// </summary>
		public event Action<long> AutoSpinsStarted;
		public event Action<long> AutoSpinsFinished;
		public event Action<long> AutoSpin;
		public event Action OnFreeSpinInResponse;
		public event Action OnReSpinInResponse;
		public event Action OnScatterInResponse;
		public event Action OnBonusInResponse;
		
		public event Action BonusRecovery;
		public event Action Bonus;
		public event Action<EventArgs.FreeSpins.Recovery> FreeSpinRecovery;
		public event Action<EventArgs.FreeSpins.Start> StartFreeSpins;
		public event Action<EventArgs.FreeSpins.End> EndFreeSpins;
		public event Action<EventArgs.FreeSpins.UpdateCount> OnUpdateFreeSpinCount;
		public event Action<EventArgs.FreeSpins.IsGiftFreeSpins> IsGiftFreeSpinsGained;
		public event Action<EventArgs.ReSpins.Start> ReSpinStart;
		public event Action<EventArgs.ReSpins.Recovery> ReSpinRecovery;
		public event Action<EventArgs.ReSpins.Last> LastReSpin;
		public event Action<EventArgs.ReSpins.End> EndReSpin;
		/// <summary>
		/// The EndSpin handler awaits the awaiter it passes before it changes state, so a
		/// subscriber holds the spin cycle until that awaiter completes.
		/// </summary>
		public event Action<Awaiter<bool>> EndSpin;
		public event Action OnSlotStop;
		public event Action<List<List<int>>> StartScatter;
		public event Action StartMakeRequest;
		public event Action EndMakeRequest;
		public event Action<long, double> OnUpdateBalance;
		public event Action<Awaiter> EnterSlot;
		public event Action<double> ExperienceMultiplierChanged;
		/// <summary>
		/// Read only by MakeRequest.Entered. With no subscriber the machine stays in MakeRequest.
		/// With a null result currentResponse becomes null and no state change follows.
		/// </summary>
		public event Func<Task<SpinResponse>> DoSpinRequestAsync;
		#endregion

		/// <summary>
		/// Clears every event after the base dispose so this object no longer holds its
		/// subscribers. It also unhooks IdleEntered while GameLogic is still reachable.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (disposing)
			{
				AutoSpinsStarted = null;
				AutoSpinsFinished = null;
				AutoSpin = null;
				OnFreeSpinInResponse = null;
				OnReSpinInResponse = null;
				OnScatterInResponse = null;
				OnBonusInResponse = null;
				BonusRecovery = null;
				Bonus = null;
				FreeSpinRecovery = null;
				StartFreeSpins = null;
				EndFreeSpins = null;
				OnUpdateFreeSpinCount = null;
				IsGiftFreeSpinsGained = null;
				ReSpinStart = null;
				ReSpinRecovery = null;
				LastReSpin = null;
				EndReSpin = null;
				EndSpin = null;
				OnSlotStop = null;
				StartScatter = null;
				StartMakeRequest = null;
				EndMakeRequest = null;
				OnUpdateBalance = null;
				EnterSlot = null;
				ExperienceMultiplierChanged = null;
				DoSpinRequestAsync = null;
				
				if (GameLogic != null)
				{
					GameLogic.Idle.Entered -= IdleEntered;
				}
			}
		}

		/// <summary>
		/// Holds the latest spin response, or the start-game response before the first spin. The
		/// lambdas read it when they run, so they always see the newest response. previousResponse
		/// keeps the one before, which is compared with it to detect the end of free spins and re
		/// spins.
		/// </summary>
		protected SpinResponse currentResponse;
		protected SpinResponse previousResponse;
		
		protected SlotBehaviorProvider _behaviorProvider;

		/// <summary>
		/// Reel sets handed to IconEnumerator for regular, free and gift spins, built by
		/// InitSpinnedReels. The last field holds the server's start-game reels, used as the final
		/// fallback.
		/// </summary>
		private List<List<int>> _spinnedReels;
		private List<List<int>> _freeSpinReels;
		private List<List<int>> _giftSpinReels;
		private List<List<int>> _startGameSpinnedReels;
		private enum SpinnedReelsState
		{
			None,
			RegularSpin,
			FreeSpin,
			GiftFreeSpin
		}

		/// <summary>
		/// Records which reel set was last handed to IconEnumerator, so SetSpinnedReels can skip a
		/// call that would set the same one.
		/// </summary>
		private SpinnedReelsState _spinnedReelsState;
		
		/// <summary>
		/// Auto spins still to play. _lastAutoSpin is true while the final auto spin of a run
		/// plays, or after StopAutoSpin asked the run to end.
		/// </summary>
		protected long _autoSpinsCount;
		protected bool _lastAutoSpin;

		/// <summary>
		/// At the default of 0, any re spin count above 0 is at or above the maximum, so every re
		/// spin response routes to StartReSpin.
		/// </summary>
		protected int _maxReSpinsQuantity;
		
		// Scatter minigame id from Server
		protected const int SCATTER_MINIGAME_ID = 1;


		public BaseReelsGame(IGameConfig gameConfig, int maxReSpinsQuantity = 0) : base(gameConfig)
		{
			_maxReSpinsQuantity = maxReSpinsQuantity;
		}
		
		/// <summary>
		/// Null until an environment is set. Dispose relies on this when it checks before
		/// unhooking.
		/// </summary>
		public BaseGameLogic GameLogic
		{
			get
			{
				if (GameEnvironment == null)
				{
					return null;
				}
				return GameEnvironment.GameLogic;
			}
		}

		public ReelEngine ReelEngine
		{
			get
			{
				if (GameEnvironment == null)
				{
					return null;
				}
				return GameEnvironment.ReelEngine;
			}
		} 

		/// <summary>
		/// Turns the current response into a fresh free spin award. With IsScatter set and the
		/// count above 0, NextProcess routes to StartFreeSpin unless a bonus or a listed scatter
		/// type comes first. currentResponse must not be null.
		/// </summary>
		public void SetCountFreeSpins(int count)
		{
			currentResponse.CurrentFreeSpins = count;
			currentResponse.TotalFreeSpins = count;
			currentResponse.IsScatter = true;
		}
		
		/// <summary>
		/// PostEvent starts as null so the lambda can refer to itself and unsubscribe on its first
		/// run. Each call therefore reacts to exactly one SlotsStoped. The balance update and the
		/// awaited EndSpin both finish before the machine goes to the given state.
		/// </summary>
		private void PostEventAfterStopping(FastString state)
		{
			Action PostEvent = null;
			PostEvent = async () =>
			{
				ReelEngine.SlotsStoped -= PostEvent;
				
				UpdateBalance(currentResponse.WinAmount, currentResponse.FreeSpinsAmount);
				Awaiter<bool> awaiter = new Awaiter<bool>();
				EndSpin.SafeInvoke(awaiter);
				await awaiter;
				
				ReelsStates.GoTo(GameLogic, state);
			};
			
			ReelEngine.SlotsStoped += PostEvent;
		}

		/// <summary>
		/// Override point for balance handling. The default only forwards the win and the free spin
		/// amount to OnUpdateBalance.
		/// </summary>
		protected virtual void UpdateBalance(long winAmount, double freeSpinsAmount)
		{
			OnUpdateBalance.SafeInvoke(winAmount, freeSpinsAmount);
		}

		/// <summary>
		/// Each LazyAction defers building its animation until the transition runs, so it uses that
		/// moment's response and behaviors.
		/// </summary>
		protected virtual void CreateRegularSpinAnimation()
		{
			//Idle 
			GameLogic.Idle.EnterAction = new LazyAction(() => // запускается во время линий винов
			{
				return _behaviorProvider.RegularSpinBehavior.AfterSpin(currentResponse.WinLines, currentResponse.ViewReels);
			});

			// Responce = no Scatter and FreeSpin
			GameLogic.Stopping.EnterAction = new LazyAction(() => // запускается после остановки барабанов (MakeRequest to NextProcess)
			{
				return _behaviorProvider.RegularSpinBehavior.StopSpin(currentResponse.ViewReels);
			});
			GameLogic.IdleToMakeRequest.Animation = new LazyAction(() =>
			{
				// The final auto spin still has _autoSpinsCount at 0, so _lastAutoSpin keeps it on
				// the auto spin animation.
				return 	_autoSpinsCount > 0 || _lastAutoSpin 
						? _behaviorProvider.AutoSpinBehavior.StartSpin()
						: _behaviorProvider.RegularSpinBehavior.StartSpin();
			}); // запуск барабанов

		}
		
		protected virtual void CreateRegularSpinLogic()
		{
			GameLogic.RegularSpin.Entered += () =>
			{
				// Detects the response that ended free spins, for example previous count 1 and
				// current count 0. Zeroing the previous count stops this branch from firing again
				// when EndFreeSpin sends the machine back to RegularSpin with auto spins left.
				// Without it the machine would loop into EndFreeSpin.
				if (previousResponse != null 
					&& previousResponse.CurrentFreeSpins > 0 
					&& currentResponse.CurrentFreeSpins == 0)
				{
					previousResponse.CurrentFreeSpins = 0;
					ReelsStates.GoTo(GameLogic, ReelsStates.EndFreeSpin);
				}
				else if (_autoSpinsCount > 0 || _lastAutoSpin)
				{
					ReelsStates.GoTo(GameLogic, ReelsStates.MakeRequest);
				}

				else
				{
					ReelsStates.GoTo(GameLogic, ReelsStates.Idle);
				}
			};
		}

		protected virtual void CreateAutoSpinAnimation()
		{
			// Bonus responses get the bonus animation first. The final auto spin gets an empty
			// action, because its win animation plays elsewhere.
			GameLogic.RegularSpinsToAutoSpins.Animation = new LazyAction(() =>
			{
				//если BonusGame
				if (currentResponse.IsBonus)
				{
					return _behaviorProvider.BonusBehavior.AfterSpin(currentResponse.WinLines, currentResponse.ViewReels);
				}

				//если не последний AutoSpin
				if (!_lastAutoSpin)
				{
					return _behaviorProvider.AutoSpinBehavior.AfterSpin(currentResponse.WinLines, currentResponse.ViewReels);
				}

				return new EmptyAction();
			});

			// Ends the run when the last auto spin is flagged. Otherwise it announces and counts
			// down the next auto spin.
			GameLogic.AutoSpin.Entered += () =>
			{
				//проверяем окончание Автоспинов
				if (_lastAutoSpin)
				{
					AutoSpinsFinished.SafeInvoke(_autoSpinsCount);
					_autoSpinsCount = 0;
					_lastAutoSpin = false;
					ReelsStates.GoTo(GameLogic, ReelsStates.Idle);
				}
				else
				{
					DoAutoSpin();
				}
			};


			GameLogic.AutoSpinsToMakeRequest.Animation = new LazyAction(() => // запуск барабанов
			{ 
				return _behaviorProvider.AutoSpinBehavior.StartSpin();
			});
		}
		
		/// <summary>
		/// Post-decrement: with 1 left, AutoSpin gets 1, the count drops to 0 and _lastAutoSpin
		/// becomes true.
		/// </summary>
		protected virtual void DoAutoSpin()
		{
			AutoSpin.SafeInvoke(_autoSpinsCount--);
		    _lastAutoSpin = _autoSpinsCount == 0;
		}

		protected virtual void CreateFreeSpinAnimation()
		{
			var nextProcessToFreeSpinAnim = new LazyAction(() =>
					{
						return _behaviorProvider.FreeSpinBehavior.AfterSpin(currentResponse.WinLines, currentResponse.ViewReels);
					});

			//Idle
			GameLogic.NextProcessToFreeSpin.Animation = nextProcessToFreeSpinAnim; // запуск пошел после остановки барабанов (MakeRequest to NextProcess)

			// The animation that leads into a free spin award uses the scatter behavior, not the
			// free spin behavior.
			var nextProcessToStartFreeSpinAnim = new LazyAction(
						() => _behaviorProvider.ScatterBehavior.AfterSpin(currentResponse.WinLines, currentResponse.ViewReels));

			//StartFreeSpin
			GameLogic.NextProcessToStartFreeSpin.Animation = nextProcessToStartFreeSpinAnim; // запуск пошел после остановки барабанов (MakeRequest to NextProcess)

			//FreeSpin
			GameLogic.FreeSpinToMakeRequest.Animation = 
				new LazyAction(() => _behaviorProvider.FreeSpinBehavior.StartSpin()); // запуск барабанов FreeSpin
		}

		protected virtual void CreateFreeSpinLogic()
		{
			GameLogic.StartFreeSpin.Entered += async () =>
			{
				// Picks the gift or free reels before the start announcement, based on whether the
				// next spin is a gift.
				SetSpinnedReels(isFreeSpin: true, isGiftFreeSpin: currentResponse.IsNextSpinWillBeGift);
				
				Awaiter awaiter = new Awaiter();
				awaiter.AddRef();
				
				var freeSpinsQuantity = CalculateFreeSpinsQuantity();
				// Reports the previous free spin count as a carried-over count, except when it
				// equals that response's gift spins. For example, 5 current with 2 gift gives 5,
				// while 3 current with 3 gift gives 0.
				var previousCountFreeSpins = previousResponse != null
				                             && previousResponse.giftFreeSpins != previousResponse.CurrentFreeSpins
					? previousResponse.CurrentFreeSpins
					: 0;
				
				SendStartFreeSpins(awaiter, previousCountFreeSpins, freeSpinsQuantity);
				
				await awaiter;
				
				UpdateFreeSpinCount(currentResponse.CurrentFreeSpins, currentResponse.TotalFreeSpins, currentResponse.IncreasingFreeSpinMultiplier);
				
				OnStartFreeSpinsEntered();
			};

			GameLogic.FreeSpin.Entered += async () =>
			{
				// Gift reels are switched in and the gift event awaited before each free spin
				// request.
				await CheckForGiftFreeSpins();
				OnFreeSpinEntered();
			};

			GameLogic.FreeSpin.Exited += () =>
			{
				UpdateFreeSpinCount(currentResponse.CurrentFreeSpins, currentResponse.TotalFreeSpins, currentResponse.IncreasingFreeSpinMultiplier);
			};

			GameLogic.EndFreeSpin.Entered += async () =>
			{
				// Restores the regular reels, waits for the end announcement, then continues auto
				// spins through RegularSpin or falls back to Idle.
				SetSpinnedReels(isFreeSpin: false, isGiftFreeSpin: false);
				
				Awaiter awaiter = new Awaiter();
				awaiter.AddRef();
				
				SetEndFreeSpins(awaiter);
				
				await awaiter;
				
				if (_autoSpinsCount > 0)
				{
					ReelsStates.GoTo(GameLogic, ReelsStates.RegularSpin);
				}
				else
				{
					ReelsStates.GoTo(GameLogic, ReelsStates.Idle);
				}
			};
		}

		protected virtual void SendStartFreeSpins(Awaiter awaiter, int previousCountFreeSpins, int freeSpinsQuantity)
		{
			StartFreeSpins.SafeInvoke(new EventArgs.FreeSpins.Start(awaiter, previousCountFreeSpins, currentResponse.TotalFreeSpins, freeSpinsQuantity, currentResponse.freeSpinModeId));
		}

		protected virtual void SetEndFreeSpins(Awaiter awaiter)
		{
			EndFreeSpins.SafeInvoke(new EventArgs.FreeSpins.End(awaiter, currentResponse.FreeSpinsAmount, currentResponse.TotalFreeSpins, currentResponse.freeSpinModeId));
		}

		protected virtual void CreateReSpinAnimation()
		{
			var nextProcessToReSpinAnim = new LazyAction(() =>
			{
				return _behaviorProvider.ReSpinBehavior.AfterSpin(currentResponse.WinLines, currentResponse.ViewReels);
			});
			// Idle
			GameLogic.NextProcessToReSpin.Animation = nextProcessToReSpinAnim; // запуск пошел после остановки барабанов

			var nextProcessToLastReSpinAnim = new LazyAction(() =>
			{
				return _behaviorProvider.ReSpinBehavior.AfterSpin(currentResponse.WinLines, currentResponse.ViewReels);
			});
			GameLogic.NextProcessToLastReSpin.Animation = nextProcessToLastReSpinAnim;

			var nextProcessToStartReSpinAnim = new LazyAction(() =>
			{
				return _behaviorProvider.ReSpinBehavior.AfterSpin(currentResponse.WinLines, currentResponse.ViewReels);
			});
			GameLogic.NextProcessToStartReSpin.Animation = nextProcessToStartReSpinAnim;

			var nextProcessToEndReSpinAnim = new LazyAction(() =>{
				// The end-of-re-spin animation plays only when free spins continue after the re
				// spins. Otherwise it uses an empty action.
				if (currentResponse.CurrentFreeSpins > 0)
				{
					return _behaviorProvider.ReSpinBehavior.AfterSpin(currentResponse.WinLines, currentResponse.ViewReels);
				}
				return new EmptyAction();
			});
			GameLogic.NextProcessToEndReSpin.Animation = nextProcessToEndReSpinAnim;

			//ReSpin
			GameLogic.ReSpinToMakeRequest.Animation = 
				new LazyAction(() => _behaviorProvider.ReSpinBehavior.StartSpin()); // запуск барабанов
			GameLogic.LastReSpinToMakeRequest.Animation = 
				new LazyAction(() => _behaviorProvider.ReSpinBehavior.StartSpin());
		}

		protected virtual void CreateReSpinLogic()
		{
			// Announces the re spin sequence with the maximum and the current count, then waits
			// before the first re spin goes out.
			GameLogic.StartReSpin.Entered += async () =>
			{
				Awaiter awaiter = new Awaiter();
				awaiter.AddRef();
				
				ReSpinStart.SafeInvoke(new EventArgs.ReSpins.Start(awaiter, _maxReSpinsQuantity, currentResponse.ReSpinCount));
				
				await awaiter;
				OnStartReSpinsEntered();
			};

			GameLogic.ReSpin.Entered += OnReSpinEntered;

			// Waits on the last re spin announcement, then requests the final spin directly.
			GameLogic.LastReSpin.Entered += async () =>
			{
				Awaiter awaiter = new Awaiter();
				awaiter.AddRef();
				
				LastReSpin.SafeInvoke(new EventArgs.ReSpins.Last(awaiter, _maxReSpinsQuantity, currentResponse.ReSpinCount));
				
				await awaiter;
				ReelsStates.GoTo(GameLogic, ReelsStates.MakeRequest);
			};

			GameLogic.EndReSpin.Entered += () =>
			{
				// Routes in this order: to FreeSpin while free spins remain, and to RegularSpin
				// when free spins just ended or auto spins go on. Because && binds tighter than
				// ||, either auto spin field alone is enough.
				EndReSpin.SafeInvoke(new EventArgs.ReSpins.End(_maxReSpinsQuantity, 0));
				
				if (currentResponse.CurrentFreeSpins > 0)
				{
					ReelsStates.GoTo(GameLogic, ReelsStates.FreeSpin);
				}
				else if(previousResponse != null 
					&& previousResponse.CurrentFreeSpins > 0 
					&& currentResponse.CurrentFreeSpins == 0
					|| _autoSpinsCount > 0 
					|| _lastAutoSpin)
				{
					ReelsStates.GoTo(GameLogic, ReelsStates.RegularSpin);
				}
				else
				{
					ReelsStates.GoTo(GameLogic, ReelsStates.Idle);
				}
			};
		}

		protected virtual void OnStartFreeSpinsEntered()
		{
			ReelsStates.GoTo(GameLogic, ReelsStates.FreeSpin);
		}

		protected virtual void OnStartReSpinsEntered()
		{
			ReelsStates.GoTo(GameLogic, ReelsStates.ReSpin);
		}

		protected void UpdateFreeSpinCount(int currentFreeSpins, int totalFreeSpins, int increasingFreeSpinMultiplier)
		{
			// The multiplier is sent one higher than the response value, so a response value of 2
			// is reported as 3.
			OnUpdateFreeSpinCount.SafeInvoke(new EventArgs.FreeSpins.UpdateCount(currentFreeSpins, totalFreeSpins, increasingFreeSpinMultiplier + 1));
		}

		protected virtual void OnFreeSpinEntered()
		{
			ReelsStates.GoTo(GameLogic, ReelsStates.MakeRequest);
		}

		protected virtual void OnReSpinEntered()
		{
			ReelsStates.GoTo(GameLogic, ReelsStates.MakeRequest);
		}

		/// <summary>
		/// Only switches to gift reels and never back. The regular or free reels return in
		/// StartFreeSpin or EndFreeSpin. The gift event is raised on every call, whether or not the
		/// next spin is a gift.
		/// </summary>
		protected async Task CheckForGiftFreeSpins()
		{
			if (currentResponse.IsNextSpinWillBeGift)
			{
				SetSpinnedReels(isFreeSpin: true, isGiftFreeSpin: true);
			}
			Awaiter awaiter = new Awaiter();
			IsGiftFreeSpinsGained.SafeInvoke(new EventArgs.FreeSpins.IsGiftFreeSpins(awaiter, currentResponse.giftFreeSpins, currentResponse.CurrentFreeSpins));
			await awaiter;
		}
		
		protected virtual void CreateScatterAnimation()
		{
			//NextProcessToScatter
			GameLogic.NextProcessToScatter.Animation = new LazyAction(() => // запуск пошел после остановки барабанов (MakeRequest to NextProcess)
			{
				return _behaviorProvider.ScatterBehavior.AfterSpin(currentResponse.WinLines, currentResponse.ViewReels);
			});
		}

		protected virtual void CreateScatterLogic()
		{
			GameLogic.Scatter.Entered += () =>
			{
				StartScatter.SafeInvoke(currentResponse.ViewReels);
			};  

			// Clearing IsScatter lets the same response pass the scatter branch on the next
			// NextProcess. A listed scatter with free spins above 0 then reaches FreeSpin, because
			// StartFreeSpin needs IsScatter.
			GameLogic.ScatterToNextProcess.Triggered += (arg) =>
			{
				currentResponse.IsScatter = false;
			};
		}
		
		/// <summary>
		/// Counts newly awarded spins from the change in the current free spin count. For previous
		/// 0 and current 10 the result is 10, or 11 when the total is 12. A change of 1 or less, or
		/// a null response, gives 0.
		/// </summary>
		protected int CalculateFreeSpinsQuantity()
		{
			var result = 0;
			if (currentResponse != null) 
			{
				var previousFreeSpins = previousResponse != null ? previousResponse.CurrentFreeSpins : 0;
				var delta = currentResponse.CurrentFreeSpins - previousFreeSpins;
				if (delta > 1)
				{
					result = currentResponse.TotalFreeSpins > currentResponse.CurrentFreeSpins ? delta + 1 : delta;
				}
			}
			return result;
		}
		
		protected virtual void CreateBonusAnimation()
		{
			//NextProcessToBonus
			GameLogic.NextProcessToBonus.Animation = new LazyAction(() =>
			{ // запуск пошел после остановки барабанов (MakeRequest to NextProcess)
				return _behaviorProvider.BonusBehavior.AfterSpin(currentResponse.WinLines, currentResponse.ViewReels);
			}); 
		}

		protected virtual void CreateBonusLogic()
		{
			// Entering the bonus from Idle, as StartGame does, raises BonusRecovery. Entering it
			// after a spin raises Bonus.
			GameLogic.IdleToBonus.Finished += () => BonusRecovery.SafeInvoke();

			GameLogic.NextProcessToBonus.Finished += () => Bonus.SafeInvoke();

			// Clearing IsBonus lets NextProcess route the same response through the later branches
			// once the bonus is left.
			GameLogic.BonusToNextProcess.Triggered += (arg) => { currentResponse.IsBonus = false; };
		}

		protected virtual void CreateFreeSpinRecoveryAnimation()
		{
			//FreeSpinRecovery
			GameLogic.FreeSpinRecoveryToMakeRequest.Animation = new LazyAction(() => _behaviorProvider.FreeSpinBehavior.StartSpin());
		}
		
		protected virtual void CreateReSpinRecoveryAnimation()
		{
			//ReSpinRecovery
			GameLogic.ReSpinRecoveryToMakeRequest.Animation = new LazyAction(() => _behaviorProvider.ReSpinBehavior.StartSpin());
		}

		protected virtual void CreateFreeSpinRecoveryLogic()
		{
			GameLogic.FreeSpinRecovery.Entered += async () =>
			{
				await CheckForGiftFreeSpins();

				// Mirrors the re spin routing in NextProcess, but a mid-sequence count goes to
				// ReSpinRecovery. With a maximum of 3, a count of 3 gives StartReSpin, 2 gives
				// ReSpinRecovery and 1 gives LastReSpin.
				if (currentResponse.ReSpinCount > 0)
				{
					if (currentResponse.ReSpinCount >= _maxReSpinsQuantity)
					{
						ReelsStates.GoTo(GameLogic, ReelsStates.StartReSpin);
					}
					else
					{
						ReelsStates.GoTo(GameLogic, currentResponse.ReSpinCount == 1 ? ReelsStates.LastReSpin : ReelsStates.ReSpinRecovery);
					}
				}
				else
				{
					ReelsStates.GoTo(GameLogic, ReelsStates.MakeRequest);
				}
			};
		}

		protected virtual void CreateReSpinRecoveryLogic()
		{
			GameLogic.ReSpinRecovery.Entered += () =>
			{
				ReelsStates.GoTo(GameLogic, ReelsStates.MakeRequest);
			};
		}
		//===================================================================

		protected override void CreateGameLogic()
		{
			// previousResponse is set before the await, so both fields point to the same response
			// while the request is in flight.
			GameLogic.MakeRequest.Entered += async () =>
			{
				if (DoSpinRequestAsync != null)
				{
					previousResponse = currentResponse;
					currentResponse = await DoSpinRequestAsync.SafeInvoke();
					
					if (currentResponse != null)
					{
						ExperienceMultiplierChanged.SafeInvoke(currentResponse.ExperienceMultiplier);
						
						ReelsStates.GoTo(GameLogic, ReelsStates.NextProcess);
					}
				}
			};

			// Chooses the stop animation in this order: scatter, free spins, re spins, regular. It
			// replaces the Stopping action for every spin, then arms the one-shot handler that
			// moves to NextProcess once the reels stop.
			GameLogic.MakeRequestToStoppingNextProcess.Triggered += (arg) =>
			{
				if (currentResponse.IsScatter)
				{
					GameLogic.Stopping.EnterAction = _behaviorProvider.ScatterBehavior.StopSpin(currentResponse.ViewReels);
				}
				else if (currentResponse.CurrentFreeSpins > 0)
				{
					GameLogic.Stopping.EnterAction = _behaviorProvider.FreeSpinBehavior.StopSpin(currentResponse.ViewReels);
				}
				else if (currentResponse.ReSpinCount > 0)
				{
					GameLogic.Stopping.EnterAction = _behaviorProvider.ReSpinBehavior.StopSpin(currentResponse.ViewReels);
				}
				else
				{
					GameLogic.Stopping.EnterAction = _behaviorProvider.RegularSpinBehavior.StopSpin(currentResponse.ViewReels);
				}

				PostEventAfterStopping(ReelsStates.NextProcess);
			};

			// Routes in this order: bonus, listed scatter type, active re spins, a re spin
			// sequence that just ended, free spins (a new award when IsScatter is set), then the
			// base game. OnSlotStop is raised after whichever branch ran.
			GameLogic.NextProcess.Entered += () =>
			{
				if (currentResponse.IsBonus)
				{
					OnBonusInResponse.SafeInvoke();
					ReelsStates.GoTo(GameLogic, ReelsStates.Bonus);
				}
				else if (IsScatterGame(currentResponse))
				{
					OnScatterInResponse.SafeInvoke();
					ReelsStates.GoTo(GameLogic, ReelsStates.Scatter);
				}
				else if (currentResponse.ReSpinCount > 0)
				{
					OnReSpinInResponse.SafeInvoke();
					// A re spin count below the maximum means the sequence is already running, so
					// it goes to ReSpin, or to LastReSpin for a count of 1; a count at the maximum
					// or above starts a new sequence.
					ReelsStates.GoTo(GameLogic, currentResponse.ReSpinCount < _maxReSpinsQuantity
					                            ? (currentResponse.ReSpinCount == 1 ? ReelsStates.LastReSpin : ReelsStates.ReSpin)
					                            : ReelsStates.StartReSpin);
				}
				else if (previousResponse != null && previousResponse.ReSpinCount > 0 && currentResponse.ReSpinCount == 0)
				{
					ReelsStates.GoTo(GameLogic, ReelsStates.EndReSpin);
				}
				else if (currentResponse.CurrentFreeSpins > 0)
				{
					if (currentResponse.IsScatter)
					{
						OnFreeSpinInResponse.SafeInvoke();
						ReelsStates.GoTo(GameLogic, ReelsStates.StartFreeSpin);
					}
					else
					{
						ReelsStates.GoTo(GameLogic, ReelsStates.FreeSpin);
					}
				}
				else //если BaseGame
				{
					// A base-game result on the final auto spin closes the run here, because
					// RegularSpin does not end it.
					if (_lastAutoSpin)
					{
						AutoSpinsFinished.SafeInvoke(_autoSpinsCount);
						_autoSpinsCount = 0;
						_lastAutoSpin = false;
					}

					ReelsStates.GoTo(GameLogic, ReelsStates.RegularSpin);
				}

				OnSlotStop.SafeInvoke();
			};

			// Ends whichever stop animation was chosen for this spin, so DoStop can cut the reels
			// short.
			GameLogic.StoppingToStop.Triggered += (obj) => { GameLogic.Stopping.EnterAction.End(); };

			// Adds the delegates these events hold right now. Handlers attached to
			// StartMakeRequest or EndMakeRequest after this runs are not called from these states.
			GameLogic.MakeRequest.Entering += StartMakeRequest; 
			GameLogic.MakeRequest.Exited += EndMakeRequest;

			// The animation builders run before the logic builders. CreateAutoSpinAnimation also
			// adds the AutoSpin.Entered handler.
			CreateRegularSpinAnimation();
			CreateFreeSpinAnimation();
			CreateReSpinAnimation();
			CreateBonusAnimation();
			CreateScatterAnimation();
			CreateFreeSpinRecoveryAnimation();
			CreateReSpinRecoveryAnimation();

			CreateRegularSpinLogic();
			CreateAutoSpinAnimation();
			CreateFreeSpinLogic();
			CreateReSpinLogic();
			CreateBonusLogic();
			CreateScatterLogic();
			CreateFreeSpinRecoveryLogic();
			CreateReSpinRecoveryLogic();
			CreateEnterSlotLogic(); 
		}

		protected virtual void CreateEnterSlotLogic()
		{
			// Removing before adding keeps a single IdleEntered subscription if the game logic is
			// built more than once.
			GameLogic.Idle.Entered -= IdleEntered;
			GameLogic.Idle.Entered += IdleEntered;
		}
		
		/// <summary>
		/// Nothing follows the await, so a handler that holds the awaiter only delays this method,
		/// not the state machine.
		/// </summary>
		private async void IdleEntered()
		{
			Awaiter awaiter = new Awaiter();
			EnterSlot.SafeInvoke(awaiter);
			await awaiter;
		}
		
		private void InitSpinnedReels()
		{
			// Each set falls back to the regular config, then the static config. The free and gift
			// sets also fall back to the regular config. When every source is null, the start-game
			// reels are used, so _startGameSpinnedReels must be set before this runs.
			_spinnedReels = TransformSpinnedReels(GameConfig.RegularSpinConfig.SpinedReels ?? GameConfig.StaticConfig.SpinedReels);
			_freeSpinReels = TransformSpinnedReels(
				GameConfig.FreeSpinConfig.SpinedReels
				?? GameConfig.RegularSpinConfig.SpinedReels
				?? GameConfig.StaticConfig.SpinedReels);
			_giftSpinReels = TransformSpinnedReels(
				GameConfig.GiftSpinConfig.SpinedReels
				?? GameConfig.RegularSpinConfig.SpinedReels 
				?? GameConfig.StaticConfig.SpinedReels);
		}

		/// <summary>
		/// Turns rows into columns, trimmed to the shortest row. For example, [[1,2,3],[4,5]]
		/// becomes [[1,4],[2,5]] and the 3 is dropped. A null input returns the start-game reels as
		/// they are, without this reshaping.
		/// </summary>
		private List<List<int>> TransformSpinnedReels(int[][] reels)
		{
			if (reels == null)
			{
				return _startGameSpinnedReels;
			}

			List<List<int>> result = new List<List<int>>();

			int max = reels[0].Length;
			for (int index = 1; index < reels.Length; index++)
			{
				if (max > reels[index].Length)
				{
					max = reels[index].Length;
				}
			}
			
			for (int reelId = 0; reelId < max; reelId++)
			{
				List<int> columns = new List<int>();
				for (int i = 0; i < reels.Length; i++)
				{
					columns.Add(reels[i][reelId]);
				}
				result.Add(columns);
			}

			return result;
		}
		
		protected void SetSpinnedReels(bool isFreeSpin, bool isGiftFreeSpin = false)
		{
			// For example, a call with isFreeSpin true and isGiftFreeSpin false maps to FreeSpin.
			// When the free reels are already set, the call returns without touching
			// IconEnumerator.
			SpinnedReelsState state = isFreeSpin
				? isGiftFreeSpin
					? SpinnedReelsState.GiftFreeSpin
					: SpinnedReelsState.FreeSpin
				: SpinnedReelsState.RegularSpin;
			
			if (state == _spinnedReelsState)
			{
				return;
			}
			
			_spinnedReelsState = state;
			GameEnvironment.IconEnumerator.SetSpinedReels(
				!isFreeSpin
					? _spinnedReels
					: isGiftFreeSpin 
						? _giftSpinReels : _freeSpinReels);
		}
		
		public virtual void StartGame(GameEnvironment environment, StartGameResponse startGameResp)
		{
			currentResponse = startGameResp.SpinResponse;
			environment.IconEnumerator.SetInitialReels(startGameResp.InitialReels);
			_startGameSpinnedReels = startGameResp.SpinedReels;
			InitSpinnedReels();
			// The state is set to match the reels handed over just below, so a later
			// SetSpinnedReels call for the same mode does nothing.
			_spinnedReelsState = startGameResp.CurrentFreeSpins > 0
				? startGameResp.SpinResponse.IsNextSpinWillBeGift 
					? SpinnedReelsState.GiftFreeSpin 
					: SpinnedReelsState.FreeSpin
				: SpinnedReelsState.RegularSpin;
			
			environment.IconEnumerator.SetSpinedReels(
				startGameResp.CurrentFreeSpins > 0
					? startGameResp.SpinResponse.IsNextSpinWillBeGift ? _giftSpinReels : _freeSpinReels
					: _spinnedReels);

			// Every animation lambda reads _behaviorProvider, so it must exist before CreateGame
			// and before any state change below.
			var factory = new SlotBehaviorFactory(environment, GameConfig);

			_behaviorProvider = new SlotBehaviorProvider
			{
				RegularSpinBehavior = factory.CreateBehavior(environment.BehaviorDescriptionProvider.RegularSpinBehaviorDescription),
				FreeSpinBehavior = factory.CreateBehavior(environment.BehaviorDescriptionProvider.FreeSpinBehaviorDescription),
				ReSpinBehavior = factory.CreateBehavior(environment.BehaviorDescriptionProvider.ReSpinBehaviorDescription),
				AutoSpinBehavior =  factory.CreateBehavior(environment.BehaviorDescriptionProvider.AutoSpinBehaviorDescription),
				ScatterBehavior = factory.CreateBehavior(environment.BehaviorDescriptionProvider.ScatterBehaviorDescription),
				BonusBehavior = factory.CreateBehavior(environment.BehaviorDescriptionProvider.BonusBehaviorDescription)
		};

			CreateGame(environment);
			// The machine is stopped and started again before the recovery steps below.
			GameLogic.StateMachine.Stop();
			GameLogic.StateMachine.Start();
			
			// Recovery runs in a fixed order: bonus, scatter, free spins, re spins. Each step
			// requests its own state, so when several flags are set, the later requests follow the
			// earlier ones.
			if (startGameResp.HasBonus)
			{
				BonusOnStartGame();
			}
			
			if (currentResponse.IsScatter)
			{
				ScatterOnStartGame(currentResponse.miniGameId);
			}

			if (startGameResp.CurrentFreeSpins > 0)
			{
				FreeSpinsOnStartGame();
			}

			if (currentResponse.ReSpinCount > 0)
			{
				ReSpinsOnStartGame();
			}
		}

		protected virtual void ReSpinsOnStartGame()
		{
			// A count at or above the maximum restarts the sequence without a recovery event. A
			// lower count announces the recovery and resumes at ReSpinRecovery, or at LastReSpin
			// for a count of 1.
			if (currentResponse.ReSpinCount >= _maxReSpinsQuantity)
			{
				ReelsStates.GoTo(GameLogic, ReelsStates.StartReSpin);
			}
			else
			{
				ReSpinRecovery.SafeInvoke(new EventArgs.ReSpins.Recovery(_maxReSpinsQuantity, currentResponse.ReSpinCount));
				ReelsStates.GoTo(GameLogic,
					currentResponse.ReSpinCount == 1 ? ReelsStates.LastReSpin : ReelsStates.ReSpinRecovery);
			}
		}

		protected virtual void FreeSpinsOnStartGame()
		{
		    // The state change is requested before the recovery and count events.
		    // FreeSpinRecovery.Entered then checks for gift spins and picks the next request.
		    ReelsStates.GoTo(GameLogic, ReelsStates.FreeSpinRecovery);
			
			FreeSpinRecovery.SafeInvoke(new EventArgs.FreeSpins.Recovery(currentResponse.IsNextSpinWillBeGift,
				currentResponse.CurrentFreeSpins, currentResponse.TotalFreeSpins, currentResponse.FreeSpinsAmount, currentResponse.freeSpinModeId, currentResponse.IncreasingFreeSpinMultiplier));
			
			UpdateFreeSpinCount(currentResponse.CurrentFreeSpins, currentResponse.TotalFreeSpins, currentResponse.IncreasingFreeSpinMultiplier);
		}

		protected virtual bool IsScatterGame(SpinResponse response)
		{
			// Other scatter types with IsScatter set skip the Scatter state and fall through to
			// the later NextProcess branches.
			List<string> scatterTypeList = new List<string>()
			{
				"PAYING", "MINI_GAME"
			};
				
			return currentResponse.IsScatter && scatterTypeList.Contains(currentResponse.ScatterType);
		}

		protected virtual void ScatterOnStartGame(int miniGameId)
		{
			ReelsStates.GoTo(GameLogic, ReelsStates.Scatter);
		}

		protected virtual void BonusOnStartGame()
		{
			ReelsStates.GoTo(GameLogic, ReelsStates.Bonus);
		}

		public virtual async void DoSpin()
		{
			// The gift check and its event are awaited before the spin request, so a manual spin
			// can start on gift reels.
			await CheckForGiftFreeSpins();
			ReelsStates.GoTo(GameLogic, ReelsStates.MakeRequest);
		}

		/// <summary>
		/// Resets the last-spin flag and announces the run. The first auto spin is then counted
		/// down at once through DoAutoSpin.
		/// </summary>
		public virtual void StartAutoSpin(long count)
		{
			_lastAutoSpin = false;
			_autoSpinsCount = count;
			AutoSpinsStarted.SafeInvoke(_autoSpinsCount);
			DoAutoSpin();
		}

		public virtual void StopAutoSpin()
		{
			// Outside the Stopping and AutoSpin states only the flag changes. The run then ends at
			// the next base-game NextProcess or AutoSpin entry.
			_lastAutoSpin = true;

			if (ReelsStates.ActiveStateIs(GameLogic, ReelsStates.Stopping))
			{
				// Stops the reels at once only when the transition into stopping has no animation
				// set.
				if (GameLogic.MakeRequestToStoppingNextProcess.Animation == null) 
				{
					DoStop();
				}
			}
			else if (ReelsStates.ActiveStateIs(GameLogic, ReelsStates.AutoSpin))
			{
				AutoSpinsFinished.SafeInvoke(_autoSpinsCount);
				_autoSpinsCount = 0;
				_lastAutoSpin = false;
				ReelsStates.GoTo(GameLogic, ReelsStates.Idle);
			}
		}

		/// <summary>
		/// Reaching Stop runs the StoppingToStop handler, which ends the current stop animation.
		/// </summary>
		public virtual void DoStop()
		{
			ReelsStates.GoTo(GameLogic, ReelsStates.Stop);
		}

		public virtual void Update(GameTime time)
		{ 
	        // Frames are forwarded only once an environment exists, since ReelEngine is null
	        // before that.
	        if (ReelEngine != null)
	        {
	        	ReelEngine.Update(time); 
	        }
		} 
	}
}
