using System.Collections.Generic;

namespace Evtero
{
    /// <summary>
    /// Orders passes by PassOrder, lowest first.
    /// </summary>
    public class PassesComparer : IComparer<AbstractPass>
    {
        public int Compare(AbstractPass x, AbstractPass y)
        {
            return x.PassOrder.CompareTo(y.PassOrder);
        }
    }
}
