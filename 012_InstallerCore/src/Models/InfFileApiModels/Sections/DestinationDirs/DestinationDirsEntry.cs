/*
 * Turns one DestinationDirs directive into a target directory. The key is the file list name, the
 * first value is a numeric directory id, and any further values form a subdirectory path.
 * Directory resolves the id to a base folder through ConvertDirIdToDirectoryInfo, joins the
 * subdirectory parts and caches the result. Condition decides which directives can become entries,
 * and DestinationDirsSection uses it for that. Values are read on first access and kept
 * afterwards, except empty or failed results, which are recomputed.
 */
using Installer.Core.Helpers;
using Installer.Core.Models.InfFileApiModels.Directives;
using Installer.Core.Models.InfFileApiModels.Sections.DDInstall;
using Installer.Core.Models.InfFileApiModels.Sections.DirectivesSections.Files;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;
using Installer.Core.Utilities.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Installer.Core.Models.InfFileApiModels.Sections.DestinationDirs
{
    public class DestinationDirsEntry
    {
        public DestinationDirsEntry(DirectiveBase directiveBase, InfFileInfoSet infFileInfo)
        {
            _directiveBase = directiveBase;
            _infFileInfo = infFileInfo;
        }

        /// <summary>
        /// A directive qualifies only with a non-empty key and a first value accepted by
        /// TryParseIntNoOutput. A null directive fails at the key check.
        /// </summary>
        public static Predicate<DirectiveBase> Condition => dir => !string.IsNullOrEmpty(dir?.Key) && GeneralHelpers.TryParseIntNoOutput(dir.Values.ElementAtOrDefault(0));


        private readonly DirectiveBase? _directiveBase;
        private readonly InfFileInfoSet? _infFileInfo;


        private string? _fileListName;
        /// <summary>
        /// The key is taken straight from the directive and cached after the first read.
        /// </summary>
        public string FileListName => _fileListName ??= _directiveBase.Key;

        /// <summary>
        /// Parsed on every read with the invariant culture. A missing first value gives -1, which
        /// no case in ConvertDirIdToDirectoryInfo accepts.
        /// </summary>
        public int DirId => int.Parse(_directiveBase?.Values?.ElementAtOrDefault(0) ?? "-1", CultureInfo.InvariantCulture);

        private DirectoryInfo? _directoryInfo;
        public DirectoryInfo? Directory
        {
            get
            {
                if (_directoryInfo == null)
                {
                    try
                    {
                        // An unknown id throws here and lands in the catch below, so Directory
                        // stays null and is tried again on the next read.
                        string directoryBasePath = ConvertDirIdToDirectoryInfo(DirId)?.FullName ?? string.Empty;
                        // Example: values 11, Foo, Bar give SubDir Foo and Bar, which are joined
                        // to Foo\Bar.
                        string subDirString = Path.Combine([string.Join('\\', SubDir)]);
                        // A leading backslash is dropped because on Windows Path.Combine discards
                        // the base path when the second part is rooted. Example: values 11, empty,
                        // Foo join to \Foo, which is trimmed to Foo.
                        string subDir = subDirString.StartsWith(@"\", StringComparison.OrdinalIgnoreCase) ? subDirString.Substring(1) : subDirString;
                        // With no subdirectory values the joined string is empty and the base path
                        // is used alone.
                        string directoryPath = Path.Combine(directoryBasePath, subDir);
                        _directoryInfo = new(directoryPath);
                    }
                    catch (Exception ex)
                    {
                        Logger.Exception(ex);
                    }
                }
                return _directoryInfo;
            }
        }

        private ICollection<string> _subDir = new List<string>();
        public ICollection<string> SubDir
        {
            get
            {
                // Every value after the id belongs to the subdirectory. An entry with only an id
                // gives an empty list, which is rebuilt on each read.
                if (_subDir == null || _subDir.Count == 0)
                {
                    _subDir = _directiveBase?.Values.Skip(1).ToList() ?? [];
                }
                return _subDir;
            }
        }

        /// <summary>
        /// Maps an id to a folder. Ids 10 to 12 expand %SystemRoot% paths, 13 is the folder holding
        /// the INF file, and the rest come from Environment.SpecialFolder. Any other id throws
        /// NotSupportedException. Only the 13 case uses the INF file info.
        /// </summary>
        public DirectoryInfo? ConvertDirIdToDirectoryInfo(int dirId)
        {
            DirectoryInfo directoryInfo = dirId switch
            {
                10 => new DirectoryInfo(Environment.ExpandEnvironmentVariables(@"%SystemRoot%")),
                11 => new DirectoryInfo(Environment.ExpandEnvironmentVariables(@"%SystemRoot%\System32")),
                12 => new DirectoryInfo(Environment.ExpandEnvironmentVariables(@"%SystemRoot%\System32\Drivers")),
                13 => new FileInfo(_infFileInfo!.InfFilePath).Directory!,
                16406 => new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu)),
                16407 => new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms)),
                16408 => new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup)),
                16409 => new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory)),
                16415 => new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Favorites)),
                16419 => new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)),
                16422 => new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)),
                16425 => new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86)),
                16426 => new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)),
                16427 => new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles)),
                16428 => new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86)),
                16429 => new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonTemplates)),
                16430 => new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments)),
                _ => throw new NotSupportedException($"The specified DirId is not implemented: \"{dirId}\"."),
            };
            return directoryInfo;
        }
    }
}
