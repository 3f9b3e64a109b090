/*
 * Runs Setupmaker with /Config, an XP name and a plugin DLL path in a fresh installation. An
 * existing plugin must open its configuration and exit with 0. A missing DLL must be reported on
 * standard error, and no prompt may appear.
 */
using Xunit;

namespace Setupmaker.Tests
{
    // Setupmaker /Config XPnn <plugin dll>
    public class ConfigTests
    {
        /// <summary>
        /// Finding this text in standard output is the sign that the plugin's configuration opened.
        /// </summary>
        const string Prompt = "Press a key to coninue";

        [Fact]
        public void ThePluginsConfigurationOpens()
        {
            using (var installation = new Installation("", 5))
            {
                var run = installation.Setupmaker("x", "/Config", "XP05", installation.Plugin);

                Assert.Equal(0, run.ExitCode);
                Assert.Contains(Prompt, run.Output);
            }
        }

        [Fact]
        public void ADllThatDoesNotExistIsLoggedAndNothingOpens()
        {
            using (var installation = new Installation("", 5))
            {
                var run = installation.Setupmaker("x", "/Config", "XP05", installation.Plugin + ".missing");

                Assert.Contains("does not exist on disk!", run.Error);
                Assert.DoesNotContain(Prompt, run.Output);
            }
        }
    }
}
