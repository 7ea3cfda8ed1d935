/*
 * Creates a directory that only administrators and the system may use (on Windows an ACL without
 * inherited entries; elsewhere owner-only permissions), optionally marked hidden, for files such
 * as memory dumps that must not be read or swapped by other users.
 */
using System.Security.AccessControl;
using System.Security.Principal;

namespace Installer.Core.Services.Security.FileSystemAccessSecurityServices
{
    public class SecuredDirectoryCreator : ISecuredDirectoryCreator
    {
        public void CreateDirectory(string path, bool hideFilesInside)
        {
            var directory = Directory.CreateDirectory(path);

            if (OperatingSystem.IsWindows())
            {
                var security = new DirectorySecurity();
                security.SetAccessRuleProtection(isProtected: true, preserveInheritance: false);
                foreach (var sid in new[] { WellKnownSidType.BuiltinAdministratorsSid, WellKnownSidType.LocalSystemSid })
                {
                    security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(sid, null), FileSystemRights.FullControl,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
                }

                directory.SetAccessControl(security);
            }
            else
            {
                File.SetUnixFileMode(directory.FullName, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            }

            if (hideFilesInside)
            {
                directory.Attributes |= FileAttributes.Hidden;
            }
        }
    }
}
