/*
 * Recursively copies a directory tree into a target directory, subdirectories first and then the
 * files of each level, and reports whether everything copied. A failed file or subdirectory does
 * not stop the walk; it only makes the final result false, so a partial copy can remain on disk.
 */
using System;
using System.IO;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Services.GeneralHelpers.DirectoryHelpers.DirectoryCopier
{
    public class DirectoryCopier : IDirectoryCopier
    {
        /// <summary>
        /// canBeOverwrite is passed to FileInfo.CopyTo; when it is false, a file already at the
        /// destination throws, is logged, and marks the result false.
        /// </summary>
        public bool Copy(DirectoryInfo source, DirectoryInfo target, bool canBeOverwrite)
        {
            try
            {
                if (source == null)
                {
                    throw new ArgumentNullException(nameof(source));
                }

                if (target == null)
                {
                    throw new ArgumentNullException(nameof(target));
                }

                bool status = true;
                foreach (DirectoryInfo nextDirectory in source.GetDirectories())
                {
                    // CreateSubdirectory returns the existing directory when it is already there,
                    // so copying into a populated target works.
                    DirectoryInfo nextDestinationSubDirectory = target.CreateSubdirectory(nextDirectory.Name);
                    bool subDirectoryCoping = Copy(nextDirectory, nextDestinationSubDirectory, canBeOverwrite);
                    if (!subDirectoryCoping)
                    {
                        status = subDirectoryCoping;
                    }
                }

                foreach (FileInfo nextSourceFile in source.GetFiles())
                {
                    string destDirPath = Path.Combine(target.FullName, nextSourceFile.Name);
                    string sourceDirPath = nextSourceFile.FullName ?? "NULL";
                    try
                    {
                        nextSourceFile.CopyTo(destDirPath, canBeOverwrite);
                        Logger.Message($"Copied \"{sourceDirPath}\" to  \"{destDirPath ?? "NULL"}\"");
                    }
                    catch (Exception ex)
                    {
                        status = false;
                        Logger.Exception(ex, $"Something went wrong while coping file . Source = \"{sourceDirPath}\", Target = \"{destDirPath ?? "NULL"}\"");
                    }
                }

                return status;
            }
            catch (Exception ex)
            {
                // Reached for null arguments or when listing source entries fails; inside
                // recursion this false also makes the parent's status false.
                Logger.Exception(ex, "Something went wrong while coping directory.");
            }

            return false;
        }
    }
}
