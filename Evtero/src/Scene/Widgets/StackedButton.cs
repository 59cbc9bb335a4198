namespace Evtero.Scene.Widgets
{
    /// <summary>
    /// A button whose layers are its looks: only the layer of its current state shows.
    /// </summary>
    public class StackedButton : Button
    {
        public StackedButton(Game game, Content.IContentManager contentManager)
            : base(game, contentManager)
        {
            StateChanged += (button, down) => ShowState();
        }

        public override void Initialize()
        {
            base.Initialize();
            ShowState();
        }

        private void ShowState()
        {
            Layout.Show(!Enable ? ButtonState.Disabled : Down ? ButtonState.Pressed : ButtonState.Normal);
        }
    }
}
