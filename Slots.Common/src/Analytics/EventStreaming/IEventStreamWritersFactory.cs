namespace Slots.Common.Analytics.EventStreaming
{
    public interface IEventStreamWritersFactory
    {
        /// <summary>
        /// A writer whose events carry the given purchase funnel id (none when null).
        /// </summary>
        IEventStreamPaymentsWriter CreatePaymentsWriter(ulong? tranFunnelId);

        /// <summary>
        /// A writer that starts a new purchase funnel.
        /// </summary>
        IEventStreamPaymentsWriter CreatePaymentsWriterWithNewTranFunnelId();
    }
}
