/*
 * Plays a feature animation over one special reel symbol after a spin. Run looks for symbol 0,
 * then 1, then 14, and creates a SlotFeatureHolder with the scene file matching the first one
 * found. When the holder starts, the reel icon underneath is hidden and its sound plays. When it
 * finishes, the icon is shown again, the holder is disposed and the awaiter reference taken in Run
 * is released.
 */
using System;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using Slots.Common.Plugin.Model;
using BrivaRix.Common.Utils;
using Plugin.Common.Slot.ReelEngineExtentions;
using ReelsEngine;
using Plugin.Common.Slot.Components;
using ReelsEngine.BaseGame;

namespace Plugin.Common.Slot.Slot.Slot86
{
    class Slot86TarzanAnimComponent : FeatureAnimComponent, IRunnerComponent
    {
        protected Awaiter<bool> _awaiter;
        protected ReelsEngine.BaseGame.BaseReelsGame _reelsGame;

        protected Tuple<int, int> _currentIconPosition;

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _reelsGame = context.ReelsGame;
        }

        public void Run(Awaiter<bool> awaiter = null)
        {
            if(_responseWrapper == null || _responseWrapper.SpinResult == null)
            {
                return;
            }

            var list = _responseWrapper.SpinResult.viewReels;
            // Item1 of -1 means the symbol was not found. Otherwise the position code below uses
            // Item1 as the row and Item2 as the column.
            var findResult = SlotFeatureHolder.FindSpecialSymbol(list, 0);
            if (findResult.Item1 != -1)
            {
                _featureHolder = new SlotFeatureHolder("slot/tarzan_bonus.object", _scene, _contentManager,
                    _sceneBuilder);
            }
            else
            {
                findResult = SlotFeatureHolder.FindSpecialSymbol(list, 1);
                if (findResult.Item1 != -1)
                {
                    _featureHolder = new SlotFeatureHolder("slot/tarzan_freeSpins.object", _scene, _contentManager,
                        _sceneBuilder);
                }
                else
                {
                    findResult = SlotFeatureHolder.FindSpecialSymbol(list, 14);
                    if (findResult.Item1 != -1)
                    {
                        _featureHolder = new SlotFeatureHolder("slot/tarzan_reSpin.object", _scene, _contentManager,
                            _sceneBuilder);
                    }
                }
            }
            
            // If none of the three symbols was found, no awaiter reference is taken and nothing
            // plays.
            if (_featureHolder != null)
            {
                _awaiter = awaiter;
                if (_awaiter != null)
                    _awaiter.AddRef();
                _featureHolder.OnAnimStart += OnAnimStart;
                _featureHolder.OnAnimDone += OnAnimDone;

                // For example, with a 150x120 symbol size and the symbol at row 2, column 3, the
                // holder starts at the renderer position plus (450, 240).
                var pos = _iconRendererObject.Model.Position + new Vector2D(_reelConfig.SymbolSize.X * findResult.Item2,
                    _reelConfig.SymbolSize.Y * findResult.Item1);
                // Stored so both animation callbacks can hide and show the same cell.
                _currentIconPosition = findResult;
                _featureHolder.Start(pos, "wild0");
            }
        }

        protected void SetIconVisible(Tuple<int, int> pos, bool v)
        {
            // The tuple holds row then column, while the engine takes reel then line, so the items
            // are swapped.
            var entity = _reelsGame.ReelEngine.GetStopedEntity(pos.Item2, pos.Item1);
            _reelsGame.ReelEngine.SetVisible(entity, v);
        }

        protected override void OnAnimStart(SceneObject holder)
        {
            SetIconVisible(_currentIconPosition, false);

            if (_featureHolder != null)
            {
                // Unsubscribing on the first call makes this handler run once per holder.
                _featureHolder.OnAnimStart -= OnAnimStart;
            }

            if (holder != null)
            {
                var sound = holder.FindById<SceneObject>("sound");
                if (sound != null)
                    sound.PostStateMachineEventAsync("snd_play");
            }
        }

        protected override void OnAnimDone(SceneObject holder)
        {
            SetIconVisible(_currentIconPosition, true);

            if (_featureHolder != null)
            {
                _featureHolder.OnAnimDone -= OnAnimDone;
                _featureHolder.Dispose();
                // Clearing the field lets the next Run create a fresh holder.
                _featureHolder = null;
            }
            if (_awaiter != null)
            {
                // Matches the AddRef in Run. Nulling the field prevents a second release from a
                // later callback.
                _awaiter.Release();
                _awaiter = null;
            }
        }
    }
}
