namespace Installer.Core.Services.SystemHelpers.TestSigningChecker;

public interface ITestSigningChecker
{
    bool? IsTestSigningEnabled();
}
