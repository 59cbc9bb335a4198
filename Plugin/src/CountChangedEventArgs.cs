/*
 * Event data with a Count fixed at construction and a public SimpleAdd field that defaults to
 * false.
 */
using System;

namespace Plugin
{
    public class CountChangedEventArgs : EventArgs
    {
        public bool SimpleAdd;
        public double Count { get; private set; }
        public CountChangedEventArgs(double count, bool simpleAdd = false)
        {
            Count = count;
            SimpleAdd = simpleAdd;
        }
    }
}
