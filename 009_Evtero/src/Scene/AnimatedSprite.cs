using Evtero.Content;

namespace Evtero.Scene
{
    /// <summary>
    /// A sprite that steps through the frames of its sheet, FrameRate frames a second, over and
    /// over when Loop is set, otherwise stopping on the last.
    /// </summary>
    public class AnimatedSprite : SpriteSceneObject
    {
        private float _time;

        public AnimatedSprite(Game game, IContentManager contentManager)
            : base(game, contentManager)
        {
            FrameRate = 25;
            Loop = true;
        }

        public float FrameRate { get; set; }

        public bool Loop { get; set; }

        /// <summary>
        /// Starts the animation from its first frame.
        /// </summary>
        public void Restart()
        {
            _time = 0;
            Sprite.Frame = 0;
        }

        protected override void UpdateSelf(GameTime time)
        {
            base.UpdateSelf(time);
            var sheet = Sprite.SpriteFrameSheet;
            if (sheet == null || FrameRate <= 0)
            {
                return;
            }
            int count = sheet.GetFrames().Length;
            if (count == 0)
            {
                return;
            }
            _time += (float)time.ElapsedTime.TotalSeconds;
            int frame = (int)(_time * FrameRate);
            Sprite.Frame = Loop ? frame % count : System.Math.Min(frame, count - 1);
        }
    }
}
