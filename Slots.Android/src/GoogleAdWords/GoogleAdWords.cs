using Android.Content;
using Com.Google.Ads.Conversiontracking;
using Slots.Common.Config;
using Slots.Common.GoogleAdWords;

namespace Slots.Android.GoogleAdWords
{
	/// <summary>
	/// Android AdWords conversion reporting built on the shared base. Initialize adds the Android
	/// purchase label from dynamic config and turns off automated usage reporting for the
	/// conversion ID. Purchases are reported with that ID and label only when IsNeedPaymentEvent is
	/// set. Installs are not reported here.
	/// </summary>
	public class GoogleAdWords : BaseGoogleAdWords
	{
		private readonly Context _context;
		private readonly DynamicConfig _dynamicConfig;

		public GoogleAdWords(Context context, DynamicConfig dynamicConfig)
			: base(dynamicConfig)
		{
			_context = context;
			_dynamicConfig = dynamicConfig;
		}

		public override void Initialize()
		{
			base.Initialize();

			PurchaseConversationLabel = _dynamicConfig.GetValueAsString("other:adwords_payment_label_Android");

			AdWordsAutomatedUsageReporter.DisableAutomatedUsageReporting(_context, ConversionId);
		}

		public override void ReportInstall()
		{
			// irrelevant so far: install conversation is measured by broadcast receiver plugged in manifest
		}

		public override void ReportPurchase(double cost)
		{
			if (IsNeedPaymentEvent)
			{
				// The cost is sent with two decimal places, for example 4.5 is sent as 4.50. The
				// last argument marks the conversion as repeatable.
				AdWordsConversionReporter.ReportWithConversionId(_context, ConversionId, PurchaseConversationLabel, string.Format("{0:0.00}", cost), true);
			}
		}
	}
}
