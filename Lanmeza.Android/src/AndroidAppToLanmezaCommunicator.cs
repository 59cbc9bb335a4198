/*
 * Runs an authentication round-trip with a separate installed app by sending it a deep-link
 * intent, and turns its reply into an awaitable token. AuthenticateAsync stores the app id,
 * creates a fresh completion source and launches the intent; if the package is absent it opens the
 * store page and throws instead. The hosting activity then passes incoming intents through
 * IsValidIntent and HandleIntent, which complete that shared source with a token or cancel it.
 * HandleIntent needs AuthenticateAsync to have run first, since it uses the source without a null
 * check.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.Util;
using System;
using System.Threading.Tasks;
using Lanmeza.Common;
using Lanmeza.Common.Api;
using Lanmeza.Common.Exceptions;
using Lanmeza.Common.Infrastructure;
using Uri = Android.Net.Uri;

namespace Lanmeza.Android
{
    public class AndroidAppToLanmezaCommunicator : IAppToLanmezaCommunicator
    {
        private readonly Activity _activity;
        /// <summary>
        /// Replaced on every AuthenticateAsync call; HandleIntent and AuthenticateCanceled act on
        /// whichever one is current.
        /// </summary>
        private TaskCompletionSource<string> _taskCompletionSource;
        public const int ACTIVITY_RESULT_CODE = 777;
        private const string LANMEZA_SCHEME_TEMPLATE = "vb{0}";
        private const string LANMEZA_PACKAGE_NAME = "com.lanmeza.voip";
        /// <summary>
        /// Until AuthenticateAsync runs this is 0, so IsValidIntent then accepts only the scheme
        /// "vb0".
        /// </summary>
        private int _appId;
        private readonly string _lanmezaAppStoreUrl;

        private static readonly XLog.Logger Log = XLog.LogManager.Default.GetLogger(typeof(AndroidAppToLanmezaCommunicator).Name);

        public AndroidAppToLanmezaCommunicator(Activity activity, string lanmezaAppStoreUrl)
        {
            _activity = activity;
            _lanmezaAppStoreUrl = lanmezaAppStoreUrl;
        }

        public async Task<string> AuthenticateAsync(LanmezaClient lanmezaClient)
        {
            _appId = lanmezaClient.AppId;
            _taskCompletionSource = new TaskCompletionSource<string>();

            if (IsLanmezaInstalled())
            {
                string lanmezaAuthContent = String.Format("lanmeza://auth/?app-id={0}&scope={1}&identifier={2}", lanmezaClient.AppId,
                    lanmezaClient.AllPermitionsScope, ApplicationIdentifier);
                Log.Info(String.Format("Android Lanmeza Authentication request with content [{0}]", lanmezaAuthContent));
                var uri = Uri.Parse(lanmezaAuthContent);
                var intent = new Intent(Intent.ActionView, uri);
                intent.AddCategory(Intent.CategoryBrowsable);
                intent.SetFlags(ActivityFlags.NewTask);

                // The token comes back later through HandleIntent, not as the result of this call.
                _activity.StartActivityForResult(intent, ACTIVITY_RESULT_CODE);
            }
            else
            {
                OpenLanmezaOnMarketPage();
                // The store page is opened before throwing, so the caller never awaits a task in
                // this case.
                throw new LanmezaApplicationRemovedException("Lanmeza application is not installed!");
            }
            // Completes only when HandleIntent or AuthenticateCanceled settles the source; a
            // cancellation reaches the caller as a TaskCanceledException.
            return await _taskCompletionSource.Task;
        }

        public string ApplicationIdentifier
        {
            get
            {
                // Hashes the first signing certificate of this package with SHA and Base64-encodes
                // it; the Default flag appends a newline, which Trim removes.
                PackageInfo info = _activity.PackageManager.GetPackageInfo(_activity.PackageName, PackageInfoFlags.Signatures);
                Signature signature = info.Signatures[0];
                Java.Security.MessageDigest md = Java.Security.MessageDigest.GetInstance("SHA");
                md.Update(signature.ToByteArray());
                return Base64.EncodeToString(md.Digest(), Base64Flags.Default).Trim('\n');
            }
        }

        public bool IsValidIntent(Intent intent)
        {
           // With _appId 42 the callback scheme must be exactly "vb42"; a null intent is rejected.
           return intent != null && intent.Scheme == String.Format(LANMEZA_SCHEME_TEMPLATE, _appId);
        }

        public void HandleIntent(Intent intent)
        {
            if (intent.Data != null)
            {
                var lanmezaAuthUri = intent.Data.ToString();
                // Stays empty when the parser throws, which leads to the cancel branch below.
                var lanmezaToken = string.Empty;
                try
                {
                    Log.Info("Android Lanmeza Authentication response received");
                    lanmezaToken = LanmezaAuthenticationParser.GetToken(lanmezaAuthUri);
                }
                catch (LanmezaAuthException)
                {
                    _taskCompletionSource.TrySetCanceled();
                }

                // TrySet calls do nothing if the task is already settled, so the possible second
                // cancel after a parse failure has no effect.
                if (!string.IsNullOrEmpty(lanmezaToken))
                {
                    _taskCompletionSource.TrySetResult(lanmezaToken);
                }
                else
                {
                    _taskCompletionSource.TrySetCanceled();
                }
            }
            else
            {
                _taskCompletionSource.TrySetCanceled();
            }
        }

        public void AuthenticateCanceled()
        {
            // Null-conditional because this can be called before any AuthenticateAsync has created
            // a source.
            _taskCompletionSource?.TrySetCanceled();
        }

        private void OpenLanmezaOnMarketPage()
        {
            Intent marketIntent = new Intent(Intent.ActionView, Uri.Parse(_lanmezaAppStoreUrl));
            _activity.StartActivity(marketIntent);
        }

        private bool IsLanmezaInstalled()
        {
            try
            {
                // Flag 0 requests no extra package details; only an exact package-name match
                // counts, and any Java exception is treated as not installed.
                var packages = _activity.PackageManager.GetInstalledPackages(0);
                if (packages != null && packages.Count > 0)
                {
                    foreach (var info in packages)
                    {
                        if (info.PackageName.Equals(LANMEZA_PACKAGE_NAME))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Java.Lang.Exception)
            {
                return false;
            }

            return false;
        }
    }
}
