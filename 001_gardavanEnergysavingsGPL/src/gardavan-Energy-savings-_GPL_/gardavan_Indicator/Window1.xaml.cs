/*
 * Shows the indicator window and remembers where it sits, storing one position per screen DPI
 * under a key in HKEY_LOCAL_MACHINE. The constructor closes other copies of the process, quits
 * when EnableIndicator is 0, and subscribes to two gEvent events. Once the native handle exists, a
 * message hook passes power, display-change and end-of-move messages to gEvent. Its DisplayChange
 * event reloads the saved position and its ExitSizeMove event saves the current one. Registry
 * failures are swallowed everywhere, so a missing key just leaves the defaults.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using ixreVik;

namespace ixtaRix
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        const string gardavanSubKey = @"SOFTWARE\SOLVIMEX\Wireless LAN Indicator\";
        const int WM_DISPLAYCHANGE = 0x007E;
        const int WM_POWERBROADCAST = 0x0218;
        const int WM_EXITSIZEMOVE = 0x0232;
        const int PBT_APMSUSPEND = 4;
        const int PBT_APMRESUMESUSPEND = 7;
        gardavanEvent gEvent = new gardavanEvent();

        public Window1()
        {
            // A new start applies the settings: the indicator already running closes
            System.Diagnostics.Process current = System.Diagnostics.Process.GetCurrentProcess();
            foreach (System.Diagnostics.Process p in System.Diagnostics.Process.GetProcessesByName(current.ProcessName))
            {
                if (p.Id != current.Id)
                {
                    p.CloseMainWindow();
                }
            }
            // Defaults to enabled. OpenSubKey returns null for a missing key, which makes GetValue
            // throw, and a non-int value makes the cast throw. Both exceptions are caught, so the
            // indicator stays on.
            int iEnableIndicator = 1;
            try
            {
                Microsoft.Win32.RegistryKey rKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(gardavanSubKey);
                iEnableIndicator = (int)rKey.GetValue("EnableIndicator", 1);
                rKey.Close();
                rKey = null;
            }
            catch
            {
            }
            if (iEnableIndicator == 0)
            {
                // Runs before InitializeComponent, so a disabled indicator never builds its
                // window.
                System.Environment.Exit(0);
            }
            InitializeComponent();
            // The hook needs a window handle, which exists only from SourceInitialized on, so it
            // can't be added here.
            this.SourceInitialized += new EventHandler(Window1_SourceInitialized);
            gEvent.DisplayChange += new EventHandler<gardavanEventArgs>(gEvent_DisplayChange);
            gEvent.ExitSizeMove += new EventHandler<gardavanEventArgs>(gEvent_ExitSizeMove);
        }

        void Window1_SourceInitialized(object sender, EventArgs e)
        {
            // WndProc returns IntPtr.Zero and never sets handled, so WPF still processes every
            // message it sees.
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(new HwndSourceHook(WndProc));
            LoadPosition();
        }

        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // For WM_POWERBROADCAST, wParam holds the power event code, so it is compared with the
            // suspend and resume constants.
            if (msg == WM_POWERBROADCAST && wParam.ToInt32() == PBT_APMSUSPEND)
            {
                gEvent.OnSuspend(wParam);
            }
            else if (msg == WM_POWERBROADCAST && wParam.ToInt32() == PBT_APMRESUMESUSPEND)
            {
                gEvent.OnResumeSuspend(wParam);
            }
            else if (msg == WM_DISPLAYCHANGE)
            {
                // For WM_DISPLAYCHANGE, lParam carries the new screen resolution.
                gEvent.OnDisplayChange(lParam);
            }
            else if (msg == WM_EXITSIZEMOVE)
            {
                // WM_EXITSIZEMOVE arrives once the user finishes dragging or resizing, so the
                // position is saved once per move rather than on every step.
                gEvent.OnExitSizeMove(lParam);
            }
            return IntPtr.Zero;
        }

        void gEvent_DisplayChange(object sender, gardavanEventArgs e)
        {
            LoadPosition();
        }

        void gEvent_ExitSizeMove(object sender, gardavanEventArgs e)
        {
            try
            {
                string sDpi = DpiSuffix();
                Microsoft.Win32.RegistryKey rKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(gardavanSubKey);
                // Left and Top are truncated to whole units. At 120 DPI they go to PosX120 and
                // PosY120, which leaves the values saved for 96 DPI untouched. If the write fails,
                // nothing is saved.
                rKey.SetValue("PosX" + sDpi, (int)this.Left);
                rKey.SetValue("PosY" + sDpi, (int)this.Top);
                rKey.Close();
                rKey = null;
            }
            catch
            {
            }
        }

        // Places the window where it was left at the current DPI; with no value saved it stays where it is
        void LoadPosition()
        {
            try
            {
                string sDpi = DpiSuffix();
                Microsoft.Win32.RegistryKey rKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(gardavanSubKey);
                object posX = rKey.GetValue("PosX" + sDpi);
                object posY = rKey.GetValue("PosY" + sDpi);
                rKey.Close();
                rKey = null;
                // Both values must exist; if only one is saved, the window keeps its current
                // place.
                if (posX != null && posY != null)
                {
                    this.Left = (int)posX;
                    this.Top = (int)posY;
                }
            }
            catch
            {
            }
        }

        // PosX/PosY at 96 DPI, the DPI after the name at any other (PosX120, PosX144, PosX192 ...)
        string DpiSuffix()
        {
            // For example, 125% scaling gives 120 pixels per inch and the suffix "120".
            int dpi = (int)System.Windows.Media.VisualTreeHelper.GetDpi(this).PixelsPerInchX;
            return (dpi == 96) ? "" : dpi.ToString();
        }
    }
}
