/*
 * Builds the command line help text for Switches and checks that it shows two help strings from
 * the Lang resource.
 */
using CommandLine;
using CommandLine.Text;
using Installer.Core.Resources.Languages;
using Installer.Core.Services.CommandLineArgsParser.ArgsParserSwitches;
using Xunit;

namespace InstallerCore.Tests
{
    public class LangResourceTests
    {
        [Fact]
        public void SwitchesHelpTextComesFromTheLangResource()
        {
            // A null help writer keeps the parser from printing help itself.
            using var parser = new Parser(settings => settings.HelpWriter = null);
            var result = parser.ParseArguments<Switches>(new[] { "--help" });

            var help = HelpText.AutoBuild(result, h =>
            {
                h.MaximumDisplayWidth = 1000;
                return h;
            }, e => e).ToString();

            Assert.Contains(Lang.CommandLineParser_ReportHelpTxt, help);
            Assert.Contains(Lang.CommandLineParser_ResolutionChangeHelpTxt, help);
            // An empty resource string would make the Contains checks pass trivially.
            Assert.False(string.IsNullOrEmpty(Lang.CommandLineParser_ReportHelpTxt));
        }
    }
}
