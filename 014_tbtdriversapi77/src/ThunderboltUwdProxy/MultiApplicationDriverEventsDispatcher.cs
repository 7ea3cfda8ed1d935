/*
 * Pumps multi-application driver notifications for an IDriverApiProxy and raises an event for each
 * notification kind, passing only the device or local unique id. ThreadProc connects to the event
 * queue, then loops on WaitForMultiApplicationEvent and calls handlers synchronously on its own
 * thread. Setup problems and an unexpected empty event are thrown as
 * MutliApplicationDriverEventsException. StopThreadProc clears the running flag, disconnects, and
 * waits with a timeout on a manual-reset event that ThreadProc sets as it stops. Dispose calls
 * StopThreadProc with one second.
 */
using System;
using System.Threading;
using tbt_drivers_api;

namespace ThunderboltUwdProxy
{
    public class MultiApplicationDriverEndPointEventArgs : EventArgs
    {
        public UniqueId uniqueId;

        public MultiApplicationDriverEndPointEventArgs(UniqueId uid)
        {
            uniqueId = uid;
        }
    }

    public class MultiApplicationDriverInterDomainEventArgs : EventArgs
    {
        public UniqueId localUniqueId;

        public MultiApplicationDriverInterDomainEventArgs(UniqueId uid)
        {
            localUniqueId = uid;
        }
    }

    /// <summary>
    /// Carries a code saying why the pump could not start or stopped unexpectedly. The constructor
    /// is internal, so only this assembly creates it.
    /// </summary>
    public class MutliApplicationDriverEventsException : Exception
    {
        /// <summary>
        /// UNINITIALIZED_PROXY is fixed at 0, and the rest follow as 1, 2 and 3.
        /// </summary>
        public enum EventCode
        {
            UNINITIALIZED_PROXY = 0,
            FAILED_TO_CONNECT_TO_QUEUE,
            GOT_EMPTY_EVENT_FROM_DRIVER,
            THREAD_PROC_ALREADY_RUNNING
        }

        public EventCode Code
        {
            get;
        }

        internal MutliApplicationDriverEventsException(EventCode code)
        {
            Code = code;
        }
    }

    public class MultiApplicationDriverEventsDispatcher : IDisposable
    {
        public event EventHandler OnDriverAboutToRemove;
        public event EventHandler<MultiApplicationDriverEndPointEventArgs> OnDeviceConnected;
        public event EventHandler<MultiApplicationDriverEndPointEventArgs> OnApproveDeviceRequired;
        public event EventHandler<MultiApplicationDriverEndPointEventArgs> OnDeviceDisconncted;
        public event EventHandler<MultiApplicationDriverEndPointEventArgs> OnDeviceTunneled;
        public event EventHandler<MultiApplicationDriverEndPointEventArgs> OnDeviceSecurityLevelMismatch;
        public event EventHandler<MultiApplicationDriverEndPointEventArgs> OnDeviceSL2ChallengeFailed;
        public event EventHandler<MultiApplicationDriverInterDomainEventArgs> OnInterDomainConnected;
        public event EventHandler<MultiApplicationDriverInterDomainEventArgs> OnInterDomainDisconnected;

        IDriverApiProxy m_proxy;
        bool m_running;
        /// <summary>
        /// Connection id set by ConnectMultiApplicationEvent. It is used for each wait and for
        /// disconnecting, and StopThreadProc resets it to 0.
        /// </summary>
        ulong m_uniqueId;
        /// <summary>
        /// Starts signaled, so a stop before any run does not wait out the timeout.
        /// </summary>
        EventWaitHandle m_threadProcDoneEvent = new EventWaitHandle(true, EventResetMode.ManualReset);

        public MultiApplicationDriverEventsDispatcher(IDriverApiProxy proxy)
        {
            m_proxy = proxy;
        }

        public bool ThreadProc()
        {
            if (m_proxy == null)
            {
                throw new MutliApplicationDriverEventsException(MutliApplicationDriverEventsException.EventCode.UNINITIALIZED_PROXY);
            }

            // Guards against a second concurrent pump. The flag is cleared when the loop ends
            // normally, on driver removal, and on an empty event, so a stopped dispatcher can be
            // started again.
            if (m_running)
            {
                throw new MutliApplicationDriverEventsException(MutliApplicationDriverEventsException.EventCode.THREAD_PROC_ALREADY_RUNNING);
            }

            // A failure to connect throws instead of returning false. It leaves m_running false
            // and the done event signaled.
            if (!m_proxy.ConnectMultiApplicationEvent(ref m_uniqueId))
            {
                throw new MutliApplicationDriverEventsException(MutliApplicationDriverEventsException.EventCode.FAILED_TO_CONNECT_TO_QUEUE);
            }

            m_running = true;
            m_threadProcDoneEvent.Reset();

            while (m_running)
            {
                DriverMultiApplicationEventData eventData = m_proxy.WaitForMultiApplicationEvent(m_uniqueId);

                // A null event after a stop request is expected and simply ends the loop through
                // the check below. A null event while still running clears the flag and throws
                // GOT_EMPTY_EVENT_FROM_DRIVER. The done event is already set, so StopThreadProc
                // does not wait.
                if (eventData == null)
                {
                    m_threadProcDoneEvent.Set();

                    if (m_running)
                    {
                        m_running = false;
                        throw new MutliApplicationDriverEventsException(MutliApplicationDriverEventsException.EventCode.GOT_EMPTY_EVENT_FROM_DRIVER);
                    }
                }

                // Also drops a real event returned after the flag was cleared, so it raises no
                // handler.
                if (!m_running)
                {
                    break;
                }

                switch (eventData.eventId)
                {
                    // Driver removal ends the pump: the handler runs first, then the loop stops
                    // and returns false. The connection id stays set, so a later StopThreadProc
                    // can still disconnect it.
                    case DriverMultiApplicationEventId.DriverAboutToRemove:
                        OnDriverAboutToRemove?.Invoke(this, new EventArgs());
                        m_running = false;
                        m_threadProcDoneEvent.Set();
                        return false;
                    case DriverMultiApplicationEventId.DeviceConnected:
                        OnDeviceConnected?.Invoke(this, new MultiApplicationDriverEndPointEventArgs(eventData.endPointInfo.uniqueId));
                        break;
                    case DriverMultiApplicationEventId.ApproveDeviceRequired:
                        OnApproveDeviceRequired?.Invoke(this, new MultiApplicationDriverEndPointEventArgs(eventData.endPointInfo.uniqueId));
                        break;
                    case DriverMultiApplicationEventId.DeviceDisconncted:
                        OnDeviceDisconncted?.Invoke(this, new MultiApplicationDriverEndPointEventArgs(eventData.endPointInfo.uniqueId));
                        break;
                    case DriverMultiApplicationEventId.DeviceTunneled:
                        OnDeviceTunneled?.Invoke(this, new MultiApplicationDriverEndPointEventArgs(eventData.endPointInfo.uniqueId));
                        break;
                    case DriverMultiApplicationEventId.DeviceSecurityLevelMismatch:
                        OnDeviceSecurityLevelMismatch?.Invoke(this, new MultiApplicationDriverEndPointEventArgs(eventData.endPointInfo.uniqueId));
                        break;
                    case DriverMultiApplicationEventId.DeviceSL2ChallengeFailed:
                        OnDeviceSL2ChallengeFailed?.Invoke(this, new MultiApplicationDriverEndPointEventArgs(eventData.endPointInfo.uniqueId));
                        break;
                    case DriverMultiApplicationEventId.InterDomainConnected:
                        OnInterDomainConnected?.Invoke(this, new MultiApplicationDriverInterDomainEventArgs(eventData.interDomainInfo.localUniqueId));
                        break;
                    case DriverMultiApplicationEventId.InterDomainDisconnected:
                        OnInterDomainDisconnected?.Invoke(this, new MultiApplicationDriverInterDomainEventArgs(eventData.interDomainInfo.localUniqueId));
                        break;
                    default:
                        break;

                }
            }

            m_threadProcDoneEvent.Set();
            return true;
        }

        /// <summary>
        /// The flag is cleared before disconnecting, so an empty event returned by the ending wait
        /// is treated as a stop rather than an error. Returns whether ThreadProc finished within
        /// the timeout, and resets the id to 0 either way.
        /// </summary>
        public bool StopThreadProc(int millisecondsTimeout)
        {
            m_running = false;
            m_proxy.DisconnectMultiApplicationEvent(m_uniqueId);
            bool returnVal = m_threadProcDoneEvent.WaitOne(millisecondsTimeout);
            m_uniqueId = 0;

            return returnVal;
        }

        public void Dispose()
        {
            StopThreadProc(1000); // Anyway there's not much we can do if failed to exit.
        }
    }
}
