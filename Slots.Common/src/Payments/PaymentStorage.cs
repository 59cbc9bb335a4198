/*
 * Keeps each user's unconfirmed purchases as one list in key-value storage, under a per-user key.
 * Every change reads the whole list, edits it and writes it back. Save replaces any entry with the
 * same transaction id, so saving twice keeps one copy.
 */
using System.Collections.Generic;
using Slots.Common.DeviceInfo;

namespace Slots.Common.Payments
{
    /// <summary>
    /// The purchases of each user in the device's key-value storage, by transaction id.
    /// </summary>
    public class PaymentStorage : IPaymentStorage
    {
        private readonly IKeyValueStorage _storage;

        public PaymentStorage(IKeyValueStorage storage)
        {
            _storage = storage;
        }

        public void Save(PaymentInfo paymentInfo)
        {
            var payments = GetPayments(paymentInfo.UserDbId);
            payments.RemoveAll(p => p.TransactionId == paymentInfo.TransactionId);
            payments.Add(paymentInfo);
            _storage.Put(Key(paymentInfo.UserDbId), payments);
        }

        public void Remove(PaymentInfo paymentInfo)
        {
            var payments = GetPayments(paymentInfo.UserDbId);
            payments.RemoveAll(p => p.TransactionId == paymentInfo.TransactionId);
            _storage.Put(Key(paymentInfo.UserDbId), payments);
        }

        public List<PaymentInfo> GetPayments(long userDbId)
        {
            // An empty new list when nothing is stored for the user, so callers can count or edit
            // it without a null check.
            return _storage.Get(Key(userDbId), new List<PaymentInfo>());
        }

        private static string Key(long userDbId)
        {
            // Example: user 42 maps to the key Payments_42.
            return "Payments_" + userDbId;
        }
    }
}
