namespace Evtero.Scene.Widgets
{
    /// <summary>
    /// The layers of a button (its children, in the order they were added), one per ButtonState.
    /// </summary>
    public class ButtonLayout
    {
        private readonly SceneObject _owner;
        private int _currentState;

        public ButtonLayout(SceneObject owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// The index of the layer shown; setting it shows that layer and hides the others.
        /// </summary>
        public int CurrentState
        {
            get { return _currentState; }
            set
            {
                _currentState = value;
                Show((ButtonState)value);
            }
        }

        /// <summary>
        /// The layer at the given index; null when out of range.
        /// </summary>
        public DrawableGameComponent GetComponent(int index)
        {
            var all = _owner.Components.All;
            return index >= 0 && index < all.Count ? all[index] : null;
        }

        public DrawableGameComponent GetComponent(ButtonState state)
        {
            return GetComponent((int)state);
        }

        /// <summary>
        /// Shows the layer of the state (the first layer when there is none for it) and hides the
        /// others.
        /// </summary>
        public void Show(ButtonState state)
        {
            var all = _owner.Components.All;
            int index = (int)state < all.Count ? (int)state : 0;
            for (int i = 0; i < all.Count; i++)
            {
                all[i].Visible = i == index;
            }
        }
    }
}
