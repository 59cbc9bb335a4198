namespace Evtero.MVC
{
    /// <summary>
    /// A cell of a model: its row and column. Two indices of the same model and cell are equal.
    /// </summary>
    public class Index
    {
        public Index(AbstractModel model, int row, int column)
        {
            Model = model;
            Row = row;
            Column = column;
        }

        public AbstractModel Model { get; private set; }

        public int Row { get; private set; }

        public int Column { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as Index;
            return other != null && other.Model == Model && other.Row == Row && other.Column == Column;
        }

        public override int GetHashCode()
        {
            return (Row * 397) ^ Column;
        }

        public override string ToString()
        {
            return string.Format("({0}, {1})", Row, Column);
        }
    }
}
