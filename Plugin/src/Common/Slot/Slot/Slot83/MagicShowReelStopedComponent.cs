/*
 * Reacts to reel stops. When the reel at index 2 stops, it scans that reel's column in the stop
 * state's current response. At the first cell holding icon id 3, it switches the cached entity's
 * drawable to icon 15, plays its "twink" animation with a stop sound, waits the animation's length
 * and then stops it. The shared MagicShowUtils instance records that cloning has started and
 * whether the twink is playing. Load must run before Initialize, because Initialize uses the reels
 * game, environment and scene that Load stores.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Entities;
using Index = Evtero.Entities.Index;
using Evtero.Scene;
using Plugin.Common.Slot.Components;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Components;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Slot.Slot83
{
  internal class MagicShowReelStopedComponent : SlotComponent
  {
    private MagicShowReelEngine _reelEngine;
    private BaseReelsGame _reelsGame;
    private GameStateMachine<SpinResponse> _gameStateMachine;
    private GameEnvironment _gameEnvironment;
    /// <summary>
    /// Holds the length of icon 15's "twink" action, truncated to int and passed to GameTimer.Wait.
    /// </summary>
    private int _twinkDuration;
    private MagicShowUtils _utils;
    private SceneObject _iconSound;
    private SceneObject _slotScene;

    public override void Load(LoadContext context)
    {
      _reelsGame = context.ReelsGame;
      _gameEnvironment = context.GameEnvironment;
      _slotScene = context.Scene;
    }

    public override void Initialize()
    {
      _gameStateMachine = _reelsGame.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
      // Relies on MagicShowReelEngineComponent having installed a MagicShowReelEngine. With any
      // other engine, this as-cast yields null.
      _reelEngine = _reelsGame.ReelEngine as MagicShowReelEngine;
      _reelEngine.ReelStoped += ReelEngineOnReelStoped;
      _iconSound = _slotScene.BFSearch<SceneObject>("mag_icon_stop");
      _twinkDuration = (int)_gameEnvironment.IconModel.Icon(15).Actions["twink"].Duration;
      // Create hands back the single static instance, so these flags are the same ones every other
      // Create caller sees.
      _utils = MagicShowUtils.Create();
    }

    /// <summary>
    /// As an async void handler, it is not awaited by the engine that raises ReelStoped. The break
    /// means only the first icon 3 on reel 2 is processed per stop.
    /// </summary>
    private async void ReelEngineOnReelStoped(int reelIndex)
    {
      if (reelIndex == 2)
      {
        var currentResponse = _gameStateMachine.Stop.CurrentResponse;
        var viewReels = currentResponse.ViewReels;
        List<int> reelIcons = viewReels[reelIndex];
        for (int i = 0; i < reelIcons.Count; i++)
        {
          if (reelIcons[i] == 3)
          {
            _utils.IsRunCloning = true;
            Entity forcedEntity = _reelEngine.GetForceStopedEntity(reelIndex, i);
            // With no cached entity at that cell, the handler returns with IsRunCloning already
            // true and TwinkAction.Skip left unchanged.
            if (forcedEntity == null)
            {
              return;
            }

            // Clears TwinkAction.Skip for the duration of the twink.
            _utils.TwinkAnimationPlayed = true;

            Index drawableIndex = _reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            // Writes icon 15 into the DrawableIndex component, using the component index obtained
            // from the entity engine.
            forcedEntity.Set(drawableIndex, 15);

            _reelEngine.StartAnimation(forcedEntity, "twink");

            // The stop sound is driven by two state-machine events posted in order, "default" then
            // "on".
            _iconSound.PostStateMachineEvent("default");
            _iconSound.PostStateMachineEvent("on");
            await GameTimer.Wait(_twinkDuration);
            _reelEngine.StopAnimation(forcedEntity, "twink");

            // Sets TwinkAction.Skip back to true, after the wait has ended and the animation has
            // been stopped.
            _utils.TwinkAnimationPlayed = false;
            break;
          }
        }
      }
    }

    /// <summary>
    /// The null checks let Unsubscribe run even if Initialize never did. Clear resets IsRunCloning
    /// and sets TwinkAction.Skip on the shared instance.
    /// </summary>
    public override void Unsubscribe()
    {
      if (_reelEngine != null)
      {
        _reelEngine.ReelStoped -= ReelEngineOnReelStoped;
      }

      if (_utils != null)
      {
        _utils.Clear();
      }
    }
  }
}
