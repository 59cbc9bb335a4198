/*
 * Plays a musketeer shooting animation over wild cells with ids 15 to 19 after a spin with win
 * lines, swapping each cell into the substitute icon and hiding the new entity until the reels
 * stop. Run takes an awaiter, adds a reference, starts the action through a reused
 * ActionActivator, and releases the reference once when the action is done. ShowAllEntities,
 * hooked on entering the stopping state, makes every entity visible again. On gift free spins or
 * the end of free spins, RemoveMusketeer stops the activator, clears the holder, restores the
 * substituted icons and shows all entities, if Athos is current.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using Evtero.Scene;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.ReelEngineExtentions;
using ReelsEngine;
using ReelsEngine.EventArgs.FreeSpins;
using Slots.Common;
using FreeSpins = ReelsEngine.EventArgs.FreeSpins;

namespace Plugin.Common.Slot.Slot.Slot65
{
    internal class Slot65SubstituteWildComponent : SubstituteWildComponent, IMusketeerType, IRunnerComponent, IListener<FreeSpins.End>
	{
		private SceneObject _gameScene;
		private SceneObject _holder;

        /// <summary>
        /// Icon id written into every wild cell during substitution.
        /// </summary>
        private readonly int _substitudeIconId;
		/// <summary>
		/// Icons per volley; it must be positive because it is a modulus divisor.
		/// </summary>
		private readonly int _shotPeriod;

		/// <summary>
		/// A single activator reused across runs; only its Action is swapped.
		/// </summary>
		private ActionActivator _actionActivator;

	    private MusketeerComponent _musketeerComponent;
        private FooterComponent _footerComponent;

		/// <summary>
		/// Inclusive id range passed to GetWildList.
		/// </summary>
		private const int WILD_ICON_START_ID = 15;
		private const int WILD_ICON_END_ID = 19;
		private const int WILD_DELAY = 1100;

	    public Slot65SubstituteWildComponent(MusketeerComponent musketeerComponent, FooterComponent footerComponent, int substituteId, int shotPeriod)
	    {
            _substitudeIconId = substituteId;
	        _shotPeriod = shotPeriod;

            _musketeerComponent = musketeerComponent;
            _footerComponent = footerComponent;
	    }

	    public MusketeerType GetMusketeerType()
	    {
	        return MusketeerType.Athos;
	    }

	    public override void Load(LoadContext context)
	    {
	        base.Load(context);

            if (context != null)
            {
                _gameScene = context.GameScene;
            }
	    }

	    public override void OnGameSceneLoaded(SceneObject scene)
	    {
            MachineEnvironment.EventAggregator.AddListener(this);

            _holder = scene.FindById<SceneObject>(MusketeerHelper.MUSKETEER_HOLDER_NAME);
        }
		public override void Unload(LoadContext context)
		{
			base.Unload(context);

			_gameScene = null;
			_holder = null;
			_actionActivator = null;
		    _musketeerComponent = null;

            MachineEnvironment.EventAggregator.RemoveListener(this);
        }
		public override void Initialize()
		{
			// Entities hidden by substitution become visible again when the reels enter the
			// stopping state.
			_reelsGame.GameLogic.Stopping.Entering += ShowAllEntities;
		}
		public override void Subscribe()
		{
            base.Subscribe();

			_reelsGame.IsGiftFreeSpinsGained += ReelsGameOnIsGiftFreeSpinsGained;
		}

		public override void Unsubscribe()
		{
            base.Unsubscribe();
            // These guards let Unsubscribe run when _reelsGame or its GameLogic is null.
            if (_reelsGame != null)
            {
                _reelsGame.IsGiftFreeSpinsGained -= ReelsGameOnIsGiftFreeSpinsGained;
                if (_reelsGame.GameLogic != null)
                {
                    _reelsGame.GameLogic.Stopping.Entering -= ShowAllEntities;
                }
			}
		}

		private void ReelsGameOnIsGiftFreeSpinsGained(IsGiftFreeSpins e)
		{
			if (e.IsGiftSpins)
			{
				RemoveMusketeer();
			}
		}

        public void Handle(FreeSpins.End e)
        {
            RemoveMusketeer();
        }

        private void ShowAllEntities()
        {
			if (_reelsGame == null ||
				_reelsGame.ReelEngine == null ||
				_reelsGame.ReelEngine.EntitiesEngine == null)
				return;
            // Visibility is reset for every entity, not only the substituted ones.
            foreach (var entity in _reelsGame.ReelEngine.EntitiesEngine.GetAllEntities().Array)
            {
                _reelsGame.ReelEngine.SetVisible(entity, true);
            }
        }


        private ActionActivator GetActionActivator(AbstractAction action)
		{
            // Created lazily on first use; this needs _gameScene, which is set in Load.
            if (_actionActivator == null)
            {
                _actionActivator = new ActionActivator(_gameScene.Game, action);
            }
            else
            {
                _actionActivator.Action = action;
            }

			return _actionActivator;
		}

		private AbstractIntervalAction GetSubstituteAction(IconInfo icon)
		{
		    var stopback = new EmptyAction();
            if (_reelsGame != null && _reelsGame.ReelEngine != null && _reelsGame.ReelEngine.EntitiesEngine != null)
            {
                // The draw id is read when the action is built, but the substitution happens when
                // the action begins.
                var drawId = _reelsGame.ReelEngine.GetStopedIconIndex(icon.ReelIndex, icon.LineIndex);
                stopback.Beginning +=
                    () =>
                    {
                        _reelsGame.ReelEngine.SubstituteEntity(icon.ReelIndex, icon.LineIndex, drawId, _substitudeIconId);
                        Entity wild = _reelsGame.ReelEngine.GetStopedEntity(icon.ReelIndex, icon.LineIndex);
                        // The new entity is hidden right after substitution until ShowAllEntities
                        // runs.
                        _reelsGame.ReelEngine.SetVisible(wild, false);
                    };

            }

            return new SequenceAction(
				new TimedAction(new EmptyAction(), WILD_DELAY),
                stopback);
		}

		private AbstractIntervalAction CreateAnimationActions(List<IconInfo> icons)
		{
			var substituteActions = new List<AbstractIntervalAction>();
			var animationActions = new List<AbstractIntervalAction>();

			substituteActions.Add(MusketeerHelper.GetMusketeerAnim(_holder, MusketeerHelper.ANIM_STATE_NAME));

		    for (var i = 0; i < icons.Count; i++)
		    {
                // With _shotPeriod 3 and 7 icons, the volleys hold icons {0,1,2}, {3,4,5} and {6}.
                if (i > 0 && i % _shotPeriod == 0)
		        {
					animationActions.Add(new ParallelAction(substituteActions));
					substituteActions.Clear();
					substituteActions.Add(MusketeerHelper.GetMusketeerAnim(_holder, MusketeerHelper.ANIM_STATE_NAME));
		        }

                substituteActions.Add(GetSubstituteAction(icons[i]));
		    }

		    if (substituteActions.Count > 0)
		    {
		        animationActions.Add(new ParallelAction(substituteActions));
		    }

            animationActions.Add(MusketeerHelper.GetMusketeerAnim(_holder, MusketeerHelper.SHOW_STATE_NAME));

			return new SequenceAction(animationActions);
		}

		public void Run(Awaiter<bool> awaiter)
		{
            var spinResult = _responseWrapper.SpinResult ?? _responseWrapper.GameResponse.lastSpinResult;

            // Returning before AddRef leaves the awaiter untouched, so the caller does not wait.
            if (spinResult.winLines.Count == 0) return;

            var normalPosWilds = MusketeerHelper.GetWildList(spinResult.viewReels, WILD_ICON_START_ID, WILD_ICON_END_ID);

			if (normalPosWilds.Count == 0) return;

			_footerComponent.Footer.ToBusySpin();
		    // The reference is taken before the action starts and is released only when the
		    // action's Done fires.
		    awaiter.AddRef();

			var action = CreateAnimationActions(normalPosWilds);
			
			GetActionActivator(action).Start();

		    // The handler runs once, then unsubscribes itself from Done.
		    Utils.SubscribeFireOnceEvent(
		        a => action.Done += a,
		        a => action.Done -= a,
		        () => awaiter.Release()
		        );
		}

        private void RemoveMusketeer()
        {
            if (_musketeerComponent.CurrentMusketeer == GetMusketeerType())
            {
				// Stops any running action and drops the activator, so the next Run creates a new
				// one.
				if (_actionActivator != null)
				{
					_actionActivator.Stop();
					_actionActivator = null;
				}

                if (_holder != null)
                {
                    _holder.RemoveAllChildren();
                }
                
                _musketeerComponent.OnMusketeerRemoved(GetMusketeerType());
                // Substituted icons are restored first, then the entities hidden during
                // substitution are shown.
                RemoveSubstitutedIcons();
                ShowAllEntities();
            }
        }
	}
}
