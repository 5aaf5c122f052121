/*
 * Talks to the lighting service through a mediator object, writing XML command strings to its
 * indexer and parsing the XML its query properties return. Construction sends a reset-all command,
 * then fills DevList from the capability query and SyncList from the status query. QueryCap has to
 * run before QueryStatus, because status values are copied only into DevList entries that already
 * exist. CreateProfile turns the public fields, SyncList and every DevList entry into one profile
 * document, sending any pending sync-group change first. FreezeService and RescanDevice send fixed
 * commands that the window uses around a firmware flash.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace ROGLBFWUpdateTool
{
    public class ServiceHelper
    {
        // fields

        // for AURA SYNC
        public int sync_mode;
        /// <summary>
        /// The thresholds reach the profile only in thermal mode: temperature_lower as threshold
        /// one and temperature_upper as threshold two.
        /// </summary>
        public double temperature_upper = 0;
        public double temperature_lower = 0;

        // effect speed
        public int effect_speed = 0;

        /// <summary>
        /// Written as the isenabled value of the Group device in every profile.
        /// </summary>
        public int Power = 1; // default power state

        public int direction;

        /// <summary>
        /// Written into the profile only in music mode.
        /// </summary>
        public int music_index = 0; // Used for Music Mode

        /// <summary>
        /// Rebuilt by each QueryCap with one entry per led under the Group device, in document
        /// order; CreateProfile writes these same entries back.
        /// </summary>
        public List<DeviceDetail> DevList;

        /// <summary>
        /// Replaced by each QueryStatus with one entry per connecteddevice; its list order sets the
        /// effect_path_order numbers in CreateProfile.
        /// </summary>
        public List<SyncInfo> SyncList;

        /// <summary>
        /// Every command goes through this object's indexer: key "L" carries profile, sync-list and
        /// reset commands, and key "1" the freeze command.
        /// </summary>
        private AsRogAuraServiceLib.ServiceMediator ctrl;

        /// <summary>
        /// SyncSwitch compares entries against this name to keep the host's synced flag when sync
        /// is turned off; CreateProfile uses the same text as a literal when numbering devices.
        /// </summary>
        private string HostName { get; set; } = "AacDevice";

        /// <summary>
        /// Written into profile and sync-list commands; the reset and freeze commands carry "1.0"
        /// instead.
        /// </summary>
        private String version = "1.1";

        /// <summary>
        /// Callers set this after changing SyncList; CreateProfile then sends the list and clears
        /// the flag before building the profile.
        /// </summary>
        public bool SyncListChanged = false;

        public string GetServiceVersion()
        {
            return version;
        }

        public string getHostName()
        {
            return HostName;
        }

        public ServiceHelper()
        {
            if (DevList == null) DevList = new List<DeviceDetail>();
            if (SyncList == null) SyncList = new List<SyncInfo>();
            if (ctrl == null) ctrl = new AsRogAuraServiceLib.ServiceMediator();

            // RescanDevice already runs QueryCap and QueryStatus, so both queries run twice during
            // construction.
            RescanDevice();
            QueryCap();
            QueryStatus();

            sync_mode = (Int32)modelink.MODE_SYNC;
            effect_speed = 0;
        }

        public bool QueryCap()
        {
            // Clearing before the query means an empty or failed reply leaves DevList empty
            // instead of holding the previous devices.
            DevList.Clear(); //clear capability list for every request

            string capStr = ctrl.get_QueryAllDeviceCap();
            // An empty reply returns false without parsing; otherwise malformed XML makes
            // XDocument.Parse throw.
            if (capStr.Length <= 0)
            {
                Console.WriteLine("[Aura][ServiceHelper] Got  empty capability string");
                return false;
            }

            XDocument doc = XDocument.Parse(capStr);
            XElement xe = doc.Root;
            if (xe == null)
            {
                Console.WriteLine("[Aura][ServiceHelper] Root Element is NELL");
                return false;
            }

            // Every device element keyed Group contributes its led descendants; each becomes an
            // entry named by its locationname child and identified by its key, with colour
            // settings left at DeviceDetail defaults until QueryStatus fills them.
            foreach (var dev in xe.Descendants("device").Where(el => (string)el.Attribute("key") == "Group").Descendants("led"))
            {
                DevList.Add(new DeviceDetail()
                {
                    name = dev.Element("locationname").Value,
                    id = dev.Attribute("key").Value
                });
            }

            return true;
        }

        public bool QueryStatus()
        {
            string statusStr = ctrl.get_QueryAllDeviceStatus();
            if (statusStr.Length <= 0)
            {
                Console.WriteLine("[Aura][ServiceHelper] Got  empty status string");
                return false;
            }

            XDocument doc = XDocument.Parse(statusStr);
            XElement xe = doc.Root;
            if (xe == null)
            {
                Console.WriteLine("[Aura][ServiceHelper] Root Element is NELL");
                return false;
            }

            // Clear empties the old list object before the new one replaces it, so code still
            // holding the previous SyncList reference sees it empty.
            SyncList.Clear(); //clear sync list for every request
            // Each connecteddevice gives one entry, its key attribute as name and its text as
            // order; for example key "Mouse" with text 2 gives name Mouse, order 2, and synced
            // starts false.
            SyncList = xe.Descendants("connecteddevice")
                .Select(node =>
                {
                    SyncInfo s = new SyncInfo();
                    s.name = (string)node.Attribute("key");
                    s.order = Convert.ToInt16(node.Value);
                    return s;
                }).ToList();

            // update sync status
            foreach (var gd in xe.Descendants("ingroupdevice"))
            {
                // Names are compared exactly: an ingroupdevice with no matching entry is ignored,
                // and entries not listed there stay unsynced.
                foreach (var den in SyncList)
                {
                    if (den.name == (string)gd.Attribute("key"))
                        den.synced = true;
                }
            }

            // update detailed color setting of each device
            foreach (XElement led in xe.Descendants("device")
                .First(c => (string)c.Attribute("key") == "Group").Descendants("led"))
            {
                // Only the first Group device is read here, and First throws if there is none; a
                // led updates only the DevList entry with the same id, so a led missing from the
                // last QueryCap is skipped.
                foreach (DeviceDetail d in DevList)
                {
                    if (led.Attribute("key").Value == d.id)
                    {
                        // Fractions are read with the invariant culture the XML is written in.
                        // For hashue2, any nonzero integer counts as true.
                        d.color = int.Parse(led.Element("color").Value);
                        d.hue = double.Parse(led.Element("hue").Value, CultureInfo.InvariantCulture);
                        d.saturation = Convert.ToDouble(led.Element("saturation").Value, CultureInfo.InvariantCulture);
                        d.lightness = Convert.ToDouble(led.Element("lightness").Value, CultureInfo.InvariantCulture);
                        d.hue2 = Convert.ToDouble(led.Element("hue2").Value, CultureInfo.InvariantCulture);
                        d.speed = Convert.ToInt32(led.Element("speed").Value);
                        d.direction = Convert.ToInt32(led.Element("direction").Value);
                        // Parsed to Int16 first, so "0" gives false and "3" gives true, while text
                        // such as "true" makes Convert.ToInt16 throw.
                        d.hashue2 = Convert.ToBoolean(Convert.ToInt16(led.Element("hashue2").Value));
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// funcid and mode are written into the document as given; mode also picks the extra mode
        /// elements, and the finished profile is sent through key "L".
        /// </summary>
        public void CreateProfile(int funcid, int mode)
        {

            string header = "BRIVERIA_AURA";

            // Every profile is written with colour sync off and single colour on; neither depends
            // on any field.
            int is_color_sync = (Int32)modelink.COLOR_NO_SYNC;
            int is_single_color = (Int32)modelink.COLOR_SINGLE;

            // The sync list goes out ahead of the profile, and clearing the flag keeps later
            // profiles from resending it unless callers change it again.
            if (SyncListChanged == true)
            {
                SendSyncList();
                SyncListChanged = false;
            }

            // The tree nests root, the Group device, scene S0 and a mode element keyed by the mode
            // argument; the steps below find that mode element by this path and append to it.
            XElement Building = new XElement("root",
                new XElement("header", header),
                new XElement("version", version),
                new XElement("funcid", funcid),

                new XElement("device",
                    new XAttribute("key", "Group"),
                    new XElement("isenabled", Power),
                    new XElement("scene",
                        new XElement("state", "S0"),
                        new XElement("mode",
                        new XAttribute("key", mode),
                            new XElement("iscolorsynced", is_color_sync),
                            new XElement("singlecolor", is_single_color),
                            new XElement("effect_speed", this.effect_speed))
                        )
                    )
                );

            // According to BRIVERIA' design, for the Group mode (which includes the sequence of deviece),
            // all the deviece shall write into profile as a same device name - "Group".
            // And then shall write each device detal into "led" key one by one.
            XElement mode_xe = Building.Element("device").Element("scene").Element("mode");

            mode_xe.Add(new XElement("effect_path_order"));
            XElement order_xe = mode_xe.Element("effect_path_order");

            // AacDevice always gets order 0, and the other SyncList entries get 1, 2, ... in list
            // order wherever the host sits; for example [Keyboard, AacDevice, Mouse] gives
            // AacDevice 0, Keyboard 1, Mouse 2.
            int count = 0;
            order_xe.Add(new XElement("order", new XAttribute("key", "AacDevice"), 0));
            foreach (SyncInfo s in this.SyncList)
            {
                if (s.name != "AacDevice")
                {
                    count++;
                    order_xe.Add(new XElement("order", new XAttribute("key", s.name), count));
                }
            }

            // According to the mode early,
            // filt out a sequence of device, the hueset for every device, the finial blink mode attribute.
            // and then save into the profile.
            switch (mode)
            {
                // Static mode, and any mode value not listed, adds nothing beyond the common
                // elements.
                case (int)modelink.MODE_STATIC:
                    break;
                // Colour cycle gets a fixed set of values, the same in every profile.
                case (int)modelink.MODE_COLOR_CYCLE:
                    mode_xe.Add(new XElement("color_type", "Plain"));
                    mode_xe.Add(new XElement("start_end_color_cycle_start", 0));
                    mode_xe.Add(new XElement("start_end_color_cycle_range", 1));
                    mode_xe.Add(new XElement("start_end_color_cycle_end", 1));
                    mode_xe.Add(new XElement("start_to_end_or_end_to_start", 1));
                    break;
                case (int)modelink.MODE_THERMAL:
                    mode_xe.Add(new XElement("thermal_threshold_one", this.temperature_lower));
                    mode_xe.Add(new XElement("thermal_threshold_two", this.temperature_upper));
                    mode_xe.Add(new XElement("thermal_value_type", "Thermal"));
                    break;
                case (int)modelink.MODE_MUSIC:
                    mode_xe.Add(new XElement("music_index", this.music_index));
                    break;
            }

            // According to BRIVERIA's desing, all the devices of the mouse, keyboard, headset etc.
            // shall be written in "led" key one by one , even in the group mode)
            foreach (DeviceDetail d in DevList)
            {
                // One led element per DevList entry, in list order; numbers are written through
                // XmlConvert, so fractions use the invariant culture QueryStatus reads them back
                // with, and hashue2 becomes 0 or 1.
                XElement led = new XElement("led",
                        new XAttribute("key", d.id),
                        new XElement("color", d.color),
                        new XElement("hue", d.hue),
                        new XElement("saturation", d.saturation),
                        new XElement("lightness", d.lightness),
                        new XElement("speed", d.speed),
                        new XElement("direction", d.direction),
                        new XElement("hashue2", Convert.ToInt32(d.hashue2)),
                        new XElement("hue2", d.hue2)
                    );

                mode_xe.Add(led);
            }

            string Building_str = Building.ToString();
            Building_str = Building_str.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", "");

            // Save writes a copy to CreateXML.xml in the current working directory, replacing any
            // earlier file, and an exception there keeps the profile from being sent.
            Building.Save("CreateXML.xml");
            ctrl["L"] = Building_str;
        }

        /// <summary>
        /// Sends every SyncList entry's name with its synced flag as ingroup 0 or 1 under one
        /// devicelist element, through key "L"; the order field is not sent.
        /// </summary>
        public void SendSyncList()
        {
            string header = "BRIVERIA_AURA";
            int funcid = (Int32)modelink.FUNC_SYNC_CTRL;

            XElement Building = new XElement("root",
                new XElement("header", header),
                new XElement("version", version),
                new XElement("funcid", funcid),
                new XElement("devicelist")
                );

            XElement List = Building.Element("devicelist");

            foreach (SyncInfo s in this.SyncList)
            {
                XElement n = new XElement("device",
                    new XAttribute("key", s.name),
                    new XElement("ingroup", Convert.ToInt32(s.synced))
                    );

                List.Add(n);
            }

            string save_str = Building.ToString();
            save_str = save_str.Replace("<?xml version=\"1.0\" encoding=\"utf - 8\"?>", "");
            if (save_str != null)
                ctrl["L"] = save_str;
        }


        /// <summary>
        /// Sends a reset-all command addressed to the Mainboard device, then re-reads capabilities
        /// before status, since status values only fill DevList entries that already exist.
        /// </summary>
        public void RescanDevice()
        {
            string header = "BRIVERIA_AURA";
            int funcid = (Int32)modelink.FUNC_RESET;
            // The version in this command is fixed at 1.0 rather than taken from the version
            // field.
            string s = $@"<root><header>{header}</header><version>1.0</version><funcid>{funcid}</funcid><device key=""Mainboard""><resetall/></device></root>";
            ctrl["L"] = s;

            QueryCap();
            QueryStatus();
        }

        /// <summary>
        /// The command holds only header, version and funcid and goes through key "1"; MainWindow
        /// sends it just before starting a flash.
        /// </summary>
        public void FreezeService()
        {
            string header = "BRIVERIA_AURA";
            int funcid = (Int32)modelink.FUNC_FREEZE_SERVICE;
            string s = $@"<root><header>{header}</header><version>1.0</version><funcid>{funcid}</funcid></root>";
            ctrl["1"] = s;
        }

        /// <summary>
        /// One connected device from the status query: name from its key, order from its text,
        /// synced when it is also listed as an ingroupdevice.
        /// </summary>
        public class SyncInfo
        {
            public string name;
            public int order;
            public bool synced;
        }

        /// <summary>
        /// One led from the capability query; id holds the led key that links QueryStatus values
        /// and the profile's led elements to this entry.
        /// </summary>
        public class DeviceDetail
        {
            public string name { get; set; }

            // only to keep sync with deviceid field in device list
            public string id { get; set; }

            public Boolean sync { get; set; } = false;

            public int color { get; set; }

            public double hue { get; set; }

            public double saturation { get; set; }

            public double lightness { get; set; }

            public int speed { get; set; }

            public int direction { get; set; }

            public Boolean hashue2 { get; set; }

            public double hue2 { get; set; }

            public int mode { get; set; }

            public int power { get; set; }

            /// <summary>
            /// These defaults hold until QueryStatus finds the led with the matching id and
            /// overwrites direction and speed.
            /// </summary>
            public DeviceDetail()
            {
                mode = (int)modelink.MODE_STATIC;
                direction = (int)modelink.DIRECTION_RIGHT;
                speed = (int)modelink.SPEED_MEDIUM;
            }
        }

        /// <summary>
        /// true marks every entry synced; false unsyncs every entry except the host, whose flag is
        /// left as it was. Only the in-memory list changes and SyncListChanged is not set, so
        /// nothing reaches the service until a caller sets that flag before CreateProfile or calls
        /// SendSyncList.
        /// </summary>
        public void SyncSwitch(Boolean isSync)
        {
            foreach (SyncInfo s in this.SyncList)
            {
                if (isSync == false)
                {
                    if (s.name != this.getHostName())
                        s.synced = false;
                }
                else
                {
                    s.synced = true;
                }
            }
        }

    }
}
