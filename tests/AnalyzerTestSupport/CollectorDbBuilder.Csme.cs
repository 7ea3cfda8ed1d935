/*
 * The CSME firmware inputs that 010 CSMEAnalyzerTask reads, all at one measurement time: the six
 * status registers FWSTS1-6 and the SVN (ULL), the version and the OEM key hashes (STRING).
 */
using System;

namespace AnalyzerTestSupport
{
    public partial class CollectorDbBuilder
    {
        public const string CsmeLibrary = "VPRO";

        public CollectorDbBuilder AddCsme(int sessionId, DateTime localTime, long[] fwsts, long svn, string version,
            string oemKeyHash1 = "", string oemKeyHash1Hw = "", string oemKeyHash2 = "", string oemKeyHash2Hw = "")
        {
            for (int i = 0; i < fwsts.Length; i++)
            {
                AddUll(sessionId, CsmeLibrary, "FW:VPRO:ME:FWSTS" + (i + 1) + "::", localTime, fwsts[i]);
            }
            AddUll(sessionId, CsmeLibrary, "FW:VPRO:ME:SVN::", localTime, svn);
            AddString(sessionId, CsmeLibrary, "FW:VPRO:ME:VERSION::", localTime, version);
            AddString(sessionId, CsmeLibrary, "FW:VPRO:ME:OEMKH1::", localTime, oemKeyHash1);
            AddString(sessionId, CsmeLibrary, "FW:VPRO:ME:OEMKH1_HW::", localTime, oemKeyHash1Hw);
            AddString(sessionId, CsmeLibrary, "FW:VPRO:ME:OEMKH2::", localTime, oemKeyHash2);
            return AddString(sessionId, CsmeLibrary, "FW:VPRO:ME:OEMKH2_HW::", localTime, oemKeyHash2Hw);
        }
    }
}
