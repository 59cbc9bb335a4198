namespace Evtero
{
    public class ComponentOption
    {
        public ComponentOption()
        {
            Mode = Mode.Normal;
            // Events pass on to the components below unless one accepts them.
            Transparent = true;
        }

        public Mode Mode { get; set; }

        public bool Transparent { get; set; }

        public static ComponentOption Normal
        {
            get { return new ComponentOption(); }
        }
    }
}
