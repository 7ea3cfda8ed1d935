/*
 * Lists component kinds. Audio starts at 1, so BIOS is 2 and OtherDownloads is 13; three members
 * carry Description attributes with display text.
 */
using System.ComponentModel;

namespace DSAClientCommon.Models.Enums
{
    public enum ComponentType
    {
        Audio = 1,
        BIOS,
        Bluetooth,
        Chipset,
        Graphics,
        Infrared,
        LAN,
        ME,
        [Description("RAID/Storage")] RAID,
        USB,
        Wireless,
        [Description("Other Drivers")] OtherDrivers,
        [Description("Other Downloads")] OtherDownloads
    }
}
