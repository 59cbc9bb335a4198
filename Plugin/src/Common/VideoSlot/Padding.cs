/*
 * Holds four integer insets for the sides of a tooltip. Each setter stores its value and raises
 * PropertyChanged with the name of that property. The event is raised even when the new value
 * equals the old one. Tooltip listens to this event to rebuild its text area.
 */
using System.ComponentModel;

namespace Plugin.Common.VideoSlot
{
    public class Padding : INotifyPropertyChanged
    {
        private int left, right, top, bottom;

        public int Left
        {
            get { return left; }
            set
            {
                left = value;
                OnPropertyChanged("Left");
            }
        }

        public int Right
        {
            get { return right; }
            set
            {
                right = value;
                OnPropertyChanged("Right");
            }
        }

        public int Top
        {
            get { return top; }
            set
            {
                top = value;
                OnPropertyChanged("Top");
            }
        }

        public int Bottom
        {
            get { return bottom; }
            set
            {
                bottom = value;
                OnPropertyChanged("Bottom");
            }
        }

        /// <summary>
        /// Share of the source height used for every side by the single-argument constructor.
        /// </summary>
        private const float indent = 0.15f;

        public Padding(int sourceHeight)
        {
            // Truncates toward zero. Example: a height of 60 gives 9 on each side, and a height of
            // 5 gives 0.
            var calculatedIndent = (int) (sourceHeight*indent);
            left = calculatedIndent;
            right = calculatedIndent;
            top = calculatedIndent;
            bottom = calculatedIndent;

            // An empty property name means all properties changed; inside a constructor no handler
            // can be attached yet, so no handler receives this call.
            OnPropertyChanged(string.Empty);            
        }

        public Padding(int left, int top, int right, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;

            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Copies the event into a local before the null check, so a handler removed between the
        /// check and the call is not invoked on null.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

    }
}
