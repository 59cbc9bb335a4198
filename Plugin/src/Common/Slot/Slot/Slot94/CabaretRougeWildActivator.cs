/*
 * Plays dancer animations for wild icons on behalf of the reel engine, with each icon index mapped
 * to one dancer scene object registered through AddDancer. Start plays the shared dancer sound and
 * moves the dancer from static into the dancing_reel state named for the reel; Stop stops the
 * sound and returns the dancer to static.
 */
using System.Collections.Generic;
using System.Linq;
using BrivaRix.Common.Utils;
using Evtero.Scene;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot94
{
    internal class CabaretRougeWildActivator : IReelAnimationActivator
    {
        private readonly BaseSoundSceneObject _dancerSound;

        private const string ANIM_PATTERN = "dancing_reel";
        private const string STATIC_PATTERN = "static";

        private readonly Dictionary<int, SceneObject> _dancers = new Dictionary<int, SceneObject>();

        public ReelEngine Engine { get; set; }

        public CabaretRougeWildActivator(ReelEngine reelEngine, BaseSoundSceneObject dancerSound)
        {
            _dancerSound = dancerSound;
            Engine = reelEngine;
        }

        public void AddDancer(int iconIndex, SceneObject dancer)
        {
            // Dictionary.Add throws if the icon index is already registered.
            _dancers.Add(iconIndex, dancer);
        }

        public void Start(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            // The sound plays even when no dancer matches the icon index.
            _dancerSound.Play();
            SceneObject dancer;
            if (_dancers.TryGetValue(iconIndex, out dancer))
            {
                dancer.PostStateMachineEvent(STATIC_PATTERN);
                dancer.PostStateMachineEvent(ANIM_PATTERN + reelNumber);
            }
        }

        public void Stop(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            _dancerSound.Stop();
            SceneObject dancer;
            if (_dancers.TryGetValue(iconIndex, out dancer))
            {
                dancer.PostStateMachineEvent(STATIC_PATTERN);
            }
        }

        public float AnimationDuration(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            // Every icon reads the duration from the first registered dancer, e.g. reel 2 uses
            // state dancing_reel2; with no dancers the duration is 0.
            return _dancers.Count > 0 ? _dancers.First().Value.FindStateDuration(ANIM_PATTERN + reelNumber) : 0f;
        }

        public void Deinitialize()
        {
        }
    }
}
