/*
 * Exercises CommonFunctions' INI helpers on a throwaway file: the version written last under
 * ASUSLBFWUpdate must be read back, section names must come back null-separated in the order first
 * written, and a file that does not exist must read as version "0".
 */
using System.IO;
using System.Text;
using Xunit;

namespace ROGLBFWUpdateTool.Tests
{
    public class CommonFunctionsTests
    {
        [Fact]
        public void WrittenVersion_IsReadBack_AndSectionsAreListed()
        {
            string ini = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ini");
            var common = new CommonFunctions();
            try
            {
                common.WriteProfile("Other", "Key", "x", ini);
                common.WriteProfile("ASUSLBFWUpdate", "Version", "1.0.2", ini);
                common.WriteProfile("ASUSLBFWUpdate", "Version", "1.0.3", ini);

                Assert.Equal("1.0.3", common.ReadVersionIni(ini));
                // Both names with their terminators take 5 + 1 + 14 + 1 + 1 = 22 bytes, well
                // inside 64, so the rest of the buffer stays zero.
                var buffer = new byte[64];
                common.GetAllSection(buffer, buffer.Length, ini);
                Assert.StartsWith("Other\0ASUSLBFWUpdate\0\0", Encoding.ASCII.GetString(buffer));
            }
            finally
            {
                File.Delete(ini);
            }
        }

        [Fact]
        public void ReadVersionIni_OfAMissingFile_GivesZero()
        {
            Assert.Equal("0", new CommonFunctions().ReadVersionIni(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())));
        }
    }
}
