namespace Installer.Core.Services.MupHelpers.MupFileExistenceChecker;

public interface IMupFileExistenceChecker
{
    bool MupFileExists { get; }
}
