/*
 * Hides the upper, static part of a long icon while the icon below it animates, and shows it again
 * when the animation stops. ProcessEnvironment subscribes to the reel engine's animation start and
 * stop events and looks up the entity component indexes. The indexes are set only when an
 * EntitiesEngine exists. Each handler reads the entity's drawable, reel and line, walks up the
 * stopped reel to find the top piece, and sets that piece's Visible component.
 */
using Evtero.Entities;
using ReelsEngine.Components;

namespace Plugin.Common.Slot.EnvironmentComponents
{
    internal class HideLongStaticsComponent : EnvironmentComponent
    {
        #region Fields

        private ReelsEngine.ReelEngine _reelsEngine;
        private Index                  _drawIndex;
        private Index                  _reelIndex;
        private Index                  _lineIndex;
        private Index                  _visibleIndex;

        /// <summary>
        /// A drawable index of 100 or more counts as long: 42 is not, 205 is.
        /// </summary>
        private const int FACTOR_FOR_LONGS = 100;

        #endregion Fields

        #region Methods

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            if (environment.ReelEngine != null)
            {
                _reelsEngine            = environment.ReelEngine;
                _reelsEngine.AnimationStarted += OnAnimStarted;
                _reelsEngine.AnimationStopped += OnAnimStopped;

                if(_reelsEngine.EntitiesEngine != null)
                {
                    var engine = _reelsEngine.EntitiesEngine;

                    _drawIndex = engine.GetComponentIndex(ComponentNames.DrawableIndex);
                    _reelIndex = engine.GetComponentIndex(ComponentNames.ReelIndex);
                    _lineIndex = engine.GetComponentIndex(ComponentNames.LineIndex);
                    _visibleIndex = engine.GetComponentIndex(ComponentNames.Visible);
                }
            }
        }

        public override void Unload(Slot.LoadContext context)
        {
        }

        private void OnAnimStarted(Entity entity)
        {
            SetVisibleForStaticPart(entity, false);
        }

        private void OnAnimStopped(Entity entity)
        {
            SetVisibleForStaticPart(entity, true);
        }

        private void SetVisibleForStaticPart(Entity entity, bool visible)
        {
            if(entity != null)
            {
                // Entities that are not long are left untouched.
                int drawableIndex = entity.Get<int>(_drawIndex);

                if(IsLong(drawableIndex))
                {
                    var staticPart = GetUpperPartOfLong(entity);

                    if(staticPart != null)
                    {
                        staticPart.Set(_visibleIndex, visible);
                    }
                }
            }
        }

        private bool IsLong(int drawId)
        {
            return (drawId / FACTOR_FOR_LONGS) > 0;
        }

        private Entity GetUpperPartOfLong(Entity entity)
        {
            Entity staticPart = null;

            int line = entity.Get<int>(_lineIndex);
            int reel = entity.Get<int>(_reelIndex);
            int draw = entity.Get<int>(_drawIndex);

            // The walk moves upward from the row above. Each row must show a drawable one lower
            // than the row below it: 205 at row 3 needs 204 at row 2 and 203 at row 1. The topmost
            // matching entity is returned, or null when the row directly above does not match.
            for (int i = line - 1; i >= 0; i--)
            {
                if (_reelsEngine.GetStopedIconIndex(reel, i) != --draw)
                {
                    break;
                }

                staticPart = _reelsEngine.GetStopedEntity(reel, i);
            }

            return staticPart;
        }

        #endregion Methods
    }
}
