/*
 * Turns an exception into a crash report and keeps it as one JSON entry in the given storage. The
 * entry's name is a fixed prefix plus a new GUID, so GetCrashIds can list the entries and GetCrash
 * and DeleteCrash take those names back. Init builds the collector, makes it the static Current
 * and lets the sender configure itself against it. The setters return the collector, so calls can
 * be chained. Failures while writing or reading go to InternalExceptionOccured instead of the
 * caller.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Core.Crashes
{
    /// <summary>
    /// Stores each collected crash as one report in the platform storage, where the sender finds it
    /// (by id) on a later start. Init makes the collector Current and configures its sender.
    /// </summary>
    public class CrashCollector
    {
        /// <summary>
        /// GetCrashIds matches names by this prefix followed by a wildcard.
        /// </summary>
        private const string CrashFilePrefix = "crash-";

        private readonly IPlatformStorage _storage;
        private readonly IPlatformInfoWriter _platformInfoWriter;
        /// <summary>
        /// Default writer; SetExceptionWriter can replace it with a subclass that formats stack
        /// traces differently.
        /// </summary>
        private ExceptionWriter _exceptionWriter = new ExceptionWriter();
        private Func<Exception, string> _descriptionLoader;
        private string _userId;
        private string _contact;

        public event Action<Exception> InternalExceptionOccured;

        private CrashCollector(IPlatformStorage storage, IPlatformInfoWriter platformInfoWriter, ICrashSender sender)
        {
            _storage = storage;
            _platformInfoWriter = platformInfoWriter;
            // Configure runs inside the constructor, before Init sets Current, so at that point
            // Current still refers to any earlier collector; Sender becomes whatever Configure
            // returns.
            Sender = sender.Configure(this);
        }

        public static CrashCollector Current { get; private set; }

        public ICrashSender Sender { get; private set; }

        public static CrashCollector Init(IPlatformStorage storage, IPlatformInfoWriter platformInfoWriter, ICrashSender sender)
        {
            // Each call replaces Current with a new collector.
            Current = new CrashCollector(storage, platformInfoWriter, sender);
            return Current;
        }

        public CrashCollector SetExceptionWriter(ExceptionWriter exceptionWriter)
        {
            _exceptionWriter = exceptionWriter;
            return this;
        }

        public CrashCollector SetDescriptionLoader(Func<Exception, string> descriptionLoader)
        {
            _descriptionLoader = descriptionLoader;
            return this;
        }

        public CrashCollector SetContactInfo(string userId, string contact)
        {
            _userId = userId;
            _contact = contact;
            return this;
        }

        /// <summary>
        /// Failures while storing are reported through InternalExceptionOccured, never thrown.
        /// </summary>
        public void Collect(Exception exception)
        {
            try
            {
                var platformInfo = new StringWriter();
                _platformInfoWriter.Write(platformInfo);
                // Description is null when no loader was set; user id and contact stay null until
                // SetContactInfo runs.
                var crash = new Crash
                {
                    PlatformInfo = platformInfo.ToString(),
                    StackTrace = _exceptionWriter.Write(exception),
                    Description = _descriptionLoader != null ? _descriptionLoader(exception) : null,
                    UserId = _userId,
                    Contact = _contact,
                };
                // A new GUID in "N" form (32 hex digits, no dashes) gives each report its own
                // name, so one report does not overwrite another.
                using (var writer = new StreamWriter(_storage.OpenWrite(CrashFilePrefix + Guid.NewGuid().ToString("N"))))
                {
                    writer.Write(JsonConvert.SerializeObject(crash));
                }
            }
            catch (Exception e)
            {
                OnInternalException(e);
            }
        }

        public string[] GetCrashIds()
        {
            return _storage.GetFileNames(CrashFilePrefix + "*").ToArray();
        }

        /// <summary>
        /// Null for a missing or unreadable report.
        /// </summary>
        public Crash GetCrash(string crashId)
        {
            try
            {
                // A missing report returns null without raising InternalExceptionOccured; only
                // read or parse failures raise it.
                if (!_storage.Exists(crashId))
                {
                    return null;
                }
                using (var reader = new StreamReader(_storage.OpenRead(crashId)))
                {
                    return JsonConvert.DeserializeObject<Crash>(reader.ReadToEnd());
                }
            }
            catch (Exception e)
            {
                OnInternalException(e);
                return null;
            }
        }

        public void DeleteCrash(string crashId)
        {
            _storage.Delete(crashId);
        }

        private void OnInternalException(Exception e)
        {
            // The delegate is copied first, so a handler removed on another thread cannot leave a
            // null to invoke between the check and the call.
            var handler = InternalExceptionOccured;
            if (handler != null)
            {
                handler(e);
            }
        }
    }
}
