/*
 * Holds one SERVICE_STATUS structure in a public field.
 */
namespace Installer.Core.WindowsApi.Advapi32Api
{
    public class ServiceStatus
    {
        public Advapi32Api.SERVICE_STATUS SERVICE_STATUS;
    }
}
