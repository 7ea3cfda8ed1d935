/*
 * Collects named operation durations in a list that callers fill, and writes them all as one log
 * message in a braced block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Services.InstallationHelpers.PerformanceMeasurer
{
    public class PerformanceMeasurer : IPerformanceMeasurer
    {
        public ICollection<OperationTime> OperationsTimes { get; } = new List<OperationTime>();

        public bool LogTimes()
        {
            try
            {
                StringBuilder messageBuilder = new();
                messageBuilder.AppendLine();
                messageBuilder.AppendLine("Installation times:");
                messageBuilder.AppendLine("{");
                foreach (OperationTime timer in OperationsTimes)
                {
                    // Each line holds the name and total seconds, e.g. an entry of 1.5 seconds
                    // named Copy becomes "Copy: 1.5" with a period under any culture; an empty
                    // list logs just the braces.
                    messageBuilder.AppendLine(CultureInfo.InvariantCulture, $"\t{timer.OperationName ?? "NULL"}: {timer.OperationDuration.TotalSeconds}");
                }

                messageBuilder.AppendLine("}");
                Logger.Message(messageBuilder.ToString());

                return true;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, "Something went wrong while logging installation times.");
            }

            return false;
        }
    }
}
