/*
 * Pairs a call's result with whether the call succeeded.
 */
namespace Slots.Common.Network
{
    public class SafeCallResult<T>
    {
        public T Result { get; set; }
        public bool Success { get; set; }
    }
}
