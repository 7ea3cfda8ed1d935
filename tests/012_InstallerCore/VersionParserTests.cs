/*
 * Checks that dotted version text with two or four numeric parts parses to a Version, while null,
 * empty text, text with a non-numeric part and a single number give null.
 */
using System;
using Installer.Core.Services.GeneralHelpers.TextHelpers.VersionParser;
using Xunit;

namespace InstallerCore.Tests
{
    public class VersionParserTests
    {
        [Fact]
        public void TextVersionIsParsed()
        {
            var parser = new VersionParser();

            Assert.Equal(new Version(31, 0, 101, 5186), parser.ParseVersion("31.0.101.5186"));
            Assert.Equal(new Version(1, 2), parser.ParseVersion("1.2"));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("")]
        [InlineData("31.0.abc")]
        [InlineData("7")]
        public void TextThatIsNoVersionGivesNull(string text)
        {
            Assert.Null(new VersionParser().ParseVersion(text));
        }
    }
}
