/*
 * Checks Logger output by reading back the log file whose path sorts last under the working
 * folder: info is written as an HH:mm:ss time stamp and text, debug only when the logger is made
 * with true.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace ROGLBFWUpdateTool.Tests
{
    public class LoggerTests
    {
        private static string NewestLog()
        {
            return Directory.GetFiles(".", "*ASUSLBFWUpdate_*.log", SearchOption.AllDirectories).OrderBy(f => f).Last();
        }

        [Fact]
        public void Info_AlwaysWritten_Debug_OnlyWithDebugOn()
        {
            var quiet = new Logger("ROGLBFWUpdateTool", false);
            quiet.info("first info");
            quiet.debug("first debug");
            string[] lines = File.ReadAllLines(NewestLog());
            // Exactly one line shows the quiet logger dropped its debug message.
            Assert.Single(lines);
            Assert.Matches(@"^\d\d:\d\d:\d\d first info$", lines[0]);

            var verbose = new Logger("ROGLBFWUpdateTool", true);
            verbose.debug("second debug");
            Assert.Contains(File.ReadAllLines(NewestLog()), l => l.EndsWith(" [DEBUG] second debug"));
        }
    }
}
