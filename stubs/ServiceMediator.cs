// Stand-in for the lighting service's COM class ServiceMediator, which a machine without the
// service (or without COM) lacks. It keeps one device state for the whole process, read from
// AuraDevices.xml beside the assembly (or the file that AURA_DEVICES names), answers the
// capability and status queries from it, and applies the profiles, sync lists, resets and
// freezes that are assigned to its indexer.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ROGLBFWUpdateTool;

namespace AsRogAuraServiceLib
{
    public class ServiceMediator : IServiceMediator
    {
        private static readonly string[] ColourFields =
            { "color", "hue", "saturation", "lightness", "hue2", "speed", "direction", "hashue2" };

        private static XElement devices;
        private static XElement mode;
        private static bool frozen;

        public ServiceMediator()
        {
            if (devices == null) Reset();
        }

        private static void Reset()
        {
            string path = Environment.GetEnvironmentVariable("AURA_DEVICES")
                ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AuraDevices.xml");
            devices = XElement.Load(path);
            mode = null;
            frozen = false;
        }

        public string this[string deviceId]
        {
            set
            {
                XElement msg = XElement.Parse(value);
                switch ((modelink)(int)msg.Element("funcid"))
                {
                    case modelink.FUNC_RESET:
                        Reset();
                        break;
                    case modelink.FUNC_FREEZE_SERVICE:
                        frozen = true;
                        break;
                    case modelink.FUNC_SYNC_CTRL:
                        foreach (XElement d in msg.Element("devicelist").Elements("device"))
                            Device((string)d.Attribute("key"))?.SetAttributeValue("ingroup", (string)d.Element("ingroup"));
                        break;
                    default:
                        if (frozen) break;
                        XElement m = msg.Descendants("mode").First();
                        mode = new XElement("mode", m.Attributes(), m.Elements().Where(e => e.Name != "led"));
                        foreach (XElement led in m.Elements("led"))
                        {
                            XElement device = Device((string)led.Attribute("key"));
                            foreach (string f in ColourFields)
                                device?.SetAttributeValue(f, (string)led.Element(f));
                        }
                        break;
                }
            }
        }

        public string get_QueryAllDeviceCap()
        {
            if (!devices.Elements("device").Any()) return "";
            return new XElement("root", new XElement("device", new XAttribute("key", "Group"),
                devices.Elements("device").Select(d => new XElement("led", d.Attribute("key"),
                    new XElement("locationname", (string)d.Attribute("locationname")))))).ToString();
        }

        public string get_QueryAllDeviceStatus()
        {
            if (!devices.Elements("device").Any()) return "";
            return new XElement("root",
                devices.Elements("device").Select(d => new XElement("connecteddevice", d.Attribute("key"), (string)d.Attribute("order"))),
                devices.Elements("device").Where(d => (string)d.Attribute("ingroup") == "1")
                    .Select(d => new XElement("ingroupdevice", d.Attribute("key"))),
                new XElement("device", new XAttribute("key", "Group"), mode,
                    devices.Elements("device").Select(d => new XElement("led", d.Attribute("key"),
                        ColourFields.Select(f => new XElement(f, (string)d.Attribute(f))))))).ToString();
        }

        private static XElement Device(string key)
        {
            return devices.Elements("device").FirstOrDefault(d => (string)d.Attribute("key") == key);
        }
    }
}
