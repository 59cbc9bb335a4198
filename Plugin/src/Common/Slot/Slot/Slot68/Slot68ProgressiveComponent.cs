/*
 * Drives a progress ladder that a character climbs as stars reach it. Run starts after an
 * extra-win awaiter completes. It turns special reel icons into stars that fly to the character,
 * and a Santa symbol into an animation that releases five more stars. Each landed star calls
 * UpdateProgress, which lights ladders and queues steps that UpdateElfPosition plays one at a
 * time. _activatorCallbackCounter joins the icon and Santa sequences, so OnFlyingObjectsDelivered
 * carries on only after both have finished. When a progressive game is due, autospins stay paused
 * and free spins are held until OnGameEnded.
 */
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using Evtero.States;
using System;
using System.Collections.Generic;
using ReelsEngine;
using ReelsEngine.EventArgs.FreeSpins;
using Slots.Common.Plugin.Model;
using Evtero.Entities;
using Slots.Common;
using Plugin.Common.Slot.Events;


namespace Plugin.Common.Slot.Slot.Slot68
{
	public class Slot68ProgressiveComponent : ProgressiveComponent
	{
		/// <summary>
		/// Number of ladders already switched on. UpdateProgress lights only the ladders from this
		/// index up to the new target, and resets them all when the target is lower.
		/// </summary>
		protected int _enableProgressItems	= 0;
		/// <summary>
		/// Step count within the current cycle. It wraps to 0 at _progressSize, and two steps make
		/// one ladder.
		/// </summary>
		protected int	_accurateProgress		= 0;

		/// <summary>
		/// Number of star sequences still running. Run raises it once per sequence, and
		/// OnFlyingObjectsDelivered acts only when it falls back to zero.
		/// </summary>
		private int _activatorCallbackCounter = 0;

		protected const string _enableLadderState = "step_on";
		private const string _disableLadderState = "step_off";

		protected const string _elfAfterMoveState = "odd_idle";	// постановка на нужное количество пройденных элфом шагов
		protected const string _elfAfterStepState = "even_idle";

		/// <summary>
		/// UpdateElfPosition posts these for even and odd steps, and pairs each one with one of the
		/// idle states above.
		/// </summary>
		protected const string _elfMoveState			= "even_step";
		protected const string _elfStepState			= "odd_step";

		private const string _elfEmptyState				= "empty";

		private const string STAR_SOUND_STATE = "sound";

		private const string SANTA_SOUND_STATE = "fiveStars_snd";

		/// <summary>
		/// Symbol id searched on the view reels to start the Santa animation.
		/// </summary>
		private const int SANTA_ID = 17;

		private const int SANTA_STAR_COUNT = 5;

		/// <summary>
		/// Used as the duration of an empty action that delays the icon stars before they fly.
		/// </summary>
		private const int ELF_THROW_DELAY = 1500;

		private const int FROM_SANTA_FLYING_TIME = 180;

		private ActionActivator _santaFlyObjActivator;

		protected readonly Vector2D ELF_STAR_POS				= new Vector2D(0.8f, 0.4f);

		/// <summary>
		/// Item2 is the horizontal offset of the Santa animation, in symbol widths; Item1 is not
		/// read in this class.
		/// </summary>
		private readonly Tuple<int,int> featureHolderPos	= new Tuple<int, int>(1, 2);
		private SlotFeatureHolder _featureHolder;

		protected override int FLYING_TIME				{ get { return 600; } }													//	количество времени анимации летающей звезды
		
		protected override int DELTA_FOR_PREPARE_BONUS	{ get { return 7; } }   // до начала прогрессивной игры

		/// <summary>
		/// True while UpdateElfPosition is walking through _elfStepQueue. New progress then only
		/// enqueues a step instead of starting a second chain.
		/// </summary>
		private bool _isQueueProcessing				= false;

		/// <summary>
		/// Step values from UpdateProgress that the character has not walked yet. The value divided
		/// by 2 names the ladder, and its parity picks the animation.
		/// </summary>
		private Queue<int>						_elfStepQueue				= new Queue<int>();

		/// <summary>
		/// Stars released by Santa, parented under the Santa animation's "Gift_pos" object.
		/// </summary>
		List<SceneObject> _santaFlyObjects = new List<SceneObject>();

		private SceneObject _elfFlash;

		private SceneObject _scene;

		/// <summary>
		/// Parent of the stars built from reel icons, found as "scatter_holder".
		/// </summary>
		protected SceneObject _starHolder;

		/// <summary>
		/// Awaiter from the Start message. It is retained while a progressive game is due and
		/// released in OnGameEnded.
		/// </summary>
		private Awaiter _freeSpinsAwaiter;

		// -------------------------------------------------------------------------	
		public Slot68ProgressiveComponent(IProgressiveNameConvention nameConvention, string flyingObjScneName, int specialIconId, int prizesQuantity) :
			base(nameConvention, flyingObjScneName, specialIconId, prizesQuantity)
		{
		}
		
		// -------------------------------------------------------------------------
		public override void Initialize()
		{
			base.Initialize();
			if (_promotionObj != null)	_elfFlash	= _promotionObj.FindById<SceneObject>("elf_flash");

			if (_gameScene != null) _starHolder = _gameScene.FindById<SceneObject>("scatter_holder");
		}

		public virtual ProgressiveGameComponent CreateProgressiveGameComponent(LoadContext context)
		{
			return new Slot68ProgressiveGameComponent(_sceneBuilder, context.ContentManager, _gameScene, context.DoScatterRequestAsync, _prizesQuantity, context.EventAggregator);
		}

		// -------------------------------------------------------------------------
		public override void Load(LoadContext context)
		{
			base.Load(context);

			_progressiveGameComponent = CreateProgressiveGameComponent(context);

			// The bonus game's end resets progress and resumes play through OnGameEnded.
			if(_progressiveGameComponent != null)	_progressiveGameComponent.OnGameEnded	+= OnGameEnded;

			// Star animations begin on extra wins, through OnExtraWinGained.
			_gameScene.ExtraWinGained			+= OnExtraWinGained;

			_scene						= context.Scene;
		}
		// -------------------------------------------------------------------------
		public override void Unload(LoadContext context)
		{
			// Skips cleanup when the base component never initialized.
			if (_isInitialized == false)
				return;
			if(_starHolder!=null && _santaFlyObjects!=null)
			{for (int i=0; i<_santaFlyObjects.Count; ++i)
				_starHolder.RemoveChild(_santaFlyObjects[i]);
			_santaFlyObjects.Clear();
			}
			for(int i=0; i<_flyingObjects.Count; ++i)
			{var obj = _flyingObjects[i];
			_starHolder.RemoveChild(obj);
			}
			_flyingObjects.Clear();
			
			if (_santaFlyObjActivator != null)
				_santaFlyObjActivator.Stop();
			
			_scene = null;

			base.Unload(context);
		}

		private async void OnExtraWinGained(Awaiter awaiter, ExtraWinType extraWin, LevelChangedEventArgs args)
		{
			// Run waits until the sender completes the awaiter, so stars only start after that
			// point.
			await awaiter;
			Run();
		}

		// -------------------------------------------------------------------------
		public override void Run(Awaiter<bool> awaiter = null)
		{
			//	вся эта функция является началом прогрессивной игры, в том числе и в FreeSpin-ах
			var spinResult		= _responseWrapper.SpinResult != null ? _responseWrapper.SpinResult : _responseWrapper.GameResponse.lastSpinResult;
			ParseProgressState(spinResult);
			
			FindSpecialIcons(spinResult.viewReels);

			// After ELF_THROW_DELAY, all icon stars fly in parallel over FLYING_TIME. Each landing
			// hides and detaches its star and adds one step, so three icons give three steps.
			if (_flyingObjects.Count != 0)
			{
				_activatorCallbackCounter++;

				var actions = new List<AbstractIntervalAction>();
				for (int i=0; i<_flyingObjects.Count; ++i)
				{
					var flyingObj		= _flyingObjects[i];
					// Linear interpolation: c = 0.5 gives the midpoint between start and target.
					var a	= new MoveToObject(_flyingObjects[i], _promotionObj).WithInterpolateFunction(delegate(Vector2D a, Vector2D b, float c) { return a+(b-a)*c; }).WithDuration(FLYING_TIME); 
					a.Beginning += delegate
					{
						flyingObj.Visible		= true;
						flyingObj.PostStateMachineEventAsync(_nameConvention.FlyingObjState);
						flyingObj.PostStateMachineEventAsync(STAR_SOUND_STATE);
					};
					a.Done	+= delegate
					{
						flyingObj.Visible = false;
						_flyingObjects.Remove(flyingObj);
						_starHolder.RemoveChild(flyingObj);
						UpdateProgress();
					};
					actions.Add(a);
				}

				var actionsList = new List<AbstractIntervalAction>();
				actionsList.Add(
					new InterpolateAction<int>()
					.WithDuration(ELF_THROW_DELAY)
					);
				actionsList.Add(
					new ParallelAction(actions)
					);
				
				_flyingObjActivator		= new ActionActivator(_game,
					new SequenceAction(actionsList)
					);
				_flyingObjActivator.Start();

				_flyingObjActivator.Action.Done += OnFlyingObjectsDelivered;
			}

			// Item1 is -1 when no SANTA_ID symbol is on the view reels. Otherwise it is appended
			// to "wild" to pick the Santa start state.
			var specialIconsCount	= SlotFeatureHolder.FindSpecialSymbol(spinResult.viewReels, SANTA_ID);
			
			if(specialIconsCount.Item1 != -1)
			{
				// Announces an internal animation and pauses autospins. OnSantaCollapsed undoes
				// both unless a progressive game follows.
				MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.InternalAnimation>(new SlotEvents.InternalAnimation(){Started = true});

				// The counter is raised now, though Santa's star sequence starts later in
				// AddSantaPromotions, so the icon sequence alone cannot finish the round.
				_activatorCallbackCounter++;

				_reelsGame.SetPauseAutospins(true);
				
				_featureHolder = new SlotFeatureHolder("slot/santa.object", _scene, _contentManager, _sceneBuilder);
				_featureHolder.OnAnimDone += AddSantaPromotions;
				_featureHolder.OnAnimStart += OnSantaAppear;
				
				// Example: with Item2 = 2, the animation sits two symbol widths right of the icon
				// renderer, at the same height.
				var pos = _iconRendererObject.Model.Position +
					new Vector2D(_reelConfig.SymbolSize.X*(featureHolderPos.Item2), 0);
				
				_featureHolder.Start(pos, "wild" + specialIconsCount.Item1);
			}
		}

		// -------------------------------------------------------------------------

		protected override void OnSpin()
		{
			// Stops the icon animations started by SpecialIconFound before the next spin begins.
			_reelsGame.ReelEngine.StopAllAnimations();
			base.OnSpin();
		}
		
		// -------------------------------------------------------------------------
		protected override void SpecialIconFound(int i, int j)
		{
			// i is the row and j the column. GetStopedEntity takes them swapped, and the position
			// below uses j for x and i for y.
			var e = _reelsGame.ReelEngine.GetStopedEntity(j, i);
			_reelsGame.ReelEngine.StartAnimation(e, "");



			if (_sceneBuilder != null && _flyingItemRes != null)
			{
				var obj = _sceneBuilder.BuildSceneObject<SceneObject>("root", _flyingItemRes);
				if (obj != null)
				{
					_starHolder.AddChild(obj);
					// ELF_STAR_POS offsets the star within its cell. For row 1, column 2, the star
					// starts 2.8 symbol widths and 1.4 symbol heights from the renderer.
					obj.Model.Position = _iconRendererObject.Model.Position + new Vector2D(_reelConfig.SymbolSize.X*(ELF_STAR_POS.X+j),_reelConfig.SymbolSize.Y*(ELF_STAR_POS.Y+i));
					// Stays hidden until its flight begins in Run.
					obj.Visible			 = false;
					_flyingObjects.Add(obj);
				}

			}
		}

		private void OnSantaAppear(Evtero.Scene.SceneObject holder)
		{
			// The handler unsubscribes itself, so Santa's sound is posted once per Santa.
			if (_featureHolder != null)
				_featureHolder.OnAnimStart -= OnSantaAppear;

			if (holder != null)
			{
				var santaSound = holder.FindById<SceneObject>("santa_snd");
				if (santaSound != null)
					santaSound.PostStateMachineEventAsync(SANTA_SOUND_STATE);
			}
		}

		private void AddSantaPromotions(SceneObject holder)
		{
			// Runs when Santa's animation is done, and builds the five-star sequence.
			if(_featureHolder!=null)	_featureHolder.OnAnimDone -= AddSantaPromotions;

			if(holder==null)	return;

			var Gift_posObj=holder.FindById<SceneObject>("Gift_pos");
			if (Gift_posObj == null) return;

			var actions		= new List<AbstractIntervalAction>();

			// ----------------- add promotions objects
			for(int i=0; i<SANTA_STAR_COUNT; ++i)
			{	var santaFlyObj	= _sceneBuilder.BuildSceneObject<SceneObject>("root", _flyingItemRes);
			
				if (santaFlyObj != null)
				{
					Gift_posObj.AddChild(santaFlyObj);
					_santaFlyObjects.Add(santaFlyObj);
				}
			}

			// ------------- main
			for(int i=0; i<SANTA_STAR_COUNT+1; ++i)
			{	var localActions		= new List<AbstractIntervalAction>();
				// Step i plays star i's appear states while star i-1 flies to the character, so
				// appearing and flying overlap. Five stars make six steps: the first only appears
				// and the last only flies.
				if(i<SANTA_STAR_COUNT)
				{	var flyingObject			= _santaFlyObjects[i];
					var st					= flyingObject.StateMachine.FindStateById(_nameConvention.FlyingObjState);
					if (st != null)			localActions.Add(st.EnterAction);
					st					= flyingObject.StateMachine.FindStateById("get");
					if (st != null)			localActions.Add(st.EnterAction);
				}

				int idx					= i-1;
				if(idx>=0)
				{	var flyingObject	= _santaFlyObjects[idx];
					var	activeAction	= new MoveToObject(flyingObject, _promotionObj).WithInterpolateFunction(delegate(Vector2D a, Vector2D b, float c) { return a+(b-a)*c; }).WithDuration(FROM_SANTA_FLYING_TIME);
					activeAction.Beginning += delegate{ flyingObject.PostStateMachineEventAsync(STAR_SOUND_STATE); };
					// Each Santa star adds one progress step, five per Santa.
					activeAction.Done		+= delegate{ UpdateProgress();		flyingObject.Visible = false; };
					localActions.Add(activeAction);
				}
					
				actions.Add(new ParallelAction(new List<AbstractIntervalAction>(localActions)));
			}
			
			_santaFlyObjActivator		= new ActionActivator(_game,
				new SequenceAction(actions)
				);
			_santaFlyObjActivator.Start();

			// When done, the sequence lowers the shared counter like the icon sequence does.
			_santaFlyObjActivator.Action.Done += OnFlyingObjectsDelivered;
		}

		// -------------------------------------------------------------------------
		protected override void OnFlyingObjectsDelivered()
		{
			// Returns until every started sequence is done. With icon stars and Santa the counter
			// is 2, so only the second Done gets past.
			if (--_activatorCallbackCounter != 0)	return;

			if(_flyingObjActivator != null)
			{
				_flyingObjActivator.Action.Done -= OnFlyingObjectsDelivered;
				_flyingObjActivator = null;
			}

			// With Santa, collapse it and continue in OnSantaCollapsed once the "collaps" enter
			// action is done. Without Santa, the win animation starts here if a progressive game
			// is due.
			if(_santaFlyObjActivator != null)
			{
				_santaFlyObjActivator.Action.Done -= OnFlyingObjectsDelivered;
				_santaFlyObjActivator		= null;

				if (_featureHolder != null && _featureHolder.Holder != null && _featureHolder.Holder.StateMachine != null)
				{
					var st	= _featureHolder.Holder.StateMachine.FindStateById("collaps");
					if (st != null)	st.EnterAction.Done		+= OnSantaCollapsed;
					
					_featureHolder.Holder.PostStateMachineEventAsync("collaps");
				}
			}
			else if(IsProgressiveGameOnSpin)	StartFinishElfAnim();

			if (_currentProgressTxt != null) _currentProgressTxt.Text = _currentProgress.ToString();

			// Santa's stars are cleared for the next round.
			for(int i=0; i<_santaFlyObjects.Count; ++i)	_starHolder.RemoveChild(_santaFlyObjects[i]);
			_santaFlyObjects.Clear();
		}

		void OnSantaCollapsed()
		{
			// With a progressive game due, autospins stay paused here until OnGameEnded resumes
			// them.
			if(_featureHolder != null)
			{	_featureHolder.Dispose();
				_featureHolder		= null;
			}

			if(IsProgressiveGameOnSpin)	StartFinishElfAnim();
			else
			{
				MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.InternalAnimation>(new SlotEvents.InternalAnimation(){Started = false});

				_reelsGame.SetPauseAutospins(false);
			}
		}


		// -------------------------------------------------------------------------
		void StartFinishElfAnim()
		{
			var finish				= _promotionObj.StateMachine.FindStateById<State>(_nameConvention.WinState);
			Action finishAction		= null;
			// The handler removes itself, so OnReachProgressEnd runs once for this win state exit.
			finishAction		= delegate
									{	finish.Exited		-= finishAction;
										OnReachProgressEnd();
									};
			finish.Exited		+= finishAction;
			
			_promotionObj.PostStateMachineEventAsync(_nameConvention.WinState);
			// The win state is also posted to _targetPos.
			_targetPos.PostStateMachineEventAsync(_nameConvention.WinState);
		}

		// -------------------------------------------------------------------------
		protected override void UpdateProgress(float progress = -1)
		{
			// -1 means one landed star. With size 10 and step 9, the next step wraps to 0, the
			// ladder target drops below _enableProgressItems, and ResetProgress runs. Any other
			// value is a fraction rounded to the nearest step, e.g. 0.45 of 10 gives 5, and queues
			// no walk.
			if (progress == -1)
			{	_accurateProgress					= (++_accurateProgress)%_progressSize;							
				_elfStepQueue.Enqueue						(_accurateProgress);
				progress								= _accurateProgress / (float)_progressSize;
			}
			else
			{	_accurateProgress						= ((int)(progress*_progressSize+0.5f));
			}

			if (_currentProgressTxt != null) _currentProgressTxt.Text	= _accurateProgress.ToString();
			
			if(_isInitialized && _elfFlash!=null)	_elfFlash.PostStateMachineEventAsync("flash");
			
			// ---------- анимации .
			int to  = _accurateProgress/2;
			if(to<_enableProgressItems)	ResetProgress();
			for (int i=_enableProgressItems; i<to; ++i)
			{
				var   ladder = _gameScene.FindById<SceneObject>(string.Format("ladder_{0}", i));
				if (ladder != null)
				 ladder.PostStateMachineEventAsync(_enableLadderState);
			}
			_enableProgressItems = to;

			// A chain that is already running picks up the newly queued step itself.
			if(!_isQueueProcessing)
			UpdateElfPosition();
		}

		protected void UpdateElfPosition()
		{
			// Before initialization there is no walk. The character is placed on ladder
			// _enableProgressItems, with its idle state chosen by the parity of _currentProgress.
			if(!_isInitialized)
			{	var   ladder = _gameScene.FindById<SceneObject>(string.Format("ladder_{0}", _enableProgressItems));
				if (ladder != null)
					{
					_promotionObj.Model.Position = ladder.Model.Position;
					_promotionObj.PostStateMachineEventAsync(_currentProgress%2==0 ? _elfAfterMoveState : _elfAfterStepState);
					}

				return;
			}

			// Takes one step to ladder stepPin/2. An even step plays the move animation and waits
			// for odd_idle; an odd step plays the step animation and waits for even_idle. When
			// that idle entry is done, the character snaps onto the ladder and the next queued
			// step runs, or else the chain ends.
			if (_elfStepQueue.Count== 0)		return;
			var stepPin			= _elfStepQueue.Dequeue();
			var nextLadder			= _gameScene.FindById<SceneObject>(string.Format("ladder_{0}", stepPin/2));
			if (nextLadder == null)					return;

			_isQueueProcessing		= true;

			// анимации
			var toMoving		= stepPin%2==0;

			// ----------- вешаем обработчик на idle анимации
			State postPromotion = _promotionObj.StateMachine.FindStateById<State>(toMoving ? _elfAfterMoveState : _elfAfterStepState);
			if (postPromotion != null)
			{
			Action onEnd		= null;
			onEnd				= delegate
									{
										postPromotion.EnterAction.Done		-= onEnd;

										_promotionObj.Model.Position		 = nextLadder.Model.Position;

										if(_elfStepQueue.Count!=0)		UpdateElfPosition();
										else							_isQueueProcessing		= false;
									};
			postPromotion.EnterAction.Done	+= onEnd;
			}
			
			if (_promotionObj!=null)
			_promotionObj.PostStateMachineEvent(toMoving ? _elfMoveState : _elfStepState);
		}

		// -------------------------------------------------------------------------
		protected override void OnGameEnded()
		{
			// Ends the bonus round: progress is reset, autospins resume, held free spins are
			// released, and any queued steps are walked.
			ResetProgressive();

			_reelsGame.SetPauseAutospins(false);
			if(_freeSpinsAwaiter!=null)
				_freeSpinsAwaiter.Release();

			UpdateElfPosition();
		}
		
		// -------------------------------------------------------------------------
		protected void ResetProgress()
		{
			// Switches off ladder_0 upward until the first missing one, at most 100. The character
			// then returns to the ProgressBar object, first in the empty state and then idle.
			for (int i = 0; i < 100; ++i)
			{
				var   ladder = _gameScene.FindById<SceneObject>(string.Format("ladder_{0}", i));
				if (ladder == null) break;
			 ladder.PostStateMachineEventAsync(_disableLadderState);
			}

			_promotionObj.PostStateMachineEventAsync(_elfEmptyState);
			_promotionObj.Model.Position = _gameScene.FindById<SceneObject>(_nameConvention.ProgressBar).Model.Position;
			_promotionObj.PostStateMachineEventAsync(_elfAfterMoveState);

			_enableProgressItems			= 0;
		}
		
		
		// -------------------------------------------------------------------------
		public override void Handle(Start message)
		{
			base.Handle(message);
			_freeSpinsAwaiter = message.Awaiter;
			// AddRef keeps free spins waiting while a progressive game is due.
			if( IsProgressiveGameOnSpin )
				_freeSpinsAwaiter.AddRef();
		}
		
		// -------------------------------------------------------------------------
		public override void Handle(End message)
		{
			base.Handle(message);
			// After End, OnGameEnded has no free-spins awaiter left to release.
			_freeSpinsAwaiter = null;
		}
		
		// -------------------------------------------------------------------------
		public override void Dispose()
		{
			if (_featureHolder != null)
			{
				_featureHolder.Dispose();
				_featureHolder = null;
			}

			_freeSpinsAwaiter		= null;
			_starHolder				= null;
            
			base.Dispose();
		}
	}
}
