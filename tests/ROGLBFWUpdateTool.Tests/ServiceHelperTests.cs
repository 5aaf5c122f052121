using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using AsRogAuraServiceLib;
using Xunit;

// The lighting service stand-in holds one state for the process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ROGLBFWUpdateTool.Tests
{
    public class ServiceHelperTests
    {
        private static ServiceHelper.SyncInfo Sync(ServiceHelper helper, string name)
        {
            return helper.SyncList.Single(s => s.name == name);
        }

        private static XElement ServiceMode()
        {
            return XElement.Parse(new ServiceMediator().get_QueryAllDeviceStatus()).Element("device").Element("mode");
        }

        [Fact]
        public void Construction_ReadsDevicesSyncStateAndColours()
        {
            var helper = new ServiceHelper();

            Assert.Equal(new[] { "AacDevice", "LightBar", "Mouse" }, helper.DevList.Select(d => d.id));
            Assert.Equal("Keyboard light bar", helper.DevList[1].name);
            Assert.Equal(new[] { 0, 1, 2 }, helper.SyncList.Select(s => s.order));
            Assert.Equal(new[] { true, true, false }, helper.SyncList.Select(s => s.synced));
            var mouse = helper.DevList[2];
            Assert.Equal(16711680, mouse.color);
            Assert.Equal(240, mouse.hue);
            Assert.Equal(0.8, mouse.saturation);
            Assert.Equal(0.4, mouse.lightness);
            Assert.Equal(60, mouse.hue2);
            Assert.Equal(2, mouse.speed);
            Assert.Equal(1, mouse.direction);
            Assert.True(mouse.hashue2);
        }

        [Fact]
        public void QueryStatus_ReadsFractionsUnderADecimalCommaCulture()
        {
            var helper = new ServiceHelper();
            helper.DevList[2].hue = 0.1;
            helper.CreateProfile(0, (int)modelink.MODE_STATIC);
            var culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE the comma is the decimal separator, so fractions read with the current
            // culture would come out wrong; all three values must survive.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                helper.QueryStatus();
            }
            finally
            {
                // Restored in finally so no later code on this thread runs under de-DE even if
                // QueryStatus throws.
                Thread.CurrentThread.CurrentCulture = culture;
            }

            Assert.Equal(0.1, helper.DevList[2].hue);
            Assert.Equal(0.8, helper.DevList[2].saturation);
            Assert.Equal(0.4, helper.DevList[2].lightness);
        }

        [Fact]
        public void CreateProfile_SendsEachModeWithItsElementsOrderAndLeds()
        {
            var helper = new ServiceHelper();
            helper.temperature_lower = 30;
            helper.temperature_upper = 80;
            helper.music_index = 2;
            helper.DevList[1].color = 123;
            helper.DevList[1].hue = 45;

            helper.CreateProfile(0, (int)modelink.MODE_STATIC);
            XElement mode = ServiceMode();
            Assert.Equal((int)modelink.MODE_STATIC, (int)mode.Attribute("key"));
            Assert.Equal(new[] { "0", "1", "2" }, mode.Element("effect_path_order").Elements("order").Select(o => o.Value));
            Assert.Null(mode.Element("color_type"));
            helper.QueryStatus();
            Assert.Equal(123, helper.DevList[1].color);
            Assert.Equal(45, helper.DevList[1].hue);

            helper.CreateProfile(0, (int)modelink.MODE_COLOR_CYCLE);
            Assert.Equal("Plain", (string)ServiceMode().Element("color_type"));
            Assert.Equal(1, (int)ServiceMode().Element("start_end_color_cycle_end"));

            helper.CreateProfile(0, (int)modelink.MODE_THERMAL);
            Assert.Equal(30, (double)ServiceMode().Element("thermal_threshold_one"));
            Assert.Equal(80, (double)ServiceMode().Element("thermal_threshold_two"));

            helper.CreateProfile(0, (int)modelink.MODE_MUSIC);
            Assert.Equal(2, (int)ServiceMode().Element("music_index"));
            // Each profile replaces the whole stored mode, so the thermal thresholds of the
            // previous one are gone and their absence shows the music profile sent none.
            Assert.Null(ServiceMode().Element("thermal_threshold_one"));
        }

        [Fact]
        public void SyncSwitch_GoesOutWithTheNextProfileOrDirectly()
        {
            var helper = new ServiceHelper();

            helper.SyncSwitch(true);
            helper.SyncListChanged = true;
            helper.CreateProfile(0, (int)modelink.MODE_STATIC);
            // The pending sync change went out with the profile, which clears the flag.
            Assert.False(helper.SyncListChanged);
            helper.QueryStatus();
            Assert.True(Sync(helper, "Mouse").synced);

            helper.SyncSwitch(false);
            helper.SendSyncList();
            helper.QueryStatus();
            // AacDevice is expected to stay in the group after the switch is turned off.
            Assert.Equal(new[] { true, false, false }, helper.SyncList.Select(s => s.synced));
        }

        [Fact]
        public void RescanDevice_BringsBackTheStartingState()
        {
            var helper = new ServiceHelper();
            helper.SyncSwitch(false);
            helper.SyncListChanged = true;
            helper.DevList[2].color = 7;
            helper.CreateProfile(0, (int)modelink.MODE_STATIC);

            helper.RescanDevice();

            Assert.True(Sync(helper, "LightBar").synced);
            Assert.Equal(16711680, helper.DevList[2].color);
        }

        [Fact]
        public void FreezeService_StopsProfilesFromApplying()
        {
            var helper = new ServiceHelper();
            helper.FreezeService();
            helper.DevList[0].color = 7;

            helper.CreateProfile(0, (int)modelink.MODE_STATIC);

            helper.QueryStatus();
            Assert.Equal(255, helper.DevList[0].color);
        }

        [Fact]
        public void EmptyAnswers_ReturnFalse()
        {
            string empty = Path.GetTempFileName();
            File.WriteAllText(empty, "<devices />");
            Environment.SetEnvironmentVariable("AURA_DEVICES", empty);
            try
            {
                var helper = new ServiceHelper();

                Assert.False(helper.QueryCap());
                Assert.False(helper.QueryStatus());
                Assert.Empty(helper.DevList);
            }
            finally
            {
                Environment.SetEnvironmentVariable("AURA_DEVICES", null);
                File.Delete(empty);
            }
        }
    }
}
