/*
 * Queries WMI Win32_Processor for MaxClockSpeed and returns the lowest nonzero value across
 * processors, or 0 on any failure.
 */
using Installer.Core.Utilities.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace Installer.Core.Services.SystemHelpers.ProcessorClockChecker
{
    public class ProcessorClockChecker : IProcessorClockChecker
    {
        public UInt32 GetProcessorMaxClock()
        {
            try
            {
                var uL = new List<UInt32>();
                using var mclocksearcher = new ManagementObjectSearcher("select MaxClockSpeed from Win32_Processor");
                foreach (ManagementBaseObject? mclockobj in mclocksearcher.Get())
                    if (mclockobj != null)
                    {
                        var hz = (uint)mclockobj["MaxClockSpeed"];
                        if (hz != 0)
                            uL.Add(hz);
                    }

                // For readings of 3000 and 2800 this returns 2800. If no processor reported a
                // nonzero value, Min on the empty list throws, and the catch turns that into 0.
                return uL.Where(s => s != 0).Min();
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong getting processor max clock.");
            }

            return 0;
        }
    }
}
