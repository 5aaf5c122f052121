using System;
using System.IO;
using Xunit;

namespace ROGLBFWUpdateTool.Tests
{
    public class FlashTests
    {
        private static void AddSupply(string dir, string name, string type, string capacity)
        {
            Directory.CreateDirectory(Path.Combine(dir, name));
            File.WriteAllText(Path.Combine(dir, name, "type"), type + "\n");
            File.WriteAllText(Path.Combine(dir, name, "capacity"), capacity + "\n");
        }

        [Fact]
        public void Battery_GivesTheLastBatterysCharge_OrMinusOneWithNone()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Environment.SetEnvironmentVariable("POWER_SUPPLY_DIR", dir);
            try
            {
                AddSupply(dir, "AC", "Mains", "0");
                Assert.Equal(-1, new Flash().battery());

                AddSupply(dir, "BAT0", "Battery", "80");
                AddSupply(dir, "BAT1", "Battery", "35");
                // BAT1 sorts after BAT0 in ordinal order, so 35 is the charge of the battery
                // enumerated last.
                Assert.Equal(35, new Flash().battery());
            }
            finally
            {
                Environment.SetEnvironmentVariable("POWER_SUPPLY_DIR", null);
                Directory.Delete(dir, true);
            }
        }
    }
}
