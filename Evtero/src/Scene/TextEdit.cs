using Evtero.Content;

namespace Evtero.Scene
{
    /// <summary>
    /// A line of text the user types into; it keeps at most MaxLength characters (no limit at
    /// 0).
    /// </summary>
    public class TextEdit : TextSceneObject
    {
        private int _maxLength;

        public TextEdit(Game game, IContentManager contentManager)
            : base(game, contentManager)
        {
            IsTouchable = true;
        }

        public int MaxLength
        {
            get { return _maxLength; }
            set
            {
                _maxLength = value;
                Text = base.Text;
            }
        }

        public override string Text
        {
            get { return base.Text; }
            set
            {
                if (value != null && _maxLength > 0 && value.Length > _maxLength)
                {
                    value = value.Substring(0, _maxLength);
                }
                base.Text = value;
            }
        }
    }
}
