// A plain stand-in of the Java side of the Galsazo reward SDK (com.galsazo.one.reward.ExchangeRate; no
// registry serves it), given to its binding by the JNI stand-in: the rate in the rewards server's record
// at which an amount paid earns status points.
using System;
using System.Text.Json.Nodes;
using Android.Runtime;

namespace OneRewardSdk
{
    public class ExchangeRate : JavaInstance
    {
        private readonly double _statusPoints;

        public ExchangeRate(JsonObject rate)
        {
            _statusPoints = (double)rate["statusPoints"];
        }

        /// <summary>
        /// The whole status points the amount earns.
        /// </summary>
        [Register("getStatusPointsForAmount", "(F)I", "")]
        public int GetStatusPointsForAmount(float amount)
        {
            return (int)Math.Floor(amount * _statusPoints);
        }
    }
}
