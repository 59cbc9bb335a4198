/*
 * Builds timed actions for a special animation that runs when icon id 2 lands in view-reel index 4
 * of a stop response. The animation swaps every visible icon whose id is above 12 for the id four
 * higher. The component also builds a random voice line for large wins and a pause for spins with
 * no line win. Load must run before Subscribe and Initialize, which read the scene, reel game and
 * state machine it captures. The actions returned here are not started by this class; their Done
 * handlers reset the footer. A handled spin press, the skip event or entry to the make-request
 * state ends a pending animation early.
 */
using System;
using System.Collections.Generic;
using BrivaRix.Common.Utils;
using Evtero.Actions;
using Evtero.Scene;
using Evtero.States;
using Plugin.Common.Slot.Components;
using static Plugin.Common.Slot.Events.FooterEvents;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using Slots.Common;
using AbstractState = Evtero.States.AbstractState;

namespace Plugin.Common.Slot.Slot.Slot91;

internal class Slot91ExtraWildComponent : SlotComponent, IListener<SpinPressed>, IListener<Slot91Events.SkipButtonPressed>
{
    private SceneObject _scene;
    private SceneObject _skeletonScene;
    /// <summary>
    /// Used to read the stop state's current response and to hook entry to the make-request state.
    /// </summary>
    private GameStateMachine<ReelsEngine.BaseGame.ReelNetAPI.SpinResponse> _gameStateMachine;
    private GraphicsSlotGame<BaseReelsGame> _currentSlot;
    /// <summary>
    /// Component index through which an entity's displayed icon id is rewritten; it is cleared on
    /// Unsubscribe.
    /// </summary>
    private Evtero.Entities.Index _drawableIndex;
    private BaseReelsGame _reelsGame;
    private ResponseWrapper _responseWrapper;
    /// <summary>
    /// Non-null only while an extra-icon action is in flight; GetPauseAction and
    /// SkipTransformActions check it, and RemoveExtraAction clears it.
    /// </summary>
    private AbstractIntervalAction _extraWildAction;
    /// <summary>
    /// Transform part nested inside _extraWildAction, kept so it can be ended on its own.
    /// </summary>
    private AbstractIntervalAction _transformAction;
    private AbstractIntervalAction _randomVoiceAction;
    private readonly Slot91FooterComponent _footerComponent;

    /// <summary>
    /// Exclusive upper bound for the voice state index, so states vo_0 through vo_8 can be picked.
    /// </summary>
    private const int MAX_RANDOM_VOICES = 9;
    private SceneObject _randomVoice;
    /// <summary>
    /// Icons to transform; FindIconsData refills it each time the animation triggers.
    /// </summary>
    private List<IconData> _transformIconsData = new();
    private Random _random = new();

    /// <summary>
    /// Length of the empty action that runs alongside the voice, in the same units as the other
    /// action durations.
    /// </summary>
    private float _randomVoiceDuration = 1500;

    public Slot91ExtraWildComponent(Slot91FooterComponent footerComponent)
    {
        _footerComponent = footerComponent;
    }

    /// <summary>
    /// True only when a spin result exists and it flags a bonus.
    /// </summary>
    public bool IsBonus => _responseWrapper?.SpinResult is not null && _responseWrapper.SpinResult.bonus;

    /// <summary>
    /// True on the final free spin: a result exists, its total is positive and none remain, e.g.
    /// totalFreeSpins 10 with freeSpins 0.
    /// </summary>
    public bool IsLastFreeSpin =>
        _responseWrapper?.SpinResult is not null && _responseWrapper.SpinResult.totalFreeSpins > 0 &&
        _responseWrapper.SpinResult.freeSpins == 0;

    public override void Load(LoadContext context)
    {
        base.Load(context);
        _reelsGame = context.ReelsGame;
        _scene = context.Scene;
        _gameStateMachine =
            context.GameEnvironment.GetGameStateMachine<
                GameStateMachine<ReelsEngine.BaseGame.ReelNetAPI.SpinResponse>>();
        _responseWrapper = context.ResponseWrapper;
        _currentSlot = context.GameScene as GraphicsSlotGame<BaseReelsGame>;
    }

    public override void Subscribe()
    {
        base.Subscribe();
        // Both handlers run on every entry to the make-request state, so a new request clears the
        // skeleton scene and ends any pending animation.
        _gameStateMachine.MakeRequest.Entering += ResetSkeletonScene;
        _gameStateMachine.MakeRequest.Entering += SkipTransformActions;
        // GetRandomVoiceAction depends on this lookup, so Subscribe must run before any voice
        // action is built.
        _randomVoice = _scene.FindById<SceneObject>("random_voice");
        MachineEnvironment.EventAggregator.AddListener(this);
    }

    public override void Unsubscribe()
    {
        MachineEnvironment.EventAggregator.RemoveListener(this);
        // Pending actions are ended before the handlers are detached; the null check covers a
        // component whose Load never ran.
        SkipTransformActions();
        if (_gameStateMachine is not null)
        {
            _gameStateMachine.MakeRequest.Entering -= ResetSkeletonScene;
            _gameStateMachine.MakeRequest.Entering -= SkipTransformActions;
        }

        _scene = null;
        _reelsGame = null;
        _drawableIndex = null;
        _randomVoice = null;
        base.Unsubscribe();
    }

    public override void Initialize()
    {
        base.Initialize();
        _skeletonScene = _scene.FindById<SceneObject>("wild");
        // The drawable index is looked up only when a reel engine exists.
        if (_reelsGame.ReelEngine is not null)
        {
            _drawableIndex =
                _reelsGame.ReelEngine.EntitiesEngine.GetComponentIndex(ReelsEngine.Components.ComponentNames
                    .DrawableIndex);
        }
    }

    private void ResetSkeletonScene()
    {
        _skeletonScene.Deinitialize();
    }

    protected virtual bool
        CheckRandomVoiceConditions(
            ReelsEngine.BaseGame.ReelNetAPI.SpinResponse responce)
    {
        // A voice plays only when the win is strictly greater than lines times bet, e.g. 20 lines
        // at bet 1 needs a win above 20; a win of exactly 20 gives no voice.
        return responce.WinAmount > responce.LinesCount * responce.Bet.Value;
    }

    public AbstractIntervalAction GetRandomVoiceAction()
    {
        // Reads the stop state's response, so this should be called after a response has reached
        // that state.
        var response = _gameStateMachine.Stop.CurrentResponse;
        var check = CheckRandomVoiceConditions(response);
        if (!check)
        {
            // Without a qualifying win, a 100-long empty action is returned so the Done handler
            // below still runs.
            _randomVoiceAction = new EmptyAction().WithDuration(100);
        }
        else
        {
            // Posts the default event to the voice object, then takes the enter action of a random
            // state from vo_0 to vo_8.
            _randomVoice.PostStateMachineEventAsync("default");
            var voiceAction = _randomVoice.StateMachine
                .FindStateById<Evtero.States.State>($"vo_{_random.Next(0, MAX_RANDOM_VOICES)}").EnterAction;
            _randomVoiceAction = new ParallelAction(voiceAction, new EmptyAction().WithDuration(_randomVoiceDuration));
        }

        // The handler detaches itself when it fires and sets the footer's skip button to idle,
        // which has an effect only in skip mode.
        _randomVoiceAction.Done += FooterToBusySkip;
        return _randomVoiceAction;
    }

    /// <summary>
    /// Returns a 2000-long wait only when an extra-icon action exists, a spin result is present,
    /// the slot is in free or auto spins and the result has no win lines; every other case returns
    /// a plain empty action.
    /// </summary>
    public AbstractIntervalAction GetPauseAction()
    {
        if (_extraWildAction is null || _currentSlot is null || _responseWrapper?.SpinResult is null)
        {
            return new EmptyAction();
        }

        var isSpins = _currentSlot.SlotStateListener.IsFreeSpins || _currentSlot.SlotStateListener.IsAutoSpins;
        if (!isSpins)
        {
            return new EmptyAction();
        }

        var lineIsWin = _responseWrapper.SpinResult.winLines.Count > 0;
        if (lineIsWin)
        {
            return new EmptyAction();
        }

        return new EmptyAction().WithDuration(2000);
    }

    private void FooterToBusySkip()
    {
        _randomVoiceAction.Done -= FooterToBusySkip;
        _footerComponent.ToIdleSkip();
    }

    /// <summary>
    /// Starts the animation of the stopped entity at (reel, line) when the action begins; the
    /// caller sets its duration.
    /// </summary>
    private AbstractIntervalAction GetSkeletonStartAnimation(int reel, int line)
    {
        var action = new EmptyAction();
        action.Beginning += () =>
        {
            var entity = _reelsGame.ReelEngine.GetStopedEntity(reel, line);
            _reelsGame.ReelEngine.StartAnimation(entity);
        };
        return action;
    }

    /// <summary>
    /// Stops that entity's animation when the action finishes, so the duration set by the caller
    /// decides when it stops.
    /// </summary>
    private AbstractIntervalAction GetSkeletonStopAnimation(int reel, int line)
    {
        var action = new EmptyAction();
        action.Done += () =>
        {
            var entity = _reelsGame.ReelEngine.GetStopedEntity(reel, line);
            _reelsGame.ReelEngine.StopAnimation(entity);
        };
        return action;
    }

    /// <summary>
    /// Returns an empty action when state or engine is missing or no id 2 is found; otherwise it
    /// builds the animation for the first position that holds id 2.
    /// </summary>
    public AbstractIntervalAction GetExtraWildAnimation()
    {
        if (_gameStateMachine is null
            || _gameStateMachine.Stop.CurrentResponse is null
            || _reelsGame is null
            || _reelsGame.ReelEngine is null)
        {
            return new EmptyAction();
        }

        var viewReels = _gameStateMachine.Stop.CurrentResponse.ViewReels;
        // Only index 4 of ViewReels is scanned; the position i of the first id 2 selects both the
        // anim{i} state and the (4, i) entity.
        var firstLine = viewReels[4];
        for (int i = 0; i < firstLine.Count; ++i)
        {
            var iconId = firstLine[i];
            if (iconId == 2)
            {
                // The icons must be collected before CreateTransformActions reads them.
                FindIconsData(viewReels);
                // The skeleton scene stays initialized until ResetSkeletonScene runs on the next
                // request or on a skip.
                _skeletonScene.Initialize();
                var wildAnimation = _skeletonScene.StateMachine.FindStateById<Evtero.States.State>($"anim{i}").EnterAction;
                var wildSound = _skeletonScene
                    .FindById<SceneObject>("play_sound")
                    .StateMachine
                    .FindStateById<Evtero.States.State>("play_snd").EnterAction;
                _transformAction = CreateTransformActions();
                // Transforms start halfway through the skeleton animation, e.g. a 2000-long
                // animation delays them by 1000.
                var wildWaitBeginning = new EmptyAction
                {
                    Duration = wildAnimation.Duration * 0.5f
                };
                // Icon 2's default action duration times the skeleton: with 3000, the start step
                // lasts 2000 and the stop step ends at 3000.
                var wildSpinDuration = _reelsGame.ReelEngine.IconModel.Icon(iconId).Actions[string.Empty].Duration;
                var skeletonStartAnimation = GetSkeletonStartAnimation(4, i).WithDuration(wildSpinDuration - 1000);
                var skeletonStopAnimation = GetSkeletonStopAnimation(4, i).WithDuration(wildSpinDuration);
                // The start step runs first, then the skeleton animation alongside the delayed
                // transforms; the sound and the stop step run in parallel with that whole
                // sequence.
                var parallel = new ParallelAction(wildAnimation,
                    new SequenceAction(new AbstractIntervalAction[] { wildWaitBeginning, _transformAction }, true));
                var sequence = new SequenceAction(skeletonStartAnimation, parallel);
                _extraWildAction = new ParallelAction(sequence, wildSound, skeletonStopAnimation);
                _extraWildAction.Done += RemoveExtraAction;
                // The footer stays busy while this plays; RemoveExtraAction switches it back when
                // the action is done.
                _footerComponent.Footer.ToBusySpin();
                return _extraWildAction;
            }
        }

        return new EmptyAction();
    }

    /// <summary>
    /// Detaches itself, clears skip mode and sets the footer to idle spin, but puts it back to busy
    /// when the spin leads into a bonus or is the last free spin. Nulling both fields tells
    /// GetPauseAction and SkipTransformActions that nothing is running.
    /// </summary>
    private void RemoveExtraAction()
    {
        _extraWildAction.Done -= RemoveExtraAction;
        _footerComponent.ResetSkipMode();
        if (IsBonus || IsLastFreeSpin)
        {
            _footerComponent.Footer.ToBusySpin();
        }

        _extraWildAction = null;
        _transformAction = null;
    }

    /// <summary>
    /// Scans every view reel and records each position whose icon id is above 12, together with its
    /// stopped entity; ids of 12 and below are left out.
    /// </summary>
    private void FindIconsData(List<List<int>> viewReels)
    {
        _transformIconsData.Clear();
        for (int i = 0; i < viewReels.Count; ++i)
        {
            for (int j = 0; j < viewReels[i].Count; ++j)
            {
                if (viewReels[i][j] > 12)
                {
                    _transformIconsData.Add(new IconData()
                    {
                        Id = viewReels[i][j], Reel = i, Line = j,
                        Entity = _reelsGame.ReelEngine.GetStopedEntity(i, j)
                    });
                }
            }
        }
    }

    /// <summary>
    /// One parallel action over all recorded icons; with none recorded it wraps an empty list.
    /// </summary>
    private AbstractIntervalAction CreateTransformActions()
    {
        var actions = new List<AbstractIntervalAction>();
        foreach (var data in _transformIconsData)
        {
            actions.Add(TransformIconAction(data));
        }

        return new ParallelAction(actions);
    }

    /// <summary>
    /// Each icon gets three parallel steps: start its animation at once, swap its id 10 before the
    /// default duration ends, and stop the animation at the full duration, e.g. with 800 the swap
    /// is at 790 and the stop at 800. Each step skips an icon with a null entity.
    /// </summary>
    private AbstractIntervalAction TransformIconAction(IconData data)
    {
        var actions = new List<AbstractIntervalAction>();
        var duration = _reelsGame.ReelEngine.IconModel.Icon(data.Id).Actions[string.Empty].Duration;
        actions.Add(new FuncAction(() =>
        {
            if (data.Entity is not null)
            {
                _reelsGame.ReelEngine.StartAnimation(data.Entity);
            }
        }));
        actions.Add(new SequenceAction(new AbstractIntervalAction[]
        {
            new EmptyAction().WithDuration(duration - 10), new FuncAction(() =>
            {
                if (data.Entity is not null)
                {
                    data.Entity.Set<int>(_drawableIndex, GetNewIconId(data.Id));
                }
            })
        }, false));
        actions.Add(new SequenceAction(new AbstractIntervalAction[]
        {
            new EmptyAction().WithDuration(duration),
            new FuncAction(() =>
            {
                if (data.Entity is not null)
                {
                    _reelsGame.ReelEngine.StopAnimation(data.Entity);
                }
            })
        }, false));
        return new ParallelAction(actions);
    }

    /// <summary>
    /// Maps an icon id to its replacement, e.g. 13 becomes 17.
    /// </summary>
    private int GetNewIconId(int id)
    {
        return id + 4;
    }

    /// <summary>
    /// A handled spin press ends pending animations; an unhandled one only stops all reel
    /// animations.
    /// </summary>
    public virtual void Handle(SpinPressed message)
    {
        if (message.Handled)
        {
            SkipTransformActions();
            return;
        }

        _reelsGame.ReelEngine.StopAllAnimations();
    }

    public void Handle(Slot91Events.SkipButtonPressed message)
    {
        SkipTransformActions();
    }

    /// <summary>
    /// Sets each pending action's duration to zero and ends it, then deinitializes the skeleton
    /// scene; a null field is skipped.
    /// </summary>
    private void SkipTransformActions()
    {
        if (_transformAction is not null)
        {
            _transformAction.Duration = 0;
            _transformAction.End();
        }

        if (_extraWildAction is not null)
        {
            _extraWildAction.Duration = 0;
            _extraWildAction.End();
            ResetSkeletonScene();
        }
    }
}
