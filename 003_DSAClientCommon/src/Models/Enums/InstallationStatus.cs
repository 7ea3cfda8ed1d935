/*
 * Install outcomes numbered implicitly, from Success at 0 to Unknown at 9.
 */
namespace DSAClientCommon.Models.Enums
{
    public enum InstallationStatus
    {
        Success = 0,
        Failed,
        AwaitingReboot,
        Canceled,
        Unstarted,
        Installing,
        ImmediateReboot,
        PendingResult,
        SystemCanceled,
        Unknown
    }
}
