/*
 * Runs a policy-driven pass that copies or filters local text files into the collector data
 * folder. Execute first reads a row header from the collector database into a shared field. It
 * then walks each file extractor entry in the policy, resolves the entry's search path, matches
 * files by a name pattern and skips any file over the size cap. Whole-file entries are copied
 * unchanged under the configured name. Other entries keep only lines matching a regex filter, pass
 * them through a privacy filter and hand them to writeOutputFile, which prefixes the header and
 * writes a timestamped .V8 file; source files can optionally be deleted afterwards.
 */
using AnalyzerTask;
using Intel.SUR.Common;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace TextExtractorAnalyzerTask
{
    /// <summary>
    /// The header field belongs to each instance and is reused by every V8 file written during one
    /// Execute run.
    /// </summary>
    public class TextExtractorAnalyzerTask : AnalyzerTaskBase
    {
        public const string ID = "TextExtractorAnalyzerTask";
        public const string TEXT_EXTRACTOR_PREFIX = "V8TEXTEXTRACT";
        internal static readonly string WRITE_V8_EXT = ".V8";
        internal static readonly string DATETIME_FORMAT_ATL = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// Files strictly larger than this many bytes are skipped with a warning, so a file of
        /// exactly 2,000,000 bytes is still processed.
        /// </summary>
        private long MAX_TARGET_FILE_SIZE_BYTES = 2000000;
        /// <summary>
        /// Filled from the database at the start of Execute and written as the first line of every
        /// V8 file; it stays empty if that lookup leaves it unchanged.
        /// </summary>
        private string V8Header = "";

        /// <summary>
        /// Only forwards the fixed ID, the dependency list and the optional parameter string to the
        /// base; the constructor keeps no state of its own.
        /// </summary>
        public TextExtractorAnalyzerTask(List<string> dependencies, string paramString = null) :
            base(ID, dependencies, paramString)
        {



        }

        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            // The database connection is needed only for the header, so the engine is disposed
            // before any file work begins.
            using (DBQueryEngine V8AggEngine = new DBQueryEngine())
            {
                string InputDbPath = System.IO.Path.Combine(options.CollectorDataLocation, options.IdcDatabaseFilename);
                V8AggEngine.InitDBConnection(InputDbPath, options.Logger);
                V8AggEngine.GetV8RowHeader(options.SystemGuid, ref V8Header);
            }
            base.Logger.Log(SvcLogger.LogLevel.Info, "Text Extract ATL begin");
            // Without a policy or a text extract section nothing is extracted and only an info
            // line is logged.
            if (PolicyManager.Instance.Policy != null && PolicyManager.Instance.Policy.TextExtractConfig != null)
            {
                textFileExtractorConfig myCfg = PolicyManager.Instance.Policy.TextExtractConfig;
                foreach (singleFileExtractorConfig cfg in myCfg.fileExtractList)
                {

                    // Each config entry has its own try block, so an exception stops only the
                    // remaining files of that entry and the loop moves on to the next entry.
                    try
                    {
                        string description = cfg.description;
                        string searchPath = cfg.searchPath;
                        string searchFilePatternsRe = cfg.searchPathRe;
                        string searchFileName = cfg.fileName;
                        string searchFileNameRe = cfg.fileNameRe;
                        string encoding = cfg.encoding;
                        string onMultiFinds = cfg.onMultiFinds;
                        string outputType = cfg.outputType;
                        string[] outputFilters = cfg.outputFiltering;
                        string[][] outputBlacklist = cfg.outputBlacklist;
                        string outputFileName = cfg.fileIdentifier;
                        bool deleteAfterCopy = false;
                        bool defaultToInputName = false;
                        // An absent or unparsable value leaves deleteAfterCopy false, so source
                        // files are kept by default.
                        bool.TryParse(cfg.deleteAfterCopy, out deleteAfterCopy);
                        // The literal "input", in any letter case, makes each output take the name
                        // of its matched source file; a null fileIdentifier throws here and is
                        // caught by the entry's catch block.
                        if (outputFileName.ToLower() == "input")
                        {
                            defaultToInputName = true;
                        }
                        // Partial extraction with no filters could never match a line, so the
                        // entry is skipped with a warning before any file is touched.
                        if (outputType == "partial" && (outputFilters == null || outputFilters.Length == 0))
                        {
                            base.LogAtlMessage(SvcLogger.LogLevel.Warn, SvcLogger.AtlErrorCodes.InfoFile, " Text Extract Analyzer Task:  The Text Extractor Analyzer Task  specifies partial extraction but "+
                                "no output filter strings have been specified in the policy for the TextExtractor with description: \"" + cfg.description + "\""," ", options);
                            continue;
                        }
                        string resolvedPath = ResolveEnvVarsInPath(searchPath);
                        // A missing directory yields no matches rather than an exception, and
                        // searchFileName acts as a wildcard pattern for Directory.GetFiles, e.g.
                        // "*.log".
                        string[] fileNames = Directory.Exists(resolvedPath) ? Directory.GetFiles(resolvedPath, searchFileName) : new string[0];
                        foreach (string matchingFile in fileNames)
                        {
                            // From here on searchFileName holds the concrete matched name, which
                            // is combined with resolvedPath to rebuild the full path.
                            searchFileName = System.IO.Path.GetFileName(matchingFile);

                            if (defaultToInputName)
                            {
                                outputFileName = searchFileName;
                            }
                            string[] filters = outputFilters;
                            base.Logger.Log(SvcLogger.LogLevel.Info, "Text Extractor Analyzer Task:   Trying to open " + encoding + " file: " + searchFileName + " in location " + searchPath);
                            //avoid huge files being added to V8s.
                            System.IO.FileInfo fi = new System.IO.FileInfo(System.IO.Path.Combine(resolvedPath, searchFileName));
                            if (fi.Length > MAX_TARGET_FILE_SIZE_BYTES)
                            {
                                base.LogAtlMessage(SvcLogger.LogLevel.Warn, SvcLogger.AtlErrorCodes.OperationFailed,
                                    "Text Extractor Analyzer Task: target file for extract " + System.IO.Path.Combine(resolvedPath, searchFileName) +
                                    " exeeds the max allowed file size of " + MAX_TARGET_FILE_SIZE_BYTES.ToString(), " ", options);
                                continue;
                            }
                            //ascii or utf-8
                            System.Text.Encoding enc;
                            // Only the exact string "ASCII" selects ASCII; any other or missing
                            // value is read as UTF-8.
                            if (encoding == "ASCII")
                            {
                                enc = System.Text.Encoding.ASCII;
                            }
                            else
                            {
                                enc = System.Text.Encoding.UTF8;
                            }

                            List<string> filteredLines = new List<string>(); ;
                            //must be "whole_file" or "partial"
                            if (outputType != "whole_file")
                            {
                                // Any outputType other than "whole_file" takes this filtering
                                // path. File.ReadLines streams the lines instead of loading the
                                // whole file at once.
                                IEnumerable<string> lines =
                                System.IO.File.ReadLines(System.IO.Path.Combine(resolvedPath, searchFileName), enc);
                                //if outputType is "partial", next step
                                foreach (string fileLine in lines)
                                {
                                    // Filters are tried in policy order, and the first match adds
                                    // the line and stops, so a line matching several filters
                                    // appears only once and the output keeps the source line
                                    // order.
                                    foreach (string filter in filters)
                                    {

                                        // Each filter string is compiled as a .NET regular
                                        // expression for every line; an invalid pattern throws and
                                        // ends this entry through the outer catch.
                                        Regex newreg = new Regex(filter);
                                        if (newreg.IsMatch(fileLine))
                                        {

                                            filteredLines.Add(fileLine);
                                            break;
                                        }

                                    }
                                }
                            }
                            else
                            {
                                //if "whole file" copy it directly and then continue to next file 
                                try
                                {
                                    // The file is copied unchanged to the collector folder under
                                    // outputFileName, overwriting any file of that name; no header
                                    // or .V8 extension is added.
                                    System.IO.File.Copy(System.IO.Path.Combine(resolvedPath, searchFileName)
                                        , System.IO.Path.Combine(options.CollectorDataLocation, outputFileName)
                                        , true);
                                    //delete the file if deleteAfterCopy is true
                                    if (deleteAfterCopy)
                                    {
                                        deleteFile(System.IO.Path.Combine(resolvedPath, searchFileName));
                                    }
                                }
                                catch (Exception exception)
                                {
                                    base.LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.OperationFailed,
                                        "Text Extractor Analyzer Task:  Could not copy " +
                                        System.IO.Path.Combine(options.CollectorDataLocation, outputFileName + " to " +
                                        options.CollectorDataLocation) + ". Message: " + exception.Message, " ", options);
                                }
                                // Whole-file handling ends here, so the filtering and V8 steps
                                // below apply only to the other output types.
                                continue;
                            }
                            //now if there were matches from the text search create a V8
                            if (filteredLines.Count > 0)
                            {
                                List<string> postBlacklist = new List<string>();
                                if (cfg.outputBlacklist != null)
                                {
                                    // Every filtered line is passed through the privacy filter
                                    // built from the same config, and the line count and order
                                    // stay the same.
                                    postBlacklist = runBlacklistFilter(filteredLines, cfg);
                                }
                                else
                                {
                                    postBlacklist = filteredLines;
                                }
                                //create a v8
                                string outputString = string.Join(Environment.NewLine, postBlacklist.ToArray());
                                writeOutputFile(outputFileName, outputString, options);
                                //delete the file if deleteAfterCopy is true
                                if (deleteAfterCopy)
                                {
                                    deleteFile(System.IO.Path.Combine(resolvedPath, searchFileName));
                                }
                            }
                            else if (outputType != "whole_file")
                            {
                                //because output type is partial, and count could not be greater than 0, 
                                //then the whole file was removed.  log this fact.
                                base.LogAtlMessage(SvcLogger.LogLevel.Info, SvcLogger.AtlErrorCodes.InfoFile,
                                    "Text Extractor Analyzer Task:   After filtering, text extractor ATL has zero content from file " + System.IO.Path.Combine(resolvedPath, searchFileName), " ", options);
                                //delete the file if deleteAfterCopy is true
                                if (deleteAfterCopy)
                                {
                                    deleteFile(System.IO.Path.Combine(resolvedPath, searchFileName));
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        base.Logger.Log(SvcLogger.LogLevel.Error, "Text Extraction failed: " + ex.ToString());
                        base.LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.Data,
                            "Text Extractor Analyzer Task:   Text Extraction failed: " + ex.ToString(), " ", options);
                    }

                }
                 
            }
            else
                base.Logger.Log(SvcLogger.LogLevel.Info, "TextExtractorAnalyzerTask No Policy Found for Text Extractor ATL");
            base.Logger.Log(SvcLogger.LogLevel.Info, "Text Extract ATL End");
        }
        /// <summary>
        /// Only IOException is caught and logged, so other exceptions propagate to the caller's
        /// catch block. The success message is logged whenever SafeDeleteFile returns without
        /// throwing.
        /// </summary>
        private void deleteFile(string filePath)
        {
            try
            {
                CommonHelper.SafeDeleteFile(filePath, base.Logger);
                base.Logger.Log(SvcLogger.LogLevel.Info, "TextExtractorAnalyzerTask:  Successfully deleted the file " + filePath + " .");
            }
            catch (System.IO.IOException exception)
            {
                base.Logger.Log(SvcLogger.LogLevel.Error, "TextExtractorAnalyzerTask:  Exception while attempting to delete file " + filePath + " ." + exception.ToString());
            }
        }
        /// <summary>
        /// Builds a new list holding, for each input line in order, the text returned by
        /// PrivacyFilter.FilterText, so changed and unchanged lines alike come from the filter's
        /// output.
        /// </summary>
        private List<string> runBlacklistFilter(List<string> unfilteredLines, singleFileExtractorConfig myCfg)
        {
            PrivacyFilter filter = new PrivacyFilter(myCfg);
            List<string> l = new List<string>();
            foreach (string s in unfilteredLines)
            {
                string sTmp = filter.FilterText(s);
                if (sTmp != s)
                {
                    l.Add(sTmp);
                }
                else
                {
                    l.Add(s);
                }
            }
            return l;
        }
        /// <summary>
        /// Only the ${ProgramFiles} and ${SystemDrive} tokens are replaced, and other tokens stay
        /// literal. For example, "${SystemDrive}\Logs" becomes "C:\Logs" when SystemDrive is "C:".
        /// If a variable is unset, GetEnvironmentVariable returns null and Replace removes the
        /// token.
        /// </summary>
        private string ResolveEnvVarsInPath(string searchPath)
        {
            string outPath = searchPath.Replace("${ProgramFiles}", Environment.GetEnvironmentVariable("ProgramFiles"));
            outPath = outPath.Replace("${SystemDrive}", Environment.GetEnvironmentVariable("SystemDrive"));
            base.Logger.Log(SvcLogger.LogLevel.Info, "Text extractor resolved path " + searchPath + " as " + outPath);
            return outPath;
        }

        /// <summary>
        /// Writes the filtered text as a V8 file in the collector folder, with the header line
        /// first.
        /// </summary>
        private void writeOutputFile(string outputFileName, string fileContents, AnalyzerTaskExecutionOptions options)
        {
            // The timestamp has one-second resolution and an unpadded hour, e.g. "app.log" written
            // at 9:05:07 gives "APP.LOG_<date>-9-05-07". Two writes within the same second
            // therefore share a name.
            string targetFileName = outputFileName.ToUpper() + "_" + string.Format("{0:yyyy-MM-dd-H-mm-ss}", System.DateTime.Now);
            string tempOutputFile = Path.Combine(options.CollectorDataLocation, targetFileName + WRITE_V8_EXT);
            if (File.Exists(tempOutputFile))
            {
                options.Logger.Log(SvcLogger.LogLevel.Info, "File already exists. Overwriting " );
                // The lines already written under this name keep their place ahead of the new ones.
                string[] existingLines = File.ReadAllLines(tempOutputFile);
                // The first existing line is the old header and is dropped because a fresh header
                // is written below. For example, an existing file of header, A, B plus new content
                // C becomes header, A, B, C.
                fileContents = string.Join(Environment.NewLine, existingLines, 1, existingLines.Length - 1) + Environment.NewLine + fileContents;
                try
                {
                    CommonHelper.SafeDeleteFile(tempOutputFile, options.Logger);
                }
                catch (Exception deleteFail)
                {
                    options.Logger.Log(SvcLogger.LogLevel.Error, "couldnt delete existing data file" + deleteFail.ToString());
                    // If the old file cannot be deleted, the new content is dropped rather than
                    // written over it.
                    return;
                }
            }
            try
            {
                // new UTF8Encoding() writes no byte order mark, so the header is the very first
                // text in the file.
                using (StreamWriter myOutFile = new StreamWriter(new FileStream(tempOutputFile, FileMode.OpenOrCreate, FileAccess.ReadWrite), new UTF8Encoding()))
                {
                    myOutFile.AutoFlush = true;
                    StringBuilder sb = new StringBuilder();
                    sb.Append(V8Header).Append(Environment.NewLine);
                    sb.Append(fileContents);
                    myOutFile.Write(sb);
                }
            }
            catch (Exception writeFail)
            {
                // Write failures are only logged as a warning and nothing is reported back to
                // Execute, which still deletes the source when deleteAfterCopy is set.
                base.LogAtlMessage(SvcLogger.LogLevel.Warn, SvcLogger.AtlErrorCodes.OperationFailed, writeFail.ToString(), "");
            }
           
        }
    }
}
