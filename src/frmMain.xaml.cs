using System;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using System.Windows;
using FenroRex.Utilities;
using Microsoft.Win32;
using Forms = System.Windows.Forms;

namespace FenroRex
{
    /// <summary>
    /// Interaction logic for frmMain.xaml. The window itself stays hidden: the program lives in
    /// the notification area through its tray icon.
    /// </summary>
    public partial class frmMain : Window
    {
        #region Declaration
        private static readonly string strDBPath = GetDBSourceDir() + "\\HLFenroRex.db";
        public static string connstr = "Data Source=" + strDBPath + ";Version=3;";
        public static string strUserName = string.Empty;
        public static bool b_isEmergency = false;
        public static frmConfigureService frmConfigService;
        private Forms.NotifyIcon notifyIcon;
        private Forms.ToolStripMenuItem mnuLogin;
        #endregion

        public frmMain()
        {
            InitializeComponent();
        }

        #region Methods

        /// <summary>
        /// Shows the tray icon, creates the database on the first run, asks for the server
        /// settings while the activation is still to be done, then starts the login.
        /// </summary>
        public void Start()
        {
            mnuLogin = new Forms.ToolStripMenuItem("Login", null, delegate { Login(); });
            Forms.ContextMenuStrip menu = new Forms.ContextMenuStrip();
            menu.Items.Add(mnuLogin);
            menu.Items.Add("Configure", null, delegate { OpenConfigurationForm(true); });
            menu.Items.Add("Exit", null, delegate { this.Close(); });
            notifyIcon = new Forms.NotifyIcon();
            notifyIcon.Icon = Properties.Resources.TaskBarIcon21;
            notifyIcon.ContextMenuStrip = menu;
            notifyIcon.Visible = true;
            SetNotificationIconMenuItemsStateAsLogout();

            try
            {
                CreateDatabase();
                if (Convert.ToInt32(ExecuteScalar("Select count(*) from Settings where isFirstTime=@Value", 1)) > 0)
                {
                    frmConfigureService.b_isCalledMain = false;
                    NewConfigurationForm().ShowDialog();
                    // frmLogin cannot load without the config file that this form saves.
                    if (frmConfigureService.bisCancelled)
                    {
                        this.Close();
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Following Exception Occured: " + ex.Message, "ZalteRo Desktop Alert", MessageBoxButton.OK, MessageBoxImage.Error);
                this.Close();
                return;
            }
            Login();
        }

        public void SetNotificationIconMenuItemsStateAsLogout()
        {
            mnuLogin.Enabled = true;
            notifyIcon.Text = "ZalteRo Desktop Alert";
        }

        private void SetNotificationIconMenuItemsStateAsLogin()
        {
            mnuLogin.Enabled = false;
            // The tray text can hold 63 characters at most.
            string strText = "ZalteRo Desktop Alert - " + UserInfo.UserName;
            notifyIcon.Text = strText.Length > 63 ? strText.Substring(0, 63) : strText;
        }

        /// <summary>
        /// Opens the server settings from the login window, or brings the open one to the front.
        /// </summary>
        public void ShowConfigurationForm()
        {
            OpenConfigurationForm(false);
        }

        /// <summary>
        /// Called when the settings form opened from the tray icon closes. A save has logged the
        /// user out and reset the activation, so the login starts again.
        /// </summary>
        public void onConfigMain(frmConfigureService frmConfig)
        {
            if (!frmConfigureService.bisCancelled)
            {
                Login();
            }
        }

        private void OpenConfigurationForm(bool isCalledMain)
        {
            if (frmConfigService != null)
            {
                frmConfigService.Activate();
                return;
            }
            frmConfigureService.b_isCalledMain = isCalledMain;
            NewConfigurationForm().Show();
        }

        private frmConfigureService NewConfigurationForm()
        {
            frmConfigService = new frmConfigureService(this);
            frmConfigService.ShowNotificationBalloon += delegate
            {
                notifyIcon.ShowBalloonTip(3000, "ZalteRo Desktop Alert", notifyIcon.Text, Forms.ToolTipIcon.Info);
            };
            return frmConfigService;
        }

        /// <summary>
        /// Shows the login window, then waits on another thread for the activation that follows it.
        /// </summary>
        private void Login()
        {
            bool wasLastSilentLoginSuccessful = Convert.ToInt32(ExecuteScalar("Select count(*) from Login where is_Loggedin=@Value", "true")) > 0;
            new frmLogin(wasLastSilentLoginSuccessful, this).ShowDialog();
            if (frmLogin.bis_Cancelled)
            {
                SetNotificationIconMenuItemsStateAsLogout();
                return;
            }

            ManualResetEvent activationEvent = new ManualResetEvent(false);
            frmActivationProgress frmActivation = new frmActivationProgress(activationEvent);
            frmActivation.Show();
            Thread threadWait = new Thread(delegate()
            {
                activationEvent.WaitOne();
                this.Dispatcher.BeginInvoke(new Action(delegate { OnActivationCompleted(frmActivation); }));
            });
            threadWait.IsBackground = true;
            threadWait.Start();
        }

        private void OnActivationCompleted(frmActivationProgress frmActivation)
        {
            if (frmActivationProgress.bis_Cancelled)
            {
                SetNotificationIconMenuItemsStateAsLogout();
            }
            else if (frmActivation.b_isOk)
            {
                ExecuteScalar("Update Settings set isFirstTime=@Value", 0);
                SetNotificationIconMenuItemsStateAsLogin();
                notifyIcon.ShowBalloonTip(3000, "ZalteRo Desktop Alert", UserInfo.UserName + " is logged in.", Forms.ToolTipIcon.Info);
            }
            else
            {
                MessageBox.Show(frmActivation.ErrorMsg, "ZalteRo Desktop Alert", MessageBoxButton.OK, MessageBoxImage.Error);
                SetNotificationIconMenuItemsStateAsLogout();
            }
        }

        private static string GetDBSourceDir()
        {
            const string keyDir = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Zaltero ELSAVO-Client\\Config\\";
            return (string)Registry.GetValue(keyDir, "DBSourceDir", "Return this default if NoSuchName does not exist.");
        }

        /// <summary>
        /// Creates the database from the schema beside the exe when its file does not exist yet.
        /// </summary>
        private static void CreateDatabase()
        {
            if (File.Exists(strDBPath))
            {
                return;
            }
            using (SQLiteConnection conn = new SQLiteConnection(connstr))
            {
                conn.SetPassword("<db-password>");
                conn.Open();
                SQLiteCommand cmd = conn.CreateCommand();
                cmd.CommandText = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HLFenroRex.sql"));
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }

        private static object ExecuteScalar(string commandText, object value)
        {
            using (SQLiteConnection conn = new SQLiteConnection(connstr))
            {
                conn.SetPassword("<db-password>");
                conn.Open();
                SQLiteCommand cmd = conn.CreateCommand();
                cmd.CommandText = commandText;
                cmd.Parameters.AddWithValue("@Value", value);
                object oResult = cmd.ExecuteScalar();
                conn.Close();
                return oResult;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            notifyIcon.Dispose();
            Application.Current.Shutdown();
        }

        #endregion
    }
}
