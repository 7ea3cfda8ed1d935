/*
 * Checks that Logger.Error, called before any logger setup, returns without throwing.
 */
using Installer.Core.Utilities.Logging;
using Xunit;

namespace InstallerCore.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void ErrorBeforeTheLoggerIsPrepared_DoesNotThrow()
        {
            Assert.Null(Record.Exception(() => Logger.Error("logged before preparation")));
        }
    }
}
