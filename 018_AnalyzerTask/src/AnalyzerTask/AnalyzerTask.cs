/*
 * Stores the data directory path given to the constructor in a public field and does nothing else.
 */
using Intel.SUR.Common;

namespace AnalyzerTask
{
    public class AnalyzerTask
    {
        public string DataDirectory;

        /// <summary>
        /// AnalyzerTask constructor method.
		/// <param name="datapath">
		/// The directory where the collection .dat files have 
		/// been written to.
		/// </param>
        /// </summary>
        public AnalyzerTask(string datapath)
        {
            DataDirectory = datapath;
        }
    }
}
