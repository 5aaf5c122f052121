/*
 * Runs a one-window firmware update. At start-up the window constructs ServiceHelper, reads the
 * package version from Update.ini and, only if the native library finds a device, that device's
 * firmware version. Update refuses to run on a low battery; otherwise it disables itself, freezes
 * the lighting service, hands Update.bin to the native update task and starts a 500 ms
 * DispatcherTimer. Each tick reads the flash status, converts it to a progress value for the bar,
 * and at 100 stops the timer, resets the device and asks ServiceHelper to rescan. Logger appends
 * timestamped lines to one log file per run, and Flash holds the native entry points and the WMI
 * battery query.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Resources;
using System.Windows.Threading;


namespace ROGLBFWUpdateTool
{
    /// <summary>
    /// Shows the firmware package's version and the device's, and flashes the package on Update
    /// while the lighting service is frozen. Update.ini and Update.bin lie beside the exe.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// BaseDirectory is the executable's folder, so Update.ini and Update.bin are found there
        /// whatever the working directory is.
        /// </summary>
        private string exeDir = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Debug output is off, so the logger.debug call in the tick handler writes nothing.
        /// </summary>
        private Logger logger = new Logger("ROGLBFWUpdateTool", false);
        private Flash flash = new Flash();
        private ServiceHelper service;
        /// <summary>
        /// The timer is created stopped and only starts once an update has been handed to the
        /// native library; its ticks run on the UI thread, so the handler can set controls
        /// directly.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };

        public MainWindow()
        {
            InitializeComponent();
            // Constructing ServiceHelper already sends a rescan command and queries device
            // capabilities and status, all before the versions below are read.
            service = new ServiceHelper();
            string pkgVersion = new CommonFunctions().ReadVersionIni(Path.Combine(exeDir, "Update.ini"));
            bool found = Flash.ODM_Q_GetBRIVERIADevice();
            // The version is only asked for once a device is found; otherwise "no device" is shown
            // and logged in its place. The returned pointer is read as an ANSI string and copied
            // into a managed string.
            string devVersion = found ? Marshal.PtrToStringAnsi(Flash.ODM_Q_GetFWVersion()) : "no device";
            logger.info("Package version " + pkgVersion + ", device version " + devVersion);
            StatusText.Text = "Package version: " + pkgVersion + "\nDevice version: " + devVersion;
            timer.Tick += Timer_Tick;
        }

        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            int charge = flash.battery();
            logger.info("Battery " + charge);
            // battery returns -1 when WMI reports no battery, and -1 passes this check; for
            // example 15 stops here with a message, while 20 and -1 go on to flash.
            if (charge >= 0 && charge < 20)
            {
                StatusText.Text = "The battery is under 20%: plug in the charger and try again.";
                return;
            }
            // Disabling the button before flashing keeps a second click from starting another
            // update while the timer is polling.
            UpdateButton.IsEnabled = false;
            // The freeze command is sent before the flash call; the tick handler later rescans
            // devices once progress reaches 100.
            service.FreezeService();
            string firmware = Path.Combine(exeDir, "Update.bin");
            logger.info("Lighting service frozen, flashing " + firmware);
            // Only the file path is passed and the call returns no result, so progress and
            // completion are learned solely from the status the timer polls.
            Flash.ODM_Q_MainUpdateTask(firmware);
            timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // The status code is read first and handed to ODM_Q_FlashProgress, which turns it into
            // the value put on the bar; 100 or more counts as done.
            int progress = Flash.ODM_Q_FlashProgress(Flash.ODM_Q_FlashStatus());
            logger.debug("Progress " + progress);
            UpdateProgress.Value = progress;
            // Any value below 100 leaves the timer running for another poll 500 ms later.
            if (progress < 100) return;
            // Stopping the timer first keeps later ticks from repeating the reset and rescan.
            timer.Stop();
            Flash.ODM_Q_FlashReset();
            // RescanDevice sends the reset-all command to the lighting service and re-reads its
            // capability and status lists, so the reflashed device is listed again.
            service.RescanDevice();
            logger.info("Update done, device reset and lighting rescanned");
            StatusText.Text = "Update done.";
        }
    }

    /// <summary>
    /// Appends timestamped lines to a per-run log file in a fixed folder under ProgramData, and
    /// reports write failures to the Windows event log instead of throwing.
    /// </summary>
    public class Logger
    {
        private string logpath = @"C:\ProgramData\BRIVERIA\ASUSBFWUpdateLog";
        private String logname = @"\ASUSLBFWUpdate_";
        private string fullLogPath;

        private string appName;
        private bool debug_flag;

        public Logger(string app_name, bool debug)
        {
            appName = app_name;
            // Each instance names its file with a 14-digit year-to-second timestamp, so names are
            // distinct only to the second.
            logname += DateTime.Now.ToString("yyyyMMddHHmmss") + @".log";
            fullLogPath = logpath + logname;
            debug_flag = debug;

            // CreateDirectory does nothing when the folder already exists; File.Create then makes
            // an empty file, and Close releases its handle so write can reopen it.
            System.IO.Directory.CreateDirectory(logpath);
            System.IO.File.Create(fullLogPath).Close();
        }

        private void write(string msg)
        {
            try
            {
                // The file is opened in append mode and closed again for every line, so no handle
                // stays open between calls and each line is on disk once write returns.
                using (FileStream fw = new FileStream(fullLogPath, FileMode.Append))
                using (StreamWriter sw = new StreamWriter(fw))
                {
                    sw.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + msg);
                    sw.Flush();
                }
            }
            catch (Exception e)
            {
                // Any failure while writing, such as a locked file, becomes an event log entry
                // under the source named by appName, so logging never throws to its callers.
                using (EventLog eventLog = new EventLog
                {
                    Source = appName
                })
                {
                    eventLog.WriteEntry("Exception: " + e.Message);
                }
            }
        }
        public void info(string msg)
        {
            write(msg);
        }

        public void debug(string msg)
        {
            // With debug_flag false, debug messages are dropped without touching the file.
            if (debug_flag)
                write("[DEBUG] " + msg);
        }
    }
    /// <summary>
    /// P/Invoke declarations for two native flashing libraries plus a WMI battery query; the window
    /// calls the ODM_Q_ entry points and battery.
    /// </summary>
    class Flash
    {
        [DllImport("OEM_Library.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 GetKBType();
        [DllImport("OEM_Library.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 GetVenderID();
        [DllImport("OEM_Library.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Boolean OEM_GetBRIVERIADevice(int checktype);
        [DllImport("OEM_Library.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Boolean OEM_GetITEDevice(int checktype);
        [DllImport("OEM_Library.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        public static extern void OEM_GetFWVersion(byte[] fwver);
        [DllImport("OEM_Library.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void OEM_PreupdateStatus(byte[] Pstatus);
        [DllImport("OEM_Library.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 OEM_MainUpdateTask(String path, Int32[] Config, Int32[] Color_ID);
        [DllImport("OEM_Library.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 OEM_FlashStatus();
        [DllImport("OEM_Library.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 OEM_FlashStatusPsnt();
        [DllImport("OEM_Library.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 OEM_FlashProgress(int status);
        [DllImport("OEM_Library.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void OEM_FlashReset();
        [DllImport("OEM_Library.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        public static extern void OEM_GetKBType(byte[] kbtype);
        [DllImport("OEM_Library.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        public static extern void OEM_GetFWConfig(byte[] kbtype);
        [DllImport("OEM_Library.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        public static extern void OEM_GetFWColorID(byte[] fwconfig);
        [DllImport("OEM_Library.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        public static extern void OEM_GetLedConfig(byte[] ledconfig);
        [DllImport("OEM_Library.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        public static extern void OEM_WriteConfig(Int32 kbtype, Int32 ledconfig);

        /// <summary>
        /// The ODM_Q_ functions are the ones MainWindow calls: device check, version, starting the
        /// update, status, progress and reset.
        /// </summary>
        [DllImport("ODM_Q_Library.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool ODM_Q_GetBRIVERIADevice();
        [DllImport("ODM_Q_Library.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool ODM_Q_GetITEDevice();
        /// <summary>
        /// Returns a pointer to an ANSI string, which the caller copies with
        /// Marshal.PtrToStringAnsi.
        /// </summary>
        [DllImport("ODM_Q_Library.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ODM_Q_GetFWVersion();
        [DllImport("ODM_Q_Library.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ODM_Q_GetFWVersion_OEM();
        [DllImport("ODM_Q_Library.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern byte ODM_Q_PreupdateStatus();
        [DllImport("ODM_Q_Library.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ODM_Q_MainUpdateTask(String path);
        [DllImport("ODM_Q_Library.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ODM_Q_FlashStatus();
        [DllImport("ODM_Q_Library.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ODM_Q_FlashProgress(int status);
        [DllImport("ODM_Q_Library.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ODM_Q_FlashReset();

        /// <summary>
        /// Queries Win32_Battery through WMI and returns EstimatedChargeRemaining as a percentage,
        /// or -1 when no instance reports a parsable value.
        /// </summary>
        public int battery()
        {
            // -1 remains when there is no battery instance, as on a desktop, or when no value
            // parses as an integer.
            int percent = -1;
            int charge;
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * FROM Win32_Battery"))
            using (ManagementObjectCollection results = searcher.Get())
            foreach (var instance in results)
            {
                foreach (var attribute in instance.Properties)
                {
                    if (attribute.Name == "EstimatedChargeRemaining")
                    {
                        Console.WriteLine("estimate power");
                        try
                        {
                            // A failed TryParse leaves the previous value; a null property value
                            // makes ToString throw, and the catch turns that into 0.
                            if (int.TryParse(attribute.Value.ToString(), out charge))
                            {
                                percent = charge;
                            }
                        }
                        catch
                        {
                            percent = 0;
                        }
                    }
                }
            }
            return percent;
        }
    }
}
