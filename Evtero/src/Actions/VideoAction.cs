using Evtero.Video;

namespace Evtero.Actions
{
    /// <summary>
    /// Starts a video player and is done when the player finishes it. A looping player
    /// never finishes, so the action then runs until it is ended; ending it finishes the video.
    /// </summary>
    public class VideoAction : AbstractIntervalAction
    {
        private readonly VideoPlayer _player;
        private bool _finished;
        private bool _subscribed;

        public VideoAction(VideoPlayer player)
        {
            _player = player;
        }

        /// <summary>
        /// Length of the clip in milliseconds, 0 while the player has no decoder.
        /// </summary>
        public override float Duration
        {
            get
            {
                var decoder = _player.VideoDecoder;
                if (decoder == null || decoder.Description.FrameRate <= 0)
                {
                    return 0;
                }
                return decoder.Description.TotalFrames * 1000f / decoder.Description.FrameRate;
            }
        }

        public override void Begin()
        {
            _finished = false;
            Subscribe(true);
            base.Begin();
            _player.Start();
        }

        public override void End()
        {
            if (!IsDone)
            {
                Subscribe(false);
                _player.Finish();
            }
            base.End();
        }

        protected override void Update(float elapsedtime, float lastupdatetime)
        {
        }

        protected override bool Finished()
        {
            return _finished;
        }

        private void OnPlayerDone()
        {
            _finished = true;
            Subscribe(false);
        }

        private void Subscribe(bool on)
        {
            if (on && !_subscribed)
            {
                _player.Done += OnPlayerDone;
            }
            else if (!on && _subscribed)
            {
                _player.Done -= OnPlayerDone;
            }
            _subscribed = on;
        }
    }
}
