/*
 * Pumps driver events for one ThunderboltDriverProxy and raises a .NET event for each event type.
 * ThreadProc is meant to run on its own thread. It acquires an events queue id, then loops: it
 * blocks on WaitAndRetrieveDriverEvent and invokes the matching handler synchronously on that
 * thread. StopThreadProc releases the queue, clears the running flag and waits on a manual-reset
 * event. ThreadProc sets that event on every exit path once the loop has started.
 */
using System;
using System.Threading;

namespace ThunderboltUwdProxy
{
    /// <summary>
    /// Wraps the full converted event, so handlers can read its type and whichever topology,
    /// end-point, inter-domain or firmware parts are filled.
    /// </summary>
    public class DriverEventArgs : EventArgs
    {
        public DriverEventData data;

        public DriverEventArgs(DriverEventData eventData)
        {
            data = eventData;
        }
    }

    public class DriverEventsDispatcher
    {
        public event EventHandler<DriverEventArgs> OnTopologyChanged;
        public event EventHandler<DriverEventArgs> OnDeviceConnected;
        public event EventHandler<DriverEventArgs> OnApproveDeviceRequired;
        public event EventHandler<DriverEventArgs> OnDeviceDisconncted;
        public event EventHandler<DriverEventArgs> OnDeviceTunneled;
        public event EventHandler<DriverEventArgs> OnInterDomainConnected;
        public event EventHandler<DriverEventArgs> OnInterDomainDisconnected;
        public event EventHandler<DriverEventArgs> OnFirmwareUpdateComplete;
        public event EventHandler<DriverEventArgs> OnDeviceSecurityLevelMismatch;
        public event EventHandler<DriverEventArgs> OnDeviceSL2ChallengeFailed;

        ThunderboltDriverProxy m_proxy;
        bool m_running;
        /// <summary>
        /// Queue id filled by AcquireEventsQueue. It is passed back on every retrieve and on
        /// release.
        /// </summary>
        uint m_uniqueId;
        /// <summary>
        /// Starts signaled, so StopThreadProc returns at once if ThreadProc never got past
        /// acquiring the queue. It is reset only while the loop runs.
        /// </summary>
        EventWaitHandle m_threadProcDoneEvent = new EventWaitHandle(true, EventResetMode.ManualReset);

        public DriverEventsDispatcher(ThunderboltDriverProxy proxy)
        {
            m_proxy = proxy;
        }

        public bool ThreadProc()
        {
            // On failure this returns false before the done event is reset, so the event stays
            // signaled.
            if (!m_proxy.AcquireEventsQueue(ref m_uniqueId))
            {
                return false;
            }

            m_running = true;
            m_threadProcDoneEvent.Reset();

            while (m_running)
            {
                try
                {
                    DriverEventData eventData = m_proxy.WaitAndRetrieveDriverEvent(m_uniqueId);

                    // A null event ends the pump with false. The done event is signaled first so
                    // StopThreadProc is not left waiting.
                    if (eventData == null)
                    {
                        m_threadProcDoneEvent.Set();
                        return false;
                    }

                    // Handlers run on this thread, so a slow handler delays retrieval of the next
                    // event. Unknown and unlisted types are dropped.
                    switch (eventData.type.Value)
                    {
                        case DriverEventType.TopologyChanged:
                            OnTopologyChanged?.Invoke(this, new DriverEventArgs(eventData));
                            break;
                        case DriverEventType.DeviceConnected:
                            OnDeviceConnected?.Invoke(this, new DriverEventArgs(eventData));
                            break;
                        case DriverEventType.ApproveDeviceRequired:
                            OnApproveDeviceRequired?.Invoke(this, new DriverEventArgs(eventData));
                            break;
                        case DriverEventType.DeviceDisconncted:
                            OnDeviceDisconncted?.Invoke(this, new DriverEventArgs(eventData));
                            break;
                        case DriverEventType.DeviceTunneled:
                            OnDeviceTunneled?.Invoke(this, new DriverEventArgs(eventData));
                            break;
                        case DriverEventType.InterDomainConnected:
                            OnInterDomainConnected?.Invoke(this, new DriverEventArgs(eventData));
                            break;
                        case DriverEventType.InterDomainDisconnected:
                            OnInterDomainDisconnected?.Invoke(this, new DriverEventArgs(eventData));
                            break;
                        case DriverEventType.FirmwareUpdateComplete:
                            OnFirmwareUpdateComplete?.Invoke(this, new DriverEventArgs(eventData));
                            break;
                        case DriverEventType.DeviceSecurityLevelMismatch:
                            OnDeviceSecurityLevelMismatch?.Invoke(this, new DriverEventArgs(eventData));
                            break;
                        case DriverEventType.DeviceSL2ChallengeFailed:
                            OnDeviceSL2ChallengeFailed?.Invoke(this, new DriverEventArgs(eventData));
                            break;
                        case DriverEventType.Unknown:
                        default:
                            break;

                    }
                }
                catch
                {
                    m_threadProcDoneEvent.Set();
                    return false;
                }
            }

            m_threadProcDoneEvent.Set();
            return true;
        }

        public void StopThreadProc()
        {
            // WaitOne has no timeout, so this blocks until ThreadProc leaves its loop. Calling it
            // from an event handler would wait forever, because handlers run inside that loop
            // before the done event is set.
            m_proxy.ReleaseEventsQueue(m_uniqueId);
            m_running = false;
            m_threadProcDoneEvent.WaitOne();
        }
    }
}
