namespace Evtero.MVC
{
    /// <summary>
    /// A model laid out as a table, for table views.
    /// </summary>
    public abstract class AbstractTableModel : AbstractModel
    {
    }
}
