// Stand-in for System.Diagnostics.Eventing.EventProvider (Event Tracing for Windows).
// ETW is not available on Linux and no served package has it there; this plain stand-in
// writes each event as one line to standard error: provider id, level, message.
using System;

namespace System.Diagnostics.Eventing
{
    public class EventProvider
    {
        private readonly Guid providerGuid;
        private bool closed;

        public EventProvider(Guid providerGuid)
        {
            this.providerGuid = providerGuid;
        }

        public bool WriteMessageEvent(string eventMessage)
        {
            return WriteMessageEvent(eventMessage, 0, 0);
        }

        public bool WriteMessageEvent(string eventMessage, byte eventLevel, long eventKeywords)
        {
            if (closed)
            {
                return false;
            }
            Console.Error.WriteLine("ETW {0} level {1}: {2}", providerGuid, eventLevel, eventMessage);
            return true;
        }

        public void Close()
        {
            closed = true;
        }
    }
}
