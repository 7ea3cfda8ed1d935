namespace Installer.Core.Services.SystemHelpers.ProcessorClockChecker;

public interface IProcessorClockChecker
{
    UInt32 GetProcessorMaxClock();
}
