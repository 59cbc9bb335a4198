/*
 * When an End message arrives, redraws the stopped icons that belong to the custom free-spin set.
 * It walks the view reels of the stop state's current response and writes each matching icon id
 * into the drawable component of the stopped entity at that reel and row. Load must run before
 * Initialize, which resolves the state machine and the component index.
 */
#region Using Directives

using System.Collections.Generic;
using Evtero.Entities;
using Plugin.Common.Slot.Components;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;using Slots.Common;using ReelsEngine.EventArgs.FreeSpins;using ReelsEngine.Components;

#endregion

namespace Plugin.Common.Slot.Slot.Slot79
{
    internal class RhinoDynamicIconUpdateComponent : ListenerSlotComponent,
                                                     IListener<End>
    {
        private BaseReelsGame _reelsGame;
        private GameStateMachine<SpinResponse> _gameStateMachine;
        private Index _drawableIndex;
       

        /// <summary>
        /// Read on every access, so it reflects whatever response the stop state holds when End is
        /// handled.
        /// </summary>
        private SpinResponse CurrentResponse
        {
            get { return _gameStateMachine.Stop.CurrentResponse; }
        }

       public override void Load(LoadContext context)
        {
            _reelsGame = context.ReelsGame;
        }


        public override void Initialize()
        {
            
            _gameStateMachine = _reelsGame.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
            _drawableIndex = _reelsGame.ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);

        }



        public void Handle(End message)
        {
            ReplaceFreeSpinsIcons();
        }


        private void ReplaceFreeSpinsIcons()
        {
            List<List<int>> viewReels = CurrentResponse.ViewReels;
            for (int r = 0; r < viewReels.Count; r++)
            {
                // r is the reel and i the row within it, the same pair that GetStopedEntity takes.
                for (int i = 0; i < viewReels[r].Count; i++)
                {
                    if (RhinoConstants.CUSTOM_ON_FS_ICONS.Contains(viewReels[r][i]))
                            {
                                _reelsGame.ReelEngine.GetStopedEntity(r, i).Set(_drawableIndex, viewReels[r][i]);
                            }
                }
            }
        }
    }
}
