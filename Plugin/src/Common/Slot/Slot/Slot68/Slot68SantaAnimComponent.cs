/*
 * Plays a one-off santa feature animation for the current spin. It looks on the visible reels for
 * the bonus symbol, or failing that for symbol id 1, and builds a feature holder from the matching
 * scene object. The holder is placed two symbol widths right of the animated icon renderer and
 * started in the state "wild" plus the first index of the found position. Its start callback posts
 * a sound event, and its done callback disposes the holder.
 */
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2.Resource;
using ReelsEngine;
using Evtero.States;
using Plugin.Common.Slot;

namespace Plugin.Common.Slot.Slot.Slot68
{
    internal class Slot68SantaAnimComponent : FeatureAnimComponent, Plugin.Common.Slot.Components.IRunnerComponent
    {
        public void Run(Awaiter<bool> awaiter = null)
        {
            // Without a spin result there is nothing to scan, so no holder is created.
            if (_responseWrapper == null || _responseWrapper.SpinResult == null)
                return;

            var result = SlotFeatureHolder.FindSpecialSymbol(_responseWrapper.SpinResult.viewReels, (int)SlotFeatureHolder.Symbols.Bonus);
            if (result.Item1 != -1)
                _featureHolder = new SlotFeatureHolder("slot/santa_bonus.object", _scene, _contentManager, _sceneBuilder);
            else
            {
                result = SlotFeatureHolder.FindSpecialSymbol(_responseWrapper.SpinResult.viewReels, 1);
                if (result.Item1 != -1)
                    _featureHolder = new SlotFeatureHolder("slot/santa_freeSpins.object", _scene, _contentManager, _sceneBuilder);
            }

            if(_featureHolder != null)
            {
                _featureHolder.OnAnimStart += this.OnAnimStart;       
                _featureHolder.OnAnimDone += this.OnAnimDone;

                Vector2D santaPos = _iconRendererObject.Model.Position + new Vector2D(_reelConfig.SymbolSize.X * 2f, 0f);
                _featureHolder.Start(santaPos, "wild" + result.Item1);
            }           
        }

        protected override void OnAnimStart(SceneObject holder)
        {
            if (_featureHolder != null)
            {
                _featureHolder.OnAnimDone -= this.OnAnimStart;

                if (holder != null)
                {
                    var sound = holder.FindById<SceneObject>(new FastString("sound"));
                    if (sound != null)
                        sound.PostStateMachineEventAsync("snd_play");
                }
            }
        }

        protected override void OnAnimDone(SceneObject holder)
        {
            if(_featureHolder != null)
            {
                _featureHolder.OnAnimDone -= this.OnAnimDone;

                _featureHolder.Dispose();
                // Clearing the field lets the next Run build a fresh holder; when neither symbol
                // is found, no holder is started.
                _featureHolder = null;
            }
        }
    }    
}
