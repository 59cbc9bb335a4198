/*
 * Builds a scene object from a named scene resource, attaches it under the "scatter_holder" child
 * of a game scene, and plays one of its states, reporting that state's start and end through the
 * OnAnimStart and OnAnimDone callbacks. Start loads and shows the holder, Hide removes and fully
 * deletes it, and Dispose hides it before dropping every reference and callback. FindSpecialSymbol
 * is a separate static helper that finds the first grid cell holding a given icon id.
 */
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.States;
using System;
using System.Collections.Generic;

namespace Plugin.Common.Slot.Slot
{
    public class SlotFeatureHolder : IDisposable
    {
        protected string _holderSceneName;
        protected IContentManager _contentManager;
        protected SceneBuilder _sceneBuilder;
        protected SceneObject _gameScene;
        protected Tuple<int, int> _holderPos;
        public SceneObject Holder { get; private set; }
        public Action<SceneObject> OnAnimDone;
        public Action<SceneObject> OnAnimStart;

        /// <summary>
        /// Icon ids the features look for on the reels.
        /// </summary>
        public enum Symbols
        {
            Bonus = 1
        }

        public SlotFeatureHolder(string holderSceneName, SceneObject scene, IContentManager cm, SceneBuilder sceneBuilder)
        {
            _holderSceneName = holderSceneName;
            // Only the "scatter_holder" child of the passed scene is kept, and the holder object
            // is later added under it rather than under the scene itself.
            if (scene != null)
                _gameScene = scene.FindById<SceneObject>("scatter_holder");
            _contentManager = cm;
            _sceneBuilder = sceneBuilder;
        }

        public void Dispose()
        {
            Hide();
            _contentManager = null;
            _sceneBuilder = null;
            _gameScene = null;
            OnAnimDone = null;
            OnAnimStart = null;
        }

        public void Start(Vector2D worldPos, string stateName)
        {
            var sceneResource = _contentManager.Load<SceneResource>(_holderSceneName);
            if (sceneResource != null)
                Holder = _sceneBuilder.BuildSceneObject<SceneObject>("root", sceneResource);
            // When the resource or its "root" object cannot be built, nothing is shown and neither
            // callback fires.
            if (Holder == null)
                return;
            Holder.Model.Position = worldPos;
            _gameScene.AddChild(Holder);
            Holder.DrawOrder = 500;

            var state = Holder.StateMachine.FindStateById(stateName);

            // Each handler removes itself on its first call, so one Start raises OnAnimStart and
            // OnAnimDone at most once each even if the state is entered again. The variable is
            // declared null first so the lambda can refer to itself.
            Action linkAction = null;
            linkAction = () =>
            {
                if (OnAnimDone != null)
                    OnAnimDone(Holder);
                state.Exited -= linkAction;
            };

            Action startAction = null;
            startAction = () =>
            {
                if (OnAnimStart != null)
                    OnAnimStart(Holder);
                state.EnterAction.Beginning -= startAction;
            };
            state.EnterAction.Beginning += startAction;
            state.Exited += linkAction;


            // Both handlers are attached before the state event is posted, so the state's entry
            // and exit are not missed.
            Holder.PostStateMachineEventAsync(stateName);
        }

        public void Hide()
        {
            // Checking both values lets Hide run again, for example from Dispose after an earlier
            // Hide, without any effect.
            if (Holder != null && _gameScene != null)
            {
                _gameScene.RemoveChild(Holder, ComponentRemoveMode.FullyDelete);
                Holder = null;
            }
        }

        /// <summary>
        /// Scans reels in order and positions within each reel, and returns (reel index, position)
        /// for the first cell equal to id, or (-1, -1) when there is none. For example,
        /// [[3,1],[1,2]] with id 1 gives (0,1).
        /// </summary>
        public static Tuple<int, int> FindSpecialSymbol(
            List<List<int>> viewReels,
            int id)
        {
            for (int i = 0; i < viewReels.Count; i++)
            {
                for (int j = 0; j < viewReels[i].Count; j++)
                {
                    if (viewReels[i][j] == id)
                        return new Tuple<int, int>(i, j);
                }
            }
            return new Tuple<int, int>(-1, -1);
        }
    }
}
