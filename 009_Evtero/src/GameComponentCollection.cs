namespace Evtero {
    using System.Collections;
    using System.Collections.Generic;

    internal class UpdateableComparer : IComparer<IUpdateable> {
        public int Compare(IUpdateable x, IUpdateable y) {
            // Subtraction can overflow when orders lie far apart, such as int.MinValue and 1, and
            // flip the sign; it is exact for moderate orders.
            return x.UpdateOrder - y.UpdateOrder;
        }
    }

    internal class DrawableComparer : IComparer<IDrawable> {
        public int Compare(IDrawable x, IDrawable y) {
            return x.DrawOrder - y.DrawOrder;
        }
    }

    public static class GameComponentCollectionOptions {
        internal static readonly UpdateableComparer UpdateableComparer = new UpdateableComparer();
        internal static readonly DrawableComparer DrawableComparer = new DrawableComparer();

        internal static readonly IUpdateable[] EmptyUpdateable = new IUpdateable[0];
        internal static readonly IDrawable[] EmptyDrawable = new IDrawable[0];

        /// <summary>
        /// Public and mutable, so any code can change this global setting.
        /// </summary>
        public static bool StableSort = true;
    }
}
