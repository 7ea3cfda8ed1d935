/*
 * Pairs an SP_DRVINFO_DETAIL_DATA struct with the DriverInfoData it details, and decodes the
 * struct on demand in the same style: strings come from pinned fixed char buffers up to the first
 * null, and InfDate comes from the two FILETIME halves. The constructor reads every property once
 * and discards the values. Because InfDate has no guard, a struct whose date cannot be converted
 * makes construction throw, rather than a later read.
 */
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DeviceManagerApi;
using System;

namespace Installer.Core.Services.Readers.DriversReader
{
    public class DriverInfoDetailData
    {
        public DriverInfoData DriverInfoData;
        public PInvoke.SetupApi.SP_DRVINFO_DETAIL_DATA DriverInfoDetailDataStruct;

        public DriverInfoDetailData(
            DriverInfoData driverInfoData,
            PInvoke.SetupApi.SP_DRVINFO_DETAIL_DATA driverInfoDetailData)
        {
            DriverInfoData = driverInfoData;
            DriverInfoDetailDataStruct = driverInfoDetailData;

            // Each value is read and thrown away; the only effect is that any decoding exception
            // is raised here, in the constructor.
            var f1 = InfDate;
            var f2 = SectionName;
            var f3 = InfFileName;
            var f4 = DriverDescription;
            var f5 = HardwareIds;
        }

        public DateOnly InfDate
        {
            get
            {
                var high = (long)DriverInfoDetailDataStruct.InfDate.dwHighDateTime;
                var low = (long)DriverInfoDetailDataStruct.InfDate.dwLowDateTime;

                // Unlike DriverDate, there is no range check or catch here: a negative or
                // too-large tick count makes FromFileTimeUtc throw ArgumentOutOfRangeException to
                // the caller.
                var fileTime = (high << 32) + low; // DateTime.FromFileTimeUtc - 100-nanosecond intervals

                return DateOnly.FromDateTime(DateTime.FromFileTimeUtc(fileTime));
            }
        }

        public string SectionName
        {
            get
            {
                var result = string.Empty;

                unsafe
                {
                    fixed (char* c = &DriverInfoDetailDataStruct.SectionName.FixedElementField)
                    {
                        result = new string(c);
                    }
                }

                return result;
            }
        }

        public string InfFileName
        {
            get
            {
                var result = string.Empty;

                unsafe
                {
                    fixed (char* c = &DriverInfoDetailDataStruct.InfFileName.FixedElementField)
                    {
                        result = new string(c);
                    }
                }

                return result;
            }
        }

        public string DriverDescription
        {
            get
            {
                var result = string.Empty;

                unsafe
                {
                    fixed (char* c = &DriverInfoDetailDataStruct.DrvDescription.FixedElementField)
                    {
                        result = new string(c);
                    }
                }

                return result;
            }
        }

        public string HardwareIds
        {
            get
            {
                var result = string.Empty;

                unsafe
                {
                    // The copy ends at the first null char in the buffer, so the result holds only
                    // the text up to that terminator.
                    fixed (char* c = &DriverInfoDetailDataStruct.HardwareID.FixedElementField)
                    {
                        result = new string(c);
                    }
                }

                return result;
            }
        }
    }
}
