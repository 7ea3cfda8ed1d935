/*
 * Parses optional "-logfile" and "-delay" arguments, waits if asked, then looks up running
 * processes under two fixed names and kills each one whose executable's version metadata contains
 * the token. The settings are static fields that Main fills before its first log call, so the log
 * file path is already known when logging starts. Each step goes through LogToFileAndETW. Metadata
 * and kill failures are caught per process, so one failure does not stop the rest.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.Diagnostics.Eventing;

// Notes:
// Finds the gaming processes by name and kills those whose file metadata contains the expected token

namespace CloseEnduranceGamingProcess
{
    class Program
    {
        /// <summary>
        /// Shared provider for every log message; metadata errors are written here directly and
        /// never reach the log file.
        /// </summary>
        static EventProvider ETW = new EventProvider(new Guid("{402955b8-0543-48f0-852d-c71c439bcf23}"));
        /// <summary>
        /// Empty means no file logging; only "-logfile" changes it.
        /// </summary>
        static String LogFileName = "";
        /// <summary>
        /// Matched case-insensitively as a substring of the company name, file description or
        /// product name.
        /// </summary>
        static String MetadataToken = "Intel";
        /// <summary>
        /// Seconds to wait before doing any work.
        /// </summary>
        static int Delay = 0;

        // Logging
        public static void LogToFileAndETW(String msg)
        {
            if (LogFileName != "")
            {
                // The file is opened and closed for every message, so it is not held between
                // calls.
                using (StreamWriter w = File.Exists(LogFileName) ? File.AppendText(LogFileName) : File.CreateText(LogFileName))
                {
                    w.WriteLine(String.Format("{0} : {1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), msg));
                }
            }
            if (ETW != null)
            {
                ETW.WriteMessageEvent(msg.ToString());
            }
        }

        // Process Metadata Check
        static Boolean DoesProcessMetadataHaveToken(Process p, string metadataToken)
        {
            try
            {
                // Reading MainModule can throw, for example for a process that has exited or
                // cannot be inspected; the catch below then turns that into a "no match" result.
                FileVersionInfo process_properties = FileVersionInfo.GetVersionInfo(p.MainModule.FileName);
                string processMetadata = metadataToken.ToLowerInvariant();

                // Null fields are skipped rather than failing the match, and any one of the three
                // fields containing the lowered token is enough.
                if ((process_properties.CompanyName != null && process_properties.CompanyName.ToLowerInvariant().Contains(processMetadata)) ||
                    (process_properties.FileDescription != null && process_properties.FileDescription.ToLowerInvariant().Contains(processMetadata)) ||
                    (process_properties.ProductName != null && process_properties.ProductName.ToLowerInvariant().Contains(processMetadata)))
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                ETW.WriteMessageEvent(string.Format("Error accessing process metadata for {0}: {1}", p.Id, e.Message));
            }

            return false;
        }

        // Main
        static void Main(string[] args)
        {
            // Parameters
            if (args.Length > 0)
            {
                for (int i = 0; i < args.Length; ++i)
                {
                    // A flag consumes the next argument as its value; if the flag is last, the
                    // loop just ends. Unknown arguments are ignored, and a repeated flag overrides
                    // the earlier one.
                    if (args[i] == "-logfile")
                    {
                        ++i;
                        if (i < args.Length)
                        {
                            LogFileName = args[i];
                        }
                    }
                    else if (args[i] == "-delay")
                    {
                        ++i;
                        if (i < args.Length)
                        {
                            // TryParse writes 0 on failure, so an unparsable value turns the delay
                            // off even if an earlier "-delay" set it.
                            int.TryParse(args[i], out Delay);
                        }
                    }
                }
            }

            // Delay
            if (Delay > 0)
            {
                // Seconds to milliseconds, e.g. "-delay 5" sleeps 5000 ms.
                Thread.Sleep(Delay * 1000);
            }

            // Log
            LogToFileAndETW(String.Format("CloseEnduranceGamingProcess : ENTER"));

            // Get candidate EGP processes
            Process[] processes = Process.GetProcessesByName("EnduranceGamingProcess");
            // Yields an empty array when no process has this name, so the loop does nothing.
            foreach (Process process in processes)
            {
                // Verify the process file metadata contains the expected token
                if (DoesProcessMetadataHaveToken(process, MetadataToken))
                {
                    LogToFileAndETW(String.Format("CloseEnduranceGamingProcess : attempting to kill {0}", process.Id));

                    // Kill gaming process
                    try
                    {
                        // Kill can throw if the process has already exited or access is denied;
                        // the catch logs it and the loop continues.
                        process.Kill();
                    }
                    catch (Exception e)
                    {
                        LogToFileAndETW(String.Format("CloseEnduranceGamingProcess : exception during kill/EGP : {0}", e.Message));
                    }
                }
                else
                {
                    // Also reached when the metadata could not be read, since that path returns
                    // false.
                    LogToFileAndETW(String.Format("CloseEnduranceGamingProcess : {0} does not have matching metadata", process.Id));
                }

            }

            // Get candidate EGP-UR processes
            Process[] processesUR = Process.GetProcessesByName("EnduranceGamingProcess-UR");
            // Same check-and-kill steps for the second name; the "EGP-UR" tag in the error message
            // shows which loop failed.
            foreach (Process process in processesUR)
            {
                // Verify the process file metadata contains the expected token
                if (DoesProcessMetadataHaveToken(process, MetadataToken))
                {
                    LogToFileAndETW(String.Format("CloseEnduranceGamingProcess : attempting to kill {0}", process.Id));

                    // Kill gaming process
                    try
                    {
                        process.Kill();
                    }
                    catch (Exception e)
                    {
                        LogToFileAndETW(String.Format("CloseEnduranceGamingProcess : exception during kill/EGP-UR : {0}", e.Message));
                    }
                }
                else
                {
                    LogToFileAndETW(String.Format("CloseEnduranceGamingProcess : {0} does not have matching metadata", process.Id));
                }
            }

            // Log
            LogToFileAndETW(String.Format("CloseEnduranceGamingProcess : EXIT"));
        }
    }
}
