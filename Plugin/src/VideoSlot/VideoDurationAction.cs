namespace Plugin.VideoSlot {
    using System;
    using Evtero;
    using Evtero.Actions;

    /// <summary>
    /// Action Video duration.
    /// </summary>
    public class VideoDurationAction : AbstractIntervalAction {
        /// <summary>
        /// Video instance.
        /// </summary>
        private readonly IconVideo m_video;

        /// <summary>
        /// Action instance.
        /// </summary>
        private readonly AbstractAction m_action;

        /// <summary>
        /// Set once the video is known to have finished a pass; the action cannot finish before
        /// that.
        /// </summary>
        private bool m_done;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="Plugin.VideoSlot.VideoDurationAction"/> class.
        /// </summary>
        /// <param name='video'>
        /// Video.
        /// </param>
        /// <param name='action'>
        /// Action.
        /// </param>
        /// <param name='minDuration'>
        /// Minimum duration.
        /// </param>
        public VideoDurationAction(
            IconVideo video,
            AbstractAction action,
            int minDuration) {
            m_video = video;
            // Duration is only a lower bound: Finished also waits for m_done.
            Duration = minDuration;
            m_action = action;
            m_action.Done += AcionDone;
        }

        private void AcionDone() {
            // A looping video never ends through the inner action, so completion then comes only
            // from the Looped event.
            if (!m_video.VideoPlayer.Loop){
                m_done = true;
            }
            
        }

        /// <summary>
        /// Update the specified elapsedtime and lastupdatetime.
        /// </summary>
        /// <returns>The update.</returns>
        /// <param name='elapsedtime'>
        /// Elapsedtime.
        /// </param>
        /// <param name='lastupdatetime'>
        /// Lastupdatetime.
        /// </param>
        protected override void Update(
							float elapsedtime,
                            float lastupdatetime) {
            // The inner action is restarted whenever it completes, so it repeats for as long as
            // this action runs.
            m_action.Step(lastupdatetime);
            
            if (m_action.IsDone) {
                m_action.Begin();
            }
        }
        
		/// <returns><c>true</c>, if finished was
		/// possed, <c>false</c> otherwise.</returns>
        protected override bool Finished() {
            // Both the minimum duration and the end of the video must be reached.
            return m_done && base.Finished();
        }
        
        private void OnLooped()
		{
			m_done = true;
		}

        #region implemented abstract members of
		/// <summary>
		/// Begin this instance.
		/// </summary>
		public override void Begin() {
            m_done = false;
            // Subscribed in Begin and removed in End, so each Begin must be paired with an End or
            // the handler is added more than once.
            m_video.VideoPlayer.Looped += OnLooped;
			base.Begin();
            m_action.Begin();
        }

        /// <summary>
        /// End this instance.
        /// </summary>
        public override void End() {
            m_video.VideoPlayer.Looped -= OnLooped;
            m_action.End();
            base.End();
        }

        #endregion
    }

}
