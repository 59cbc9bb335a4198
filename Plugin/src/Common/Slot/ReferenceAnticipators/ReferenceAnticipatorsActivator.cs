/*
 * Shows anticipator animations on reels for particular icons. The constructor wraps each icon's
 * scene object in a model object placed under its original parent. Start adds a positioned record
 * to the shared render object, and Stop removes it. The wrapper's state machine gets a start event
 * only for the first active use of an icon, and a stop event only when its last use ends. Engine
 * must be set before Start, because Start reads the symbol width from it.
 */
using System.Collections.Generic;
using System.Linq;
using BrivaRix.Common.Utils;
using ReelsEngine;
using Evtero;
using Evtero.Scene;

namespace Plugin.Common.Slot.ReferenceAnticipators
{
    internal class ReferenceAnticipatorsActivator : IReelAnimationActivator
    {
        /// <summary>
        /// Maps an icon id to the wrapper model created for that icon in the constructor.
        /// </summary>
        private readonly Dictionary<int, SceneObject> _referencedObjects;

        /// <summary>
        /// Currently active anticipators, one entry per Start call. Entries are compared by icon
        /// and reel.
        /// </summary>
        private readonly List<ReelAnticipatorInfo?> _anticipatorsByReels;

        private readonly AnimationNameConvention _animationConvention;
        
        private readonly ReferenceAnticipatorsRenderObject _render;

        private readonly Vector2D _offset;

        #region Constructors

        /// <summary>
        /// Each source object is detached from its parent with ComponentRemoveMode.Remove, added
        /// under a new ReferenceModelSceneObject, and that wrapper takes its place in the parent.
        /// This assumes every referenced object already has a SceneParent.
        /// </summary>
        public ReferenceAnticipatorsActivator(Dictionary<int, SceneObject> referencedObjects, AnimationNameConvention animationConvention, ReferenceAnticipatorsRenderObject render, Vector2D offset)
        {
            _animationConvention = animationConvention;
            _render = render;
            _offset = offset;
            _referencedObjects = new Dictionary<int, SceneObject>();
            _anticipatorsByReels = new List<ReelAnticipatorInfo?>();
            foreach(var referencedObject in referencedObjects)
            {
                var root = referencedObject.Value.SceneParent;
                var model = new ReferenceModelSceneObject(referencedObject.Value.Game, null);
                root.RemoveChild(referencedObject.Value, ComponentRemoveMode.Remove);
                model.AddChild(referencedObject.Value);
                root.AddChild(model);
                _referencedObjects.Add(referencedObject.Key, model);
            }
        }
        #endregion

        #region IReelAnimationActivator implementation
        public void Deinitialize()
        {
        }

        /// <summary>
        /// Starts an anticipator on a reel. Icons with no registered object are ignored.
        /// </summary>
        public void Start(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            if (!_referencedObjects.ContainsKey(iconIndex))
            {
                return;
            }
            var prototypeAnticipator = _referencedObjects[iconIndex];
            var anticipator = new ReferenceAnticipator
            {
                Anticipator = prototypeAnticipator,
                Position = _offset + new Vector2D(reelNum * Engine.InternalConfig.SymbolSize.X, 0.0f),
                Reel = reelNum
            };
            _render.Anticipators.Add(anticipator);
            // All() is true on an empty list, so the first Start posts the event. Starting icon 7
            // on reel 0 and then on reel 2 posts it only once, because the shared wrapper is
            // already playing.
            if (_anticipatorsByReels.All(a => a != null && a.Value.IconId != iconIndex))
            {
                // The first component of the wrapper is taken to be the scene object that holds
                // the state machine.
                var stateMachine = (SceneObject)prototypeAnticipator.Components.All[0];
                stateMachine.PostStateMachineEvent(_animationConvention.GetStartStateName());
            }
            _anticipatorsByReels.Add(new ReelAnticipatorInfo(iconIndex, reelNum, prototypeAnticipator));
        }

        /// <summary>
        /// Stops the anticipators on a reel. An iconIndex of -1 matches every icon on that reel.
        /// </summary>
        public void Stop(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            // The matches are copied with ToList so that entries can be removed from
            // _anticipatorsByReels inside the loop.
            var anticipatorsByReel = _anticipatorsByReels
                .Where(a => a != null && a.Value.ReelIndex == reelNum && (iconIndex == -1 || a.Value.IconId == iconIndex))
                .ToList();
            for(int i = 0; i < anticipatorsByReel.Count; i++ )
            {
                var anticipator = anticipatorsByReel[i];
                if (anticipator != null)
                {
                    _anticipatorsByReels.Remove(anticipator);
                    // One render record is removed per matching entry. It is found by wrapper and
                    // reel, so duplicate Starts on the same reel need as many matches to clear.
                    var element = _render.Anticipators.FirstOrDefault(item => item.Anticipator == anticipator.Value.Anticipator && item.Reel == reelNum);
                    if (element != null)
                    {
                        _render.Anticipators.Remove(element);
                    }
                    // The stop event is posted only when no remaining entry uses the same icon, so
                    // anticipators on other reels keep playing.
                    if (_anticipatorsByReels.All(a => a != null && a.Value.IconId != anticipator.Value.IconId))
                    {
                        ((SceneObject)anticipator.Value.Anticipator.Components.All[0]).PostStateMachineEvent(_animationConvention.GetStopStateName());
                    }
                }
            }
        }

        /// <summary>
        /// Reports how long the start state lasts for the first active anticipator that matches the
        /// reel and icon. It returns 0 when nothing matches or that state does not exist.
        /// </summary>
        public float AnimationDuration(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            var anticipator = _anticipatorsByReels
                .FirstOrDefault(a => a != null && a.Value.ReelIndex == reelNumber && (iconIndex == -1 || a.Value.IconId == iconIndex));
            if (anticipator != null)
            {
                var stateMachine = (SceneObject)anticipator.Value.Anticipator.Components.All[0];
                var stateName = _animationConvention.GetStartStateName();

                if (stateMachine.StateMachine.FindStateById(stateName) != null)
                {
                    return stateMachine.FindStateDuration(stateName);
                }
            }
            return 0f;
        }
        #endregion
        #region Properties

        /// <summary>
        /// Set by the owning component during its Initialize.
        /// </summary>
        public ReelEngine Engine { get; set; }
        #endregion
    }

    /// <summary>
    /// Immutable record of one active anticipator: the icon, the reel and the shared wrapper it
    /// animates.
    /// </summary>
    internal struct ReelAnticipatorInfo
    {
        #region Fields

        public readonly int IconId;

        public readonly int ReelIndex;

        public readonly SceneObject Anticipator;
        #endregion

        #region Constructors

        public ReelAnticipatorInfo(int iconId, int reelIndex, SceneObject anticipator)
        {
            IconId = iconId;
            ReelIndex = reelIndex;
            Anticipator = anticipator;
        }
        #endregion
    }
}
