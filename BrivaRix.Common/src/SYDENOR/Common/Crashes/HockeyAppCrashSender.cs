/*
 * Uploads crash reports held by a CrashCollector to HockeyApp over HTTP. Send walks the
 * collector's crash IDs one at a time behind a single-entry gate. For each crash, Process builds a
 * HockeyAppRequest, posts it through Send<T> and then deletes the crash, sent or not. The body is
 * a form-encoded string that UriQueryBuilder builds from the request's fields, which
 * ReflectionUtil looks up and caches. An app identifier and a prior Configure call are required
 * before Send; the other classes format stack traces and platform details as text and store files
 * in a directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Core.Crashes;
using Core.Storage;
using Microsoft.Win32.SafeHandles;
using Newtonsoft.Json;
using Slots.Common;
using Slots.Common.Config;

namespace SYDENOR.Common.Crashes
{
    public class HockeyAppCrashSender : ICrashSender
    {
        private const string SdkName = "HockeySDKWinPCL";
        private const string SdkVersion = "2.2.2";
        private const string EndpointUrl = "https://sdk.hockeyapp.net/api/2/apps/{0}/crashes/";
        private const string UserAgentString = "Hockey/WinPCL";
        /// <summary>
        /// A count of one means only one Send per instance works through the crash list at a time.
        /// </summary>
        private readonly SemaphoreSlim _sendGate = new SemaphoreSlim(1, 1);
        private CrashCollector _crashCollector;
        private readonly string _appIdentifier;
        private readonly string _userAgentString;
        private readonly string _sdkName;
        private readonly string _sdkVersion;
        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(120);

        /// <summary>
        /// Each event starts with an empty handler, so raising it with no subscribers never hits
        /// null.
        /// </summary>
        public event Action<string> CrashSending = a => {};
        public event Action<string> CrashSent = a => {};
        public event Action<string, Exception> CrashSendFailed = (a, b) => {};
        public event Action<Exception> InternalExceptionOccured = a => {};
        /// <summary>
        /// A null or empty SDK name, version or user agent falls back to the constants above. The
        /// app identifier is kept as given and checked only when Send runs.
        /// </summary>
        public HockeyAppCrashSender(string appIdentifier, string sdkName, string sdkVersion, string userAgentString)
        {
            _appIdentifier = appIdentifier;
            _sdkName = string.IsNullOrEmpty(sdkName) ? SdkName : sdkName;
            _sdkVersion = string.IsNullOrEmpty(sdkVersion) ? SdkVersion : sdkVersion;
            _userAgentString = string.IsNullOrEmpty(userAgentString) ? UserAgentString : userAgentString;
        }

        /// <summary>
        /// Replaces any earlier collector and returns this same sender so the call can be chained.
        /// </summary>
        public ICrashSender Configure(CrashCollector crashCollector)
        {
            _crashCollector = crashCollector;

            return this;
        }

        /// <summary>
        /// Returns the number of crashes sent. Overlapping calls return 0 at once instead of
        /// waiting, because Wait(0) does not block.
        /// </summary>
        public async Task<int> Send()
        {
            // Both checks throw before the gate is taken, so a misconfigured sender never holds
            // it.
            if (string.IsNullOrEmpty(_appIdentifier))
                throw new InvalidOperationException("AppIdentifier is not set");

            if (_crashCollector == null)
                throw new InvalidOperationException("CrashCollector is not set");

            var crashesSent = 0;

            if (_sendGate.Wait(0))
            {
                try
                {
                    // With no network at the start nothing is read and 0 is returned, leaving all
                    // crashes stored.
                    if (NetworkInterface.GetIsNetworkAvailable())
                    {
                        var crashIds = _crashCollector.GetCrashIds();
                        foreach (var crashId in crashIds)
                        {
                            // The network is checked again for each crash, and && skips Process
                            // when it is down, so those crashes are neither sent nor deleted.
                            // Example: three stored crashes with the network lost after the first
                            // give a count of at most 1 and leave two crashes for a later call.
                            if (NetworkInterface.GetIsNetworkAvailable() && await Process(crashId))
                                crashesSent++;
                        }
                    }
                }
                finally
                {
                    try
                    {
                        // The gate is not tied to a thread, so it can be released on another thread
                        // after an await; any failure is reported instead of thrown.
                        _sendGate.Release();
                    }
                    catch (Exception e)
                    {
                        OnInternalExceptionOccured(e);
                    }
                }
            }


            return crashesSent;
        }

        private async Task<bool> Process(string crashId)
        {
            // A crash the collector cannot return counts as not sent and is not deleted here.
            Crash crash = _crashCollector.GetCrash(crashId);
            if (crash == null)
                return false;

            // The field names of this request become the form keys. raw puts the platform header
            // text, if any, straight before the stack trace.
            var request = new HockeyAppRequest
            {
                raw = (crash.PlatformInfo ?? string.Empty) + crash.StackTrace,
                description = crash.Description,
                userID = crash.UserId,
                contact = crash.Contact,
                sdk = string.IsNullOrEmpty(_sdkName) ? SdkName : _sdkName,
                sdk_version = string.IsNullOrEmpty(_sdkVersion) ? SdkVersion : _sdkVersion
            };

            var sent = false;

            try
            {
                // Subscribers get the stack trace before the upload. The address is the configured
                // pattern, or EndpointUrl, with {0} filled by the app identifier, and any upload
                // failure, including a non-success status, lands in the catch below.
                CrashSending(crash.StackTrace);

                // The address comes from the app's dynamic config ("servers:hockeyapp_url") when it names one.
                await Send(string.Format(new DynamicConfig().GetValueAsString("servers:hockeyapp_url") ?? EndpointUrl, _appIdentifier), request).ConfigureAwait(false);

                CrashSent(crash.StackTrace);

                sent = true;
            }
            catch (System.Exception e)
            {
                CrashSendFailed(crash.StackTrace, e);
                OnInternalExceptionOccured(e);
            }

            // Deletion comes after the try, so a crash whose upload failed is removed as well and
            // each crash gets one attempt.
            _crashCollector.DeleteCrash(crashId);

            return sent;
        }

        /// <summary>
        /// Creates a new HTTP client per call and disposes it afterwards. EnsureSuccessStatusCode
        /// throws on a non-success status, which Process catches and reports.
        /// </summary>
        public async Task Send<T>(string url, T request)
        {
            using (var httpClient = new HttpClientFactory().Create())
            {
                if (!string.IsNullOrEmpty(_userAgentString))
                    httpClient.DefaultRequestHeaders.Add("User-Agent", _userAgentString);
                using (HttpRequestMessage requestHttp = new HttpRequestMessage(HttpMethod.Post, url))
                {
                    // The body is the request's fields as escaped name=value pairs joined by &,
                    // sent as an ordinary HTML form.
                    requestHttp.Content = new StringContent(UriQueryBuilder.Build(request), Encoding.UTF8, "application/x-www-form-urlencoded");
                    HttpResponseMessage result = await httpClient.SendAsync(requestHttp);
                    result.EnsureSuccessStatusCode();
                }
            }
        }

        private void OnInternalExceptionOccured(Exception e)
        {
            InternalExceptionOccured(e);
        }
    }

    /// <summary>
    /// Field names are sent verbatim as form keys, so renaming a field changes what the server
    /// receives.
    /// </summary>
    public class HockeyAppRequest
    {
        public string raw;
        public string userID;
        public string contact;
        public string description;
        public string sdk;
        public string sdk_version;
    }

    /// <summary>
    /// PlatformInfoWriter reads only AppPackageName, AppVersion, OsPlatform, OsVersionKey,
    /// OsVersion, Manufacturer, Model and ProductId.
    /// </summary>
    public class PlatformInfo
    {
        public string AppPackageName;
        public string AppVersion;
        public string AppVersionName;
        public string Manufacturer;
        public string Model;
        public string OsPlatform;
        public string OsVersionKey;
        public string OsVersion;
        public string SdkName;
        public string SdkVersion;
        public string UserAgentString;
        public string ProductId;
    }

    public class MonoExceptionWriter : ExceptionWriter
    {
        protected override string NoStackTrace
        {
            get
            {
                return " - ";
            }
        }

        /// <summary>
        /// Splits on \n and \r and drops empty pieces, so a \r\n pair leaves no blank line.
        /// Separator lines starting with "---" are kept as they are, and every other line gets "
        /// (code.cs:1)" appended, e.g. "at A.B()" becomes "at A.B() (code.cs:1)".
        /// </summary>
        protected override string FormatStackTrace(string stackTrace)
        {
            var lines = stackTrace.Split(new[] { "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
            var builder = new StringBuilder();
            
            foreach (var line in lines)
            {
                if (line.StartsWith("---"))
                    builder.AppendLine(line);
                else
                {
                    builder.AppendFormat("{0} (code.cs:1)", line);
                    builder.AppendLine();
                }                
            }

            return builder.ToString();
        }
    }

    public class PlatformInfoWriter : IPlatformInfoWriter
    {
        private readonly PlatformInfo _platformInfo;

        public PlatformInfoWriter(PlatformInfo platformInfo)
        {
            _platformInfo = platformInfo;
        }

        /// <summary>
        /// Writes one "Label: value" line for each non-blank field and skips the rest. The OS
        /// version line needs both key and value and uses the key as its label, e.g. key "Android"
        /// and value "9" give "Android: 9". The date line is always written, as the current UTC
        /// time in round-trip "o" format.
        /// </summary>
        public void Write(System.IO.TextWriter w)
        {
            if (!string.IsNullOrWhiteSpace(_platformInfo.AppPackageName))
                w.WriteLine("Package: {0}", _platformInfo.AppPackageName);

            if (!string.IsNullOrWhiteSpace(_platformInfo.AppVersion))
                w.WriteLine("Version: {0}", _platformInfo.AppVersion);

            if (!string.IsNullOrWhiteSpace(_platformInfo.OsPlatform))
                w.WriteLine("OS: {0}", _platformInfo.OsPlatform);

            if (!string.IsNullOrWhiteSpace(_platformInfo.OsVersionKey) && !string.IsNullOrWhiteSpace(_platformInfo.OsVersion))
                w.WriteLine("{0}: {1}", _platformInfo.OsVersionKey, _platformInfo.OsVersion);

            if (!string.IsNullOrWhiteSpace(_platformInfo.Manufacturer))
                w.WriteLine("Manufacturer: {0}", _platformInfo.Manufacturer);

            if (!string.IsNullOrWhiteSpace(_platformInfo.Model))
                w.WriteLine("Model: {0}", _platformInfo.Model);

            w.WriteLine("Date: {0}", DateTime.UtcNow.ToString("o"));

            if (!string.IsNullOrWhiteSpace(_platformInfo.ProductId))
                w.WriteLine("Product-ID: {0}", _platformInfo.ProductId);
        }
    }

    public class PlatformStorage : IPlatformStorage
    {
        private readonly IDirectory _storage;

        public PlatformStorage(IDirectory storage)
        {
            _storage = storage;

            // Creates the directory up front so later reads, writes and lookups find it.
            _storage.Create();
        }

        public System.IO.Stream OpenRead(string fileName)
        {
            return _storage.File(fileName).Open(XFileMode.ReadOnly);
        }

        public bool Exists(string fileName)
        {
            return _storage.File(fileName).Exists;
        }

        public System.IO.Stream OpenWrite(string fileName)
        {
            return _storage.File(fileName).Open(XFileMode.WriteOnly);
        }

        /// <summary>
        /// Returns names without directory or extension, in the order the directory gives them; a
        /// null pattern is passed to GetFiles unchanged.
        /// </summary>
        public string[] GetFileNames(string fileNamePattern = null)
        {
            var files = _storage.GetFiles(fileNamePattern);
            var list = new string[files.Length];
            for (var i = 0; i < files.Length; i++)
            {
                list[i] = System.IO.Path.GetFileNameWithoutExtension(files[i].Path);
            }

            return list;
        }

        /// <summary>
        /// Returns false instead of failing when the file is missing.
        /// </summary>
        public bool Delete(string fileName)
        {
            if (_storage.File(fileName).Exists)
            {
                _storage.File(fileName).Delete();
                return true;
            }
            return false;
        }
    }

    public static class ReflectionUtil
    {
        /// <summary>
        /// Shared cache of field arrays per type, guarded by SyncObj. Every caller gets the same
        /// array, so changing it would affect all of them.
        /// </summary>
        private static readonly Dictionary<Type, System.Reflection.FieldInfo[]> Cache = new Dictionary<Type, System.Reflection.FieldInfo[]>();
        private static readonly object SyncObj = new object();

        public static System.Reflection.FieldInfo[] GetFields(object obj)
        {
            return GetFields(obj.GetType());
        }


        public static System.Reflection.FieldInfo[] GetFields<T>()
        {
            return GetFields(typeof(T));
        }

        public static System.Reflection.FieldInfo[] GetFields(Type type)
        {
            // The lock makes lookup and insert one step, so concurrent first calls for a type
            // cannot write the dictionary at the same time.
            lock (SyncObj)
            {
                System.Reflection.FieldInfo[] fields;
                if (!Cache.TryGetValue(type, out fields))
                {
                    // GetRuntimeFields returns public and non-public, instance and static fields;
                    // for HockeyAppRequest that is just its public fields.
                    Cache[type] = fields = type.GetRuntimeFields().ToArray();
                }

                return fields;
            }
        }
    }

    public static class UriQueryBuilder
    {
        /// <summary>
        /// Uri.EscapeDataString rejects very long input on some frameworks, so values are escaped
        /// in chunks of this many characters.
        /// </summary>
        private const int MaxUriBufferSize = 32766;
        /// <summary>
        /// Fields come in reflection order, each field with a value adds "&amp;name=value", and the
        /// leading &amp; is trimmed at the end. Example: raw "a b", description "x" and every other
        /// field null give "raw=a%20b&amp;description=x". Field names are not escaped.
        /// </summary>
        public static string Build(object request)
        {
            var builder = new StringBuilder();

            foreach (var fieldInfo in ReflectionUtil.GetFields(request))
            {
                var value = fieldInfo.GetValue(request);
                var typeInfo = fieldInfo.FieldType.GetTypeInfo();

                if (!typeInfo.IsArray)
                {
                    string result;
                    if(TryGetValue(typeInfo, value, out result))
                        builder.Append("&" + fieldInfo.Name + "=" + result);
                }
                else
                {
                    // Each element becomes its own pair under the same key. Elements are tested
                    // with the array's type, which is never an enum, so they go through ToString
                    // and null elements are skipped.
                    foreach (var v in (Array)value)
                    {
                        string result;
                        if (TryGetValue(typeInfo, v, out result))
                            builder.Append("&" + fieldInfo.Name + "=" + result);
                    }
                }
            }

            return builder.ToString().TrimStart('&');
        }

        private static bool TryGetValue(System.Reflection.TypeInfo type, object value, out string result)
        {
            if (type.IsEnum)
            {
                // Enum fields are sent as their numeric value, not their name.
                result = ((int) value).ToString();
                return true;
            }

            // Null values are skipped, so their key does not appear at all.
            if (value != null)
            {
                result = GetEscapeDataString(value.ToString());
                return true;
            }

            result = null;
            return false;
        }

        /// <summary>
        /// Example: 70000 characters give fullChunkCount 2, so two full chunks of 32766 start at 0
        /// and 32766, and a last piece of 4468 starts at 65532. Exactly 32766 characters give one
        /// full chunk and an empty last piece.
        /// </summary>
        private static string GetEscapeDataString(string value)
        {
            var builder = new StringBuilder();
            var fullChunkCount = value.Length/ MaxUriBufferSize;
            for (int i = 0; i <= fullChunkCount; i++)
            {
                if(i< fullChunkCount)
                    builder.Append(Uri.EscapeDataString(value.Substring(MaxUriBufferSize * i, MaxUriBufferSize)));
                else
                    builder.Append(Uri.EscapeDataString(value.Substring(MaxUriBufferSize * i)));
            }

            return builder.ToString();
        }
    }
}
