/*
 * Shows a settings window whose four checkboxes are stored as 0/1 integer values under one key in
 * HKEY_LOCAL_MACHINE. The constructor lets only one copy run, then wires the handlers. Loaded
 * fills every caption from string resources in a DLL and loads the saved values into the
 * checkboxes and the four snapshot fields. The click handlers keep the dependent checkboxes
 * enabled or disabled and turn Apply on only while a checkbox differs from the snapshot. Apply
 * writes the values, starts belveRia.exe and resets the snapshot; OK runs Apply only when Apply is
 * enabled.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace syviRex {
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : System.Windows.Window {
        /// <summary>
        /// Key under HKEY_LOCAL_MACHINE used for both the settings and InstallDir; the trailing
        /// backslash is ignored by the registry API.
        /// </summary>
        const string gardavanSubKey = @"SOFTWARE\SOLVIMEX\Wireless LAN Indicator\";
        /// <summary>
        /// Static so the mutex stays alive, and stays owned, for as long as the process runs.
        /// </summary>
        private static System.Threading.Mutex _mutex;
        [DllImport("user32.dll",EntryPoint = "LoadString",CharSet=CharSet.Auto)]
        private static extern int LoadString(
            IntPtr  hInstance,
            uint uID,
            StringBuilder  lpBuffer,
            int    nBufferMax
        );
        /// <summary>
        /// LoadLibrary and FreeLibrary give LoadString a module handle for the resource DLL.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint="LoadLibrary",CharSet=CharSet.Auto)]
        private static extern IntPtr LoadLibrary(string lpFileName);
        [DllImport("kernel32.dll", EntryPoint="FreeLibrary")]
        private static extern bool FreeLibrary(IntPtr hLibModule);
        [DllImport("shell32.dll")]
        static extern long ShellExecute(
            int hWnd,
            string lpOperation,
            string lpFile,
            string lpParameters,
            string lpDirectory,
            long nShowCmd
        );
        // Settings
        bool bDisplayOnlyIcon;
        /// <summary>
        /// Snapshot of the values last loaded or applied; UpdateApplyButton compares the checkboxes
        /// against these.
        /// </summary>
        bool bDisplayNonRegistered;
        bool bEnableAutoControl;
        bool bEnableIndicator;

        public MainWindow() {
            // p.Handle throws when this process cannot open another process of the same name, for
            // example one owned by another user, and that case exits at once.
            System.Diagnostics.Process[] ps = System.Diagnostics.Process.GetProcessesByName("syvirex");
            foreach (System.Diagnostics.Process p in ps) {
                try {
                    IntPtr hProcess = p.Handle;
                } catch {
                    System.Environment.Exit(0);
                }
            }
            try{
                // The Global\ prefix makes the name shared across sessions, so a copy in any
                // session blocks this one.
                _mutex = new System.Threading.Mutex(false, "Global\\__syvirex");
            } catch (Exception) {
                System.Environment.Exit(0);
            }
            try{
                // A zero timeout returns false at once when another instance holds the mutex; an
                // abandoned mutex throws and also exits.
                if (!_mutex.WaitOne(0,false)) {
                    System.Environment.Exit(0);
                }
            } catch {
                System.Environment.Exit(0);
            }
            InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(MainWindow_Loaded);
            this.Closing += new System.ComponentModel.CancelEventHandler(MainWindow_Closing);
            this.CB_DisplayNonRegistered.Click += new System.Windows.RoutedEventHandler(UpdateApplyButton);
            this.CB_DisplayOnlyIcon.Click += new System.Windows.RoutedEventHandler(UpdateApplyButton);
            this.CB_EnableAutoControl.Click +=new System.Windows.RoutedEventHandler(CB_EnableAutoControl_Click);
            this.CB_EnableIndicator.Click +=new System.Windows.RoutedEventHandler(CB_EnableIndicator_Click);
        }

        void MainWindow_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            this.Title          =   gardavanLoadString("garreza.dll",1007);
            L_EnableIndicator.Content = gardavanLoadString("garreza.dll",1009);
            TT_EnableIndicator.Content = gardavanLoadString("garreza.dll",1010);
            TB_EnableAutoControl.Text   =   gardavanLoadString("garreza.dll",1011);
            TB_DisplayOnlyIcon.Text   =   gardavanLoadString("garreza.dll",1012);
            TB_DisplayNonRegistered.Text   =   gardavanLoadString("garreza.dll",1013);
            B_Dafault.Content = gardavanLoadString("garreza.dll",1015);
            B_OK.Content = gardavanLoadString("garreza.dll",1016);
            B_Cancel.Content = gardavanLoadString("garreza.dll",1017);
            B_Apply.Content = gardavanLoadString("garreza.dll",1018);
            int iDisplayNonRegistered = 0;
            int iDisplayOnlyIcon = 1;
            int iEnableAutoControl = 1;
            int iEnableIndicator = 1;
            try{
                // OpenSubKey returns null for a missing key, and opening HKLM for writing can
                // throw without admin rights; both land in the empty catch and keep the defaults
                // above. A value that is not an int stops reading at that point, so only the
                // earlier values are loaded.
                Microsoft.Win32.RegistryKey rKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(gardavanSubKey,true);
                iDisplayNonRegistered   =   (int)rKey.GetValue("DisplayNonRegistered",0);
                iDisplayOnlyIcon = (int)rKey.GetValue("DisplayOnlyIcon",1);
                iEnableAutoControl  =   (int)rKey.GetValue("EnableAutoControl",1);
                iEnableIndicator = (int)rKey.GetValue("EnableIndicator",1);

                rKey.Close();
                rKey = null;
            }
            catch {

            }
            // Only an exact 1 counts as checked; a stored 2 shows the box as unchecked.
            CB_DisplayNonRegistered.IsChecked   =   (iDisplayNonRegistered==1);
            CB_DisplayOnlyIcon.IsChecked =   (iDisplayOnlyIcon==1);
            CB_EnableAutoControl.IsChecked  =   (iEnableAutoControl==1);
            CB_EnableIndicator.IsChecked = (iEnableIndicator==1);
            bDisplayNonRegistered   =   CB_DisplayNonRegistered.IsChecked.Value;
            bDisplayOnlyIcon = CB_DisplayOnlyIcon.IsChecked.Value;
            bEnableAutoControl  =   CB_EnableAutoControl.IsChecked.Value;
            bEnableIndicator = CB_EnableIndicator.IsChecked.Value;
            // Update Control Status
            this.CB_EnableAutoControl_Click(sender, e);
            this.CB_EnableIndicator_Click(sender, e);
        }

        void CB_EnableIndicator_Click(object sender, System.Windows.RoutedEventArgs e) {
            // With the nullable lift, this branch runs only when the box is unchecked; a null
            // IsChecked falls to the else branch.
            if (!CB_EnableIndicator.IsChecked == true) {
                CB_EnableAutoControl.IsEnabled = false;
                CB_DisplayOnlyIcon.IsEnabled = false;
                CB_DisplayNonRegistered.IsEnabled = false;
            } else {
                CB_EnableAutoControl.IsEnabled = true;
                // Display-only-icon stays locked while auto control is checked, matching
                // CB_EnableAutoControl_Click.
                CB_DisplayOnlyIcon.IsEnabled = (CB_EnableAutoControl.IsChecked==false);
                CB_DisplayNonRegistered.IsEnabled = true;
            }
            UpdateApplyButton(sender, e);
        }

        void CB_EnableAutoControl_Click(object sender, System.Windows.RoutedEventArgs e) {
            if (CB_EnableAutoControl.IsChecked == true) {
                // Auto control forces display-only-icon on and locks it; unchecking unlocks it
                // only when the indicator is enabled.
                CB_DisplayOnlyIcon.IsChecked    = true;
                CB_DisplayOnlyIcon.IsEnabled    = false;
            } else {
                if (CB_EnableIndicator.IsChecked == true) {
                    CB_DisplayOnlyIcon.IsEnabled    = true;
                }
            }
            UpdateApplyButton(sender, e);
        }

        void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // A new delegate for the same method and target compares equal, so these lines remove
            // the handlers added in the constructor.
            this.Loaded -= new System.Windows.RoutedEventHandler(MainWindow_Loaded);
            this.CB_DisplayNonRegistered.Click -= new System.Windows.RoutedEventHandler(UpdateApplyButton);
            this.CB_DisplayOnlyIcon.Click -= new System.Windows.RoutedEventHandler(UpdateApplyButton);
            this.CB_EnableAutoControl.Click -=new System.Windows.RoutedEventHandler(CB_EnableAutoControl_Click);
            this.CB_EnableIndicator.Click -= new System.Windows.RoutedEventHandler(CB_EnableIndicator_Click);
            this.Closing -= new System.ComponentModel.CancelEventHandler(MainWindow_Closing);
        }

        void OK_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Apply is enabled only while a checkbox differs from the snapshot, so unchanged
            // settings are not written again.
            if(B_Apply.IsEnabled)   Apply_Click(sender, e);
            this.Close();
        }

        void Cancel_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.Close();
        }

        void Apply_Click(object sender, System.Windows.RoutedEventArgs e) {
            try{
                int iDisplayNonRegistered   =   (CB_DisplayNonRegistered.IsChecked == true) ? 1 : 0;
                int iDisplayOnlyIcon    =   (CB_DisplayOnlyIcon.IsChecked == true) ? 1 : 0;
                int iEnableAutoControl  =   (CB_EnableAutoControl.IsChecked == true) ? 1 : 0;
                int iEnableIndicator    =   (CB_EnableIndicator.IsChecked == true) ? 1 : 0;
                // CreateSubKey opens the key or creates it when missing.
                Microsoft.Win32.RegistryKey rKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(gardavanSubKey);
                rKey.SetValue("DisplayNonRegistered",iDisplayNonRegistered);
                rKey.SetValue("DisplayOnlyIcon",iDisplayOnlyIcon);
                rKey.SetValue("EnableAutoControl",iEnableAutoControl);
                rKey.SetValue("EnableIndicator",iEnableIndicator);
                rKey.Close();
                rKey = null;
            }
            catch {
            }
            finally {
                // apply setting
                ShellExecute(
                    0,
                    "open",
                    "belveRia.exe",
                    "",
                    "",
                    1);
                // The finally block runs even when the registry write fails, so the executable is
                // still started, the snapshot takes the checkbox values and Apply is disabled.
                bDisplayNonRegistered = CB_DisplayNonRegistered.IsChecked.Value;
                bDisplayOnlyIcon = CB_DisplayOnlyIcon.IsChecked.Value;
                bEnableAutoControl = CB_EnableAutoControl.IsChecked.Value;
                bEnableIndicator = CB_EnableIndicator.IsChecked.Value;
                B_Apply.IsEnabled= false;
            }
        }

        void Dafault_Click(object sender, System.Windows.RoutedEventArgs e) {
            // These are the same defaults Loaded uses when no value is stored.
            CB_DisplayNonRegistered.IsChecked = false;
            CB_DisplayOnlyIcon.IsChecked = true;
            CB_EnableAutoControl.IsChecked = true;
            CB_EnableIndicator.IsChecked = true;
            try{
                Microsoft.Win32.RegistryKey rKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(gardavanSubKey);
                // Passing false stops DeleteValue from throwing when a value is absent, so later
                // deletes still run.
                rKey.DeleteValue("PosX", false);
                rKey.DeleteValue("PosY", false);
                rKey.DeleteValue("PosX120", false);
                rKey.DeleteValue("PosY120", false);
                rKey.DeleteValue("PosX144", false);
                rKey.DeleteValue("PosY144", false);
                rKey.DeleteValue("PosX192", false);
                rKey.DeleteValue("PosY192", false);
                // DisplayIndicator is written here at once, but the four checkbox values are saved
                // only through Apply or OK.
                rKey.SetValue("DisplayIndicator",1);
                rKey.Close();
                rKey = null;
            }
            catch {
            }
            // Rerunning both handlers fixes the enabled states for the defaults and enables Apply
            // if they differ from the snapshot.
            this.CB_EnableAutoControl_Click(sender, e);
            this.CB_EnableIndicator_Click(sender, e);
        }

        void UpdateApplyButton(object sender, System.Windows.RoutedEventArgs e) {
            if (bDisplayNonRegistered   !=   CB_DisplayNonRegistered.IsChecked.Value) {
                B_Apply.IsEnabled=true;
            } else if (bDisplayOnlyIcon !=  CB_DisplayOnlyIcon.IsChecked.Value) {
                B_Apply.IsEnabled=true;
            } else if (bEnableAutoControl   !=  CB_EnableAutoControl.IsChecked.Value) {
                B_Apply.IsEnabled=true;
            } else if (bEnableIndicator != CB_EnableIndicator.IsChecked) {
                B_Apply.IsEnabled=true;
            } else {
                B_Apply.IsEnabled=false;
            }
        }

        string gardavanLoadString(string dll,uint id) {
            // Capacity 255 is passed as nBufferMax, so LoadString cuts longer strings to fit the
            // buffer.
            StringBuilder buffer = new StringBuilder(255);
            string installDir   =   null;
            try{
                Microsoft.Win32.RegistryKey rKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(gardavanSubKey,true);
                // InstallDir is joined to the DLL name with no separator, so it must end with a
                // backslash. When it cannot be read it stays null and the name alone goes to
                // LoadLibrary, which then searches the usual DLL paths.
                installDir  =   (string)rKey.GetValue("InstallDir");
                rKey.Close();
                rKey = null;
            }
            catch {
            }
            try{
                IntPtr strHandle = LoadLibrary(installDir+dll);
                // The LoadString return value is not checked; on failure the buffer stays empty
                // and the caption gets empty text.
                LoadString(strHandle,id,buffer,buffer.Capacity);
                FreeLibrary(strHandle);
                strHandle   =   IntPtr.Zero;
            }
            catch {
                buffer  =   null;
            }
            return buffer.ToString();
        }
    }
}
