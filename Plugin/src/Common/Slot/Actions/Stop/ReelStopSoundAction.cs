/*
 * Builds an action that, once run, plays the sound object each time the engine raises
 * ReelDirectionChange, and detaches itself when the slot stops.
 */
using System;
using Evtero.Actions;
using Evtero.Scene;
using ReelsEngine;

namespace Plugin.Common.Slot.Actions.Stop
{
    /// <summary> Проигрывает звук остановки для каждого барабана
    /// 
    /// </summary>
    internal class ReelStopSoundAction : BaseAction
    {
        private readonly ReelEngine _engine;
        private readonly BaseSoundSceneObject _sounds;

        internal ReelStopSoundAction(ReelEngine engine, BaseSoundSceneObject sound)
        {
            _engine = engine;
            _sounds = sound;
        }

        protected override AbstractIntervalAction Build()
        {
            // A null sound object makes each reel event do nothing.
            Action<int> onReelStop = reel =>
                                         {
                                             var soundSceneObject = _sounds;
                                             if (soundSceneObject == null)
                                                 return;
                                             soundSceneObject.Play();
                                         };
            // Assigned null first so the lambda below can refer to itself when unsubscribing.
            Action onSlotStop = null;
            onSlotStop = () =>
                             {
                                 // Both handlers are removed on SlotsStoped, so sounds play only
                                 // until the slot stops after each run.
                                 _engine.ReelDirectionChange -= onReelStop;
                                 _engine.SlotsStoped -= onSlotStop;
                             };

            return new FuncAction(() =>
                                      {
                                          // Subscribing happens when the FuncAction runs, not when
                                          // Build is called.
                                          _engine.ReelDirectionChange += onReelStop;
                                          _engine.SlotsStoped += onSlotStop;
                                      }, true);
        }


    }
}
