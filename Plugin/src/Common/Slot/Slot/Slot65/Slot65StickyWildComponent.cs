/*
 * Turns wild cells that land during a spin into sticky wilds, shown as a musketeer shooting
 * animation, and remembers which cells already stick so that later spins animate only new ones.
 * CreateStickyWildAction finds wild cells in the view reels, drops those already in the stuck
 * list, records the rest and builds a sequence of volleys. Each volley runs the musketeer
 * animation, the bullet animations and the delayed creation of sticky entities in parallel.
 * Initialize rebuilds sticky entities from the restored indexes. When gift free spins are gained
 * or free spins end, RemoveMusketeer clears the holder and the stuck list, but only if this
 * musketeer is current.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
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
    class Slot65StickyWildComponent : StickyWildComponent, IMusketeerType, IListener<FreeSpins.End>
    {
        /// <summary>
        /// Wait given to the TimedAction that runs before each sticky entity is created, so the
        /// wild appears after the shot.
        /// </summary>
        private const int SHOT_DELAY = 1100;

        private SceneObject _gameScene;
        private SceneObject _holder;
        /// <summary>
        /// Number of icons per volley; a new musketeer animation group starts every _shotPeriod
        /// icons, and the value must be positive because it is a modulus divisor.
        /// </summary>
        private readonly int _shotPeriod;

        /// <summary>
        /// Cells that already carry a sticky wild, compared by reel and line only; Id is ignored.
        /// </summary>
        private List<IconInfo> _alreadyStickedIcons = new List<IconInfo>();

        private MusketeerComponent _musketeerComponent;
        private FooterComponent _footerComponent;

        public Slot65StickyWildComponent(MusketeerComponent musketeerComponent, FooterComponent footerComponent, int stickyIconId, int shotPeriod)
            : base(stickyIconId)
        {
            _shotPeriod = shotPeriod;
            _musketeerComponent = musketeerComponent;
            _footerComponent = footerComponent;
        }

        public MusketeerType GetMusketeerType()
        {
            // RemoveMusketeer compares this value with the musketeer component's current
            // musketeer.
            return MusketeerType.Porthos;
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

            // Holder that GetMusketeer and the MusketeerHelper animations resolve against; it
            // stays null until the scene is loaded.
            _holder = scene.FindById<SceneObject>(MusketeerHelper.MUSKETEER_HOLDER_NAME);
        }

        public override void Unload(LoadContext context)
        {
            base.Unload(context);

            _gameScene = null;
            _holder = null;
            _musketeerComponent = null;
            _alreadyStickedIcons = null;

            MachineEnvironment.EventAggregator.RemoveListener(this);
        }

        public override void Initialize()
        {
            base.Initialize();

            // Without a response there are no restored indexes, so nothing is rebuilt.
            if (_responseWrapper == null) return;

            var restoredIcons = _responseWrapper.GameResponse.lastSpinResult.restoredIconsIndexes;

            if (restoredIcons == null) return;

            foreach (int index in restoredIcons)
            {
                var reelIndex = index % _slotParams.SlotColumns;
                var lineIndex = index / _slotParams.SlotColumns;

                _reelsGame.ReelEngine.CreateStickyWildEntity(reelIndex, lineIndex, StickyWildId, _reelsGame.ReelEngine.IconModel);

                // Recording the cell keeps CreateStickyWildAction from animating it again; Id
                // stays 0 because only reel and line are compared.
                _alreadyStickedIcons.Add(new IconInfo
                {
                    ReelIndex = reelIndex,
                    LineIndex = lineIndex,
                    Id = 0
                });
            }
        }

        public override void Subscribe()
        {
            base.Subscribe();

            _reelsGame.IsGiftFreeSpinsGained += ReelsGameOnIsGiftFreeSpinsGained;
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();

            if (_reelsGame != null)
                _reelsGame.IsGiftFreeSpinsGained -= ReelsGameOnIsGiftFreeSpinsGained;
        }

        private void ReelsGameOnIsGiftFreeSpinsGained(IsGiftFreeSpins e)
        {
            // Only gift free spins remove the musketeer; other notifications are ignored.
            if (e.IsGiftSpins)
            {
                RemoveMusketeer();
            }
        }

        public void Handle(FreeSpins.End e)
        {
            RemoveMusketeer();
        }

        private AbstractIntervalAction GetBulletAction(IconInfo icon)
        {
            var musketeer = _holder.GetMusketeer();
            if (musketeer == null) return new EmptyAction();

            var bullet = musketeer.FindById<SceneObject>((FastString)("bullet_" + (icon.LineIndex * _slotParams.SlotColumns + icon.ReelIndex + 1)));
            // A missing musketeer, bullet, state machine or state yields an EmptyAction, so the
            // volley still builds.
            if (bullet == null || bullet.StateMachine == null) return new EmptyAction();

            var state = bullet.StateMachine.FindStateById(MusketeerHelper.ANIM1_STATE_NAME);
            if (state != null) return state.EnterAction;

            return new EmptyAction();
        }

        private AbstractIntervalAction GetSubstituteAction(IconInfo icon)
        {
            var actions = new List<AbstractIntervalAction>();

            // Delay first, then entity creation, so the sticky wild follows the shot.
            var lagAction = new TimedAction(new EmptyAction(), SHOT_DELAY);
            actions.Add(lagAction);

            var stickyWildEntityAction = new EmptyAction();
            // The entity is created when the action begins, not when the action is built.
            stickyWildEntityAction.Beginning += () => { _reelsGame.ReelEngine.CreateStickyWildEntity(icon.ReelIndex, icon.LineIndex, StickyWildId, _reelsGame.ReelEngine.IconModel); };
            // The duration comes from the sticky icon's parallel action for the empty state, so
            // this step lasts as long as that animation.
            stickyWildEntityAction.Duration = _reelsGame.ReelEngine.IconModel.Icon(StickyWildId, true).CollectParallelAction(MusketeerHelper.EMPTY_STATE_NAME).Duration;

            actions.Add(stickyWildEntityAction);

            return new SequenceAction(actions);
        }

        private AbstractIntervalAction CreateAnimationActions(List<IconInfo> icons)
        {
            var substituteActions = new List<AbstractIntervalAction>();
            var animationActions = new List<AbstractIntervalAction>();
            
            substituteActions.Add(MusketeerHelper.GetMusketeerAnim(_holder, MusketeerHelper.ANIM_STATE_NAME));

            for (int i = 0; i < icons.Count; i++)
            {
                // With _shotPeriod 2 and 5 icons, the volleys hold icons {0,1}, {2,3} and {4},
                // each led by a fresh musketeer animation.
                if (i > 0 && i % _shotPeriod == 0)
                {
                    animationActions.Add(new ParallelAction(substituteActions));
                    substituteActions.Clear();
                    substituteActions.Add(MusketeerHelper.GetMusketeerAnim(_holder, MusketeerHelper.ANIM_STATE_NAME));
                }

                substituteActions.Add(GetBulletAction(icons[i]));

                substituteActions.Add(GetSubstituteAction(icons[i]));
            }

            // The list always holds at least the musketeer animation here, so the last volley is
            // always added.
            if (substituteActions.Count > 0)
            {
                animationActions.Add(new ParallelAction(substituteActions));
            }

            // After all volleys, the show state plays and the footer returns to idle, ending the
            // busy state set in CreateStickyWildAction.
            animationActions.Add(MusketeerHelper.GetMusketeerAnim(_holder, MusketeerHelper.SHOW_STATE_NAME));
            var footerToIdle = new EmptyAction();
            footerToIdle.Beginning += () =>
            {
                _footerComponent.Footer.ToIdleSpin();
            };
            animationActions.Add(footerToIdle);

            return new SequenceAction(animationActions);
        }

        private bool IsIconAlreadySticked(IconInfo icon)
        {
            for (int i = 0; i < _alreadyStickedIcons.Count; i++)
            {
                // Linear scan matching on reel and line only.
                if (_alreadyStickedIcons[i].ReelIndex == icon.ReelIndex && _alreadyStickedIcons[i].LineIndex == icon.LineIndex)
                    return true;
            }

            return false;
        }

        private void FilterOutAlreadyStickedIcons(List<IconInfo> icons)
        {
            // The index advances only when nothing was removed, because RemoveAt shifts the next
            // element into position i.
            for (int i = 0; i < icons.Count; )
            {
                if (IsIconAlreadySticked(icons[i]))
                {
                    icons.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }

        protected override AbstractIntervalAction CreateStickyWildAction()
        {
            // Falls back to the last spin result when the current SpinResult is null.
            var spinResult = _responseWrapper.SpinResult ?? _responseWrapper.GameResponse.lastSpinResult;
            var restoredIcons = spinResult.restoredIconsIndexes;

            // A null restored list means no sticky state, so nothing is animated.
            if (restoredIcons == null)
                return new EmptyAction();

            // The start and end ids are both StickyWildId, so only that exact id is collected.
            var normalPosWilds = MusketeerHelper.GetWildList(spinResult.viewReels, StickyWildId, StickyWildId);

            FilterOutAlreadyStickedIcons(normalPosWilds);

            if (normalPosWilds.Count == 0) return new EmptyAction();
            
            // The footer stays busy until the footerToIdle step at the end of the returned
            // sequence.
            _footerComponent.Footer.ToBusySpin();
            // Cells are recorded before the animation runs, so a later call skips them even if
            // this animation has not finished.
            _alreadyStickedIcons.AddRange(normalPosWilds);

            return CreateAnimationActions(normalPosWilds);
        }

        private void RemoveMusketeer()
        {
            // Events are ignored unless this component's musketeer is the current one.
            if (_musketeerComponent.CurrentMusketeer == GetMusketeerType())
            {
                if (_holder != null)
                {
                    _holder.RemoveAllChildren();
                }

                // Clearing the list lets the next session animate every wild again.
                _alreadyStickedIcons.Clear();
                _musketeerComponent.OnMusketeerRemoved(GetMusketeerType());
            }
        }
    }
}
