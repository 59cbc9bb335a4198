namespace Evtero.Scene.Widgets
{
    /// <summary>
    /// A scene object that takes input; a disabled widget ignores touches.
    /// </summary>
    public class Widget : SceneObject
    {
        public Widget(Game game, Content.IContentManager contentManager)
            : base(game, contentManager)
        {
            Enable = true;
            IsTouchable = true;
        }

        public bool Enable { get; set; }
    }
}
