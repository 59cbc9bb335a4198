/*
 * Wraps one text scene object as a single-character cell. Setting Text updates both the stored
 * char and the displayed string. Size halves the width for punctuation. ShiftAsync moves the cell
 * up by one text height over the given duration.
 */
using System.Threading.Tasks;
using Evtero;
using Evtero.Scene;
using Slots.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot101.Jackpot
{
    internal class SymbolCell
    {
        private readonly TextSceneObject _textSceneObject;
        private readonly int _shiftDuration;
        private char _sybmol;

        public char Text
        {
            get { return _sybmol; }
            set
            {
                _sybmol = value;
                _textSceneObject.Text = _sybmol.ToString();
            }
        }

        public Vector2D Position
        {
            get { return _textSceneObject.Model.Position; }
            set { _textSceneObject.Model.Position = value; }
        }

        public bool IsPunctuation { get { return char.IsPunctuation(_sybmol); } }

        public bool Visible
        {
            get { return _textSceneObject.Visible; }
            set { _textSceneObject.Visible = value; }
        }

        public Size Size
        {
            get
            {
                var s = _textSceneObject.Model.Size;
                // Punctuation counts as half width, truncated: a comma 31 wide reports 15.
                return new Size(IsPunctuation ? (int)(s.Width*0.5) : s.Width, s.Height);
            }
        }

        /// <summary>
        /// Moves the cell up by its full model height, even for punctuation. With Y 100 and height
        /// 40, it ends at Y 60 after the shift duration.
        /// </summary>
        public Task ShiftAsync()
        {
            var endPosition = new Vector2D(Position.X, Position.Y - _textSceneObject.Model.Size.Height);
            return _textSceneObject.MoveAsync(endPosition, _shiftDuration);
        }

        public SymbolCell(TextSceneObject textSceneObject, int shiftDuration)
        {
            _textSceneObject = textSceneObject;
            _shiftDuration = shiftDuration;
        }

    }
}
