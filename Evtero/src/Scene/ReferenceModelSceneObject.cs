using Evtero.Content;

namespace Evtero.Scene
{
    /// <summary>
    /// A wrapper that adds no geometry of its own: its model keeps the size of its parent, so a
    /// child moved under it stays where it was drawn.
    /// </summary>
    public class ReferenceModelSceneObject : SceneObject
    {
        public ReferenceModelSceneObject(Game game)
            : this(game, null)
        {
        }

        public ReferenceModelSceneObject(Game game, IContentManager contentManager)
            : base(game, contentManager)
        {
        }

        protected override void UpdateSelf(GameTime time)
        {
            FollowParent();
        }

        public override void Draw(GameTime time, Graphics.SpriteBatchManager manager)
        {
            FollowParent();
            base.Draw(time, manager);
        }

        private void FollowParent()
        {
            var parent = SceneParent;
            if (parent != null && Model.Size != parent.Model.Size)
            {
                Model.Size = parent.Model.Size;
            }
        }
    }
}
