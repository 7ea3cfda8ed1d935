/*
 * The service's folders: its data folder sits under the common application data folder.
 */
using System;
using System.IO;

namespace Intel.SUR.Config
{
    public static class Folders
    {
        public static string DefaultDataPathStr
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Intel", "SUR", "Data");
            }
        }
    }
}
