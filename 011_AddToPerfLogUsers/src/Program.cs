/*
 * Adds accounts that have local user profiles to the "Performance Log Users" local group by
 * running net.exe once for each matching profile. Main first parses the arguments to choose a
 * target: the current user's SID when there are no arguments, a given name or SID, or null for all
 * profiles. It then queries Win32_UserProfile through CIM, resolves each profile SID to an account
 * name, skips NT AUTHORITY accounts, and adds the matches. Every step is reported through
 * LogToFileAndETW, which writes to an optional log file and to an ETW provider.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.Eventing;
using System.IO;
using System.Security.Principal;
using Microsoft.Management.Infrastructure;
using System.Text;
using System.Security;

namespace AddToPerfLogUsers
{
    class Program
    {
        public enum TraceEventLevel
        {
            Always = 0,
            Critical = 1,
            Error = 2,
            Warning = 3,
            Informational = 4,
            Verbose = 5
        }
        /// <summary>
        /// An empty value turns off file logging. Only the -logfile argument sets it, and Main does
        /// so before the first log call.
        /// </summary>
        private static string LogFileName = "";
        public static void LogToFileAndETW(string msg, EventProvider etw, TraceEventLevel level)
        {
            if (LogFileName != "")
            {
                // The file is opened and closed for each message, so every line is on disk once
                // the call returns.
                using (StreamWriter w = !File.Exists(LogFileName) ? File.CreateText(LogFileName) : File.AppendText(LogFileName))
                {
                    w.WriteLine("{0} : {1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), msg);
                }
            }
            if (etw != null)
            {
                // The enum values 0–5 fit in a byte, so the checked cast cannot overflow. The
                // keyword is 0.
                etw.WriteMessageEvent(msg.ToString(), checked((byte)level), 0);
            }

        }
        static void Main(string[] args)
        {
            string addThis = null;
            if(args.Length == 0)
            {
                // This SID string is later compared with si.Value, so only the caller's own
                // profile matches.
                addThis = WindowsIdentity.GetCurrent().User.Value;
            }
            else
            {
                // Arguments are applied in order, and later ones override earlier ones. For
                // example, "alice *" leaves addThis null, so every profile is added.
                for (int i = 0; i < args.Length; i++)
                {
                    string arg = args[i];
                    if (arg == "*")
                    {
                        addThis = null;
                    }
                    else
                    if (arg == "-logfile")
                    {
                        // -logfile consumes the next argument. If it is the last argument, nothing
                        // is set. A value that is too long keeps the previous name.
                        i++;
                        if (i < args.Length)
                        {
                            if (args[i].Length < 1024)
                            {
                                LogFileName = args[i];
                            }
                            else
                            {
                                Console.WriteLine("argument length for logfilename is too long. must be less than 1024.");
                            }
                        }
                    }
                    else
                    {
                        // The target is compared exactly, case included, with either the SID
                        // string or the translated account name.
                        if (arg.Length < 128)
                        {
                            addThis = arg;
                        }
                        else
                        {
                            Console.WriteLine("argument length for username is too long. must be less than 128.");
                        }
                    }
                }
            }
            EventProvider etw = new EventProvider(Guid.Parse("{402955b8-0543-48f0-852d-c71c439bcf23}"));

            // For args {"a","x"} this builds AddToPerfLogUsers: args[] = ""a" "x" ", and the
            // string is concatenated piece by piece.
            string argList = new StringBuilder().Append("AddToPerfLogUsers: args[] = \"").ToString();
            foreach (string a in args)
            {
                argList += new StringBuilder().AppendFormat("\"{0}\" ", a).ToString();
            }
            argList += new StringBuilder().Append("\"").ToString();

            LogToFileAndETW(argList, etw, TraceEventLevel.Informational);
            LogToFileAndETW(string.Format("AddToPerfLogUsers: addthis={0}", (addThis == null) ? "(null)" : addThis), etw, TraceEventLevel.Informational);

            string wmiNS = @"root\cimv2";
            string query = "SELECT * FROM win32_userprofile";

            // Passing null as the computer name opens a session to the local machine.
            CimSession cim = CimSession.Create(null);
            foreach (CimInstance inst in cim.QueryInstances(wmiNS, "WQL", query))
            {
                SecurityIdentifier si = null;
                // A profile whose SID value cannot be parsed leaves si null and is skipped without
                // logging.
                try
                {
                    si = new SecurityIdentifier(inst.CimInstanceProperties["SID"].Value.ToString());
                }
                catch
                {
                    si = null;
                }

                if (si != null)
                {
                    try
                    {
                        // Translate throws for a SID that cannot be resolved. The catch below logs
                        // it and the loop moves on to the next profile.
                        String acctName = si.Translate(typeof(NTAccount)).Value;
                        if (!acctName.StartsWith("NT AUTHORITY"))   // ignore system accounts
                        {
                            if (addThis == null || addThis == si.Value || addThis == acctName)
                            {
                                string windowsPath = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
                                using (Process p = new Process())
                                {
                                    p.StartInfo.FileName = string.Format(@"{0}\system32\net.exe", windowsPath);
                                    // Double quotes are stripped so the account name stays a
                                    // single quoted argument to net localgroup.
                                    p.StartInfo.Arguments = string.Format("localgroup \"Performance Log Users\" \"{0}\" /add", acctName.Replace("\"", string.Empty));
                                    p.StartInfo.CreateNoWindow = true;
                                    p.Start();
                                    // Accounts are added one at a time. A nonzero exit code is
                                    // only logged and is not treated as an error.
                                    p.WaitForExit();
                                    LogToFileAndETW(string.Format("AddToPerfLogUsers: adding : an=\"{0}\", exitcode={1}", acctName, p.ExitCode), etw, TraceEventLevel.Verbose);
                                }
                            }
                            else
                            {
                                LogToFileAndETW(string.Format("AddToPerfLogUsers: skipping : an=\"{0}\"", acctName), etw, TraceEventLevel.Verbose);
                            }
                        }
                        else
                        {
                            LogToFileAndETW(string.Format("AddToPerfLogUsers: ignoring account : an={0}", acctName), etw, TraceEventLevel.Verbose);
                        }
                    }
                    catch (Exception e)
                    {
                        LogToFileAndETW(string.Format("AddToPerfLogUsers: caught_exception=[{0}]", e.Message), etw, TraceEventLevel.Error);
                    }
                }
            }
            cim.Close();
            etw.Close();
            return;
        }
    }
}
