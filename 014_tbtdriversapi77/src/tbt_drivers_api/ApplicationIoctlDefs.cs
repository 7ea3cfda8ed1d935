/*
 * Keeps every driver control code as a static readonly field built once from a function index and
 * an access class picked by the TbtIoctlCode subclass used (Any, Read or Write). The indices run
 * from 0 to 29 with no gaps or repeats, so each field yields a different code. The proxies pass
 * these fields wherever an IoctlCode is expected, as GetApiVersion does with ReadIoctl.
 */
namespace tbt_drivers_api
{
    /// <summary>
    /// The control codes of the driver calls, all in one place: device type TBT_FILE_DEVICE, function
    /// TBT_IOCTL_BASE + index, METHOD_BUFFERED (see TbtIoctlCode). Queries need read access, calls that change
    /// the controller need write access, the event and queue calls any access.
    /// </summary>
    public static class ApplicationIoctlDefs
    {
        /// <summary>
        /// Index 0 with any access, so the version can be asked for on a handle opened without read
        /// or write rights.
        /// </summary>
        public static readonly TbtIoctlCode IOCTL_GET_API_VERSION = new TbtIoctlCodeAny(0);
        public static readonly TbtIoctlCode IOCTL_GET_DEVICE_INFO = new TbtIoctlCodeRead(1);
        public static readonly TbtIoctlCode IOCTL_GET_TOPOLOGY_INFO = new TbtIoctlCodeRead(2);
        public static readonly TbtIoctlCode IOCTL_SNAPSHOT = new TbtIoctlCodeWrite(3);
        public static readonly TbtIoctlCode IOCTL_POWER_CYCLE = new TbtIoctlCodeWrite(4);
        public static readonly TbtIoctlCode IOCTL_READ_NVM = new TbtIoctlCodeRead(5);
        public static readonly TbtIoctlCode IOCTL_READ_NVM_DROM = new TbtIoctlCodeRead(6);
        public static readonly TbtIoctlCode IOCTL_GET_ROUTER_NVM_VERSION = new TbtIoctlCodeRead(7);
        public static readonly TbtIoctlCode IOCTL_READ_I2C = new TbtIoctlCodeRead(8);
        public static readonly TbtIoctlCode IOCTL_WRITE_I2C = new TbtIoctlCodeWrite(9);
        public static readonly TbtIoctlCode IOCTL_ACQUIRE_EVENTS_QUEUE = new TbtIoctlCodeAny(10);
        public static readonly TbtIoctlCode IOCTL_RELEASE_EVENTS_QUEUE = new TbtIoctlCodeAny(11);
        public static readonly TbtIoctlCode IOCTL_WAIT_FOR_FILTER_NOTIFICATION = new TbtIoctlCodeAny(12);
        public static readonly TbtIoctlCode IOCTL_RETRIEVE_EVENT_DATA = new TbtIoctlCodeAny(13);
        public static readonly TbtIoctlCode IOCTL_APPROVE_PCI_DEVICE_CONNECTION = new TbtIoctlCodeWrite(14);
        public static readonly TbtIoctlCode IOCTL_REMOVE_APPROVED_CONNECTION = new TbtIoctlCodeWrite(15);
        public static readonly TbtIoctlCode IOCTL_GET_APPROVED_CONNECTIONS_LIST = new TbtIoctlCodeRead(16);
        public static readonly TbtIoctlCode IOCTL_UPDATE_FIRMWARE = new TbtIoctlCodeWrite(17);
        public static readonly TbtIoctlCode IOCTL_QUERY_UPDATE_FIRMWARE_STATUS = new TbtIoctlCodeRead(18);
        public static readonly TbtIoctlCode IOCTL_WRITE_ENDPOINT_NVM = new TbtIoctlCodeWrite(19);
        public static readonly TbtIoctlCode IOCTL_AUTH_ENDPOINT_NVM = new TbtIoctlCodeWrite(20);
        public static readonly TbtIoctlCode IOCTL_GET_CONTROL_DEVICE_SYMBOLIC_LINK = new TbtIoctlCodeRead(21);
        public static readonly TbtIoctlCode IOCTL_RTD3_CONTROL = new TbtIoctlCodeWrite(22);
        public static readonly TbtIoctlCode IOCTL_APPLICATION_CONNECT = new TbtIoctlCodeAny(23);
        public static readonly TbtIoctlCode IOCTL_APPLICATION_DISCONNECT = new TbtIoctlCodeAny(24);
        public static readonly TbtIoctlCode IOCTL_APPLICATION_GET_EVENT = new TbtIoctlCodeAny(25);
        public static readonly TbtIoctlCode IOCTL_INTER_DOMAIN_CONNECTION_CONTROL = new TbtIoctlCodeWrite(26);
        public static readonly TbtIoctlCode IOCTL_READ_RETIMER_SIDEBAND_REG = new TbtIoctlCodeRead(27);
        public static readonly TbtIoctlCode IOCTL_WRITE_RETIMER_SIDEBAND_REG = new TbtIoctlCodeWrite(28);
        /// <summary>
        /// 29 is the highest index; a new code takes the next free one, since two fields with the
        /// same index and access class would build the same code.
        /// </summary>
        public static readonly TbtIoctlCode IOCTL_TOGGLE_HPD_FOR_RETIMER = new TbtIoctlCodeWrite(29);
    }
}
