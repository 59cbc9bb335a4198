/*
 * Plays a node path as an interval action. When it begins, it queues one move per step on a
 * FlippingWildSceneObject, then reports completion only after that object raises
 * AnimationFinished. Update does no work, so the scene object drives all timing.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;

namespace Plugin.VideoSlot
{
    class FlippingWildAction : AbstractIntervalAction
    {
        private readonly List<Node> m_path;
        private readonly FlippingWildSceneObject m_flippingWildSceneObject;
        /// <summary>
        /// Set by the AnimationFinished handler and read by Finished().
        /// </summary>
        private bool m_done;

        #region Constructors

        public FlippingWildAction(List<Node> path, FlippingWildSceneObject flippingWildSceneObject) {
            m_path = path;
            m_flippingWildSceneObject = flippingWildSceneObject;
        }

        #endregion

        #region Public method

        public override void Begin()
        {
            ShowFlippingPath();

            base.Begin();
        }

        #endregion

        #region Private methods

        private void ShowFlippingPath()
        {
            // Subscribed before any move or Finish() call, so a finish raised during those calls
            // still sets the flag. The handler's call to Finished() only reads it.
            m_flippingWildSceneObject.AnimationFinished += () =>
            {
                m_done = true;
                Finished();
            };

            if (m_path.Count > 1)
            {
                for (int i = 0; i < m_path.Count - 1; i++)
                {
                    var lastPath = m_path[i];
                    var newPath = m_path[i + 1];

                    // Horizontal and vertical changes are checked separately, so a diagonal step
                    // queues two moves and a repeated node queues none.
                    if (newPath.X > lastPath.X)
                        m_flippingWildSceneObject.MoveRight(newPath);
                    else if (newPath.X < lastPath.X)
                        m_flippingWildSceneObject.MoveLeft(newPath);

                    if (newPath.Y > lastPath.Y)
                        m_flippingWildSceneObject.MoveDown(newPath);
                    else if (newPath.Y < lastPath.Y)
                        m_flippingWildSceneObject.MoveUp(newPath);

                    // Finish() is queued right after the moves of the last step.
                    if (m_path.Count - 1 == (i + 1))
                        m_flippingWildSceneObject.Finish();
                }
            }
            else
            {
                // A path of zero or one node has no steps, so only Finish() is queued.
                m_flippingWildSceneObject.Finish();
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Completion depends only on the flag set by AnimationFinished.
        /// </summary>
        protected override bool Finished()
        {
            return m_done;
        }

        protected override void Update(float elapsedtime, float lastupdatetime)
        {
            
        }

        #endregion
    }
}
