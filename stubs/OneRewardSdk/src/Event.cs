// A plain stand-in of the Java side of the Galsazo reward SDK (com.galsazo.events.Event; no registry
// serves it), given to its binding by the JNI stand-in: an event of the SDK, named by its type.
using Android.Runtime;

namespace OneRewardSdk
{
    public class Event : JavaInstance
    {
        private readonly string _type;

        public Event(string type)
        {
            _type = type;
        }

        [Register("getType", "()Ljava/lang/String;", "")]
        public string GetEventType()
        {
            return _type;
        }
    }
}
