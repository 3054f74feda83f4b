/*
 * Edits the client's server settings. On load it reads address, port, user and password from an
 * XML file in the directory named by the registry value DBSourceDir. On save it validates the
 * fields, rewrites that file and updates the Login, Settings and ServiceInit tables in the SQLite
 * database at frmMain.connstr. The static flags bisCancelled and b_isCalledMain are shared by
 * every instance and tell the main window how the form ended and whether to call onConfigMain.
 * Window_Loaded must run before a save, because it sets the directory that the attachment path is
 * built from.
 */
namespace FenroRex
{
    using System;
    using System.Data.SQLite;
    using System.Diagnostics;
    using System.IO;
    using System.Management;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Diagnostics.Eventing.Reader;
    using System.Net.NetworkInformation;

    using System.Security.AccessControl;
    using System.Security.Principal;
    using Microsoft.Win32;
    using System.Xml;

    /// <summary>
    /// Interaction logic for frmConfigureService.xaml
    /// </summary>
    public partial class frmConfigureService : Window
    {
        /// <summary>
        /// Written as HLServer_ServiceName and appended after "@" to the user id stored in
        /// Settings.
        /// </summary>
        private const string SERVICE_NAME = "elsavo";
        /// <summary>
        /// Static, so one value for all instances: set true when the form is cancelled or closed by
        /// the window, and false only after a successful save.
        /// </summary>
        public static bool bisCancelled = false;
        /// <summary>
        /// Static; when true, closing or saving calls frmMain.onConfigMain so the main window can
        /// react.
        /// </summary>
        public static bool b_isCalledMain = false;
        /// <summary>
        /// Set by Window_Loaded from the registry, and GetAttachmentPath builds on it, so before
        /// loading the attachment path is just "\Attachment".
        /// </summary>
        private string fenroRexDirectoryPath = String.Empty;
        /// <summary>
        /// Written unchanged as HLServer_Carrier_Name; the loader skips that element, so the form
        /// never changes it.
        /// </summary>
        private string strCarrier = "ELSAVO Carrier";
        private string strUser;
        private string strPass;
        /// <summary>
        /// Set as a side effect of GetFenroRexDirectoryPath and used by Window_Loaded as the
        /// directory of the config file.
        /// </summary>
        private string strregKey;

        /// <summary>
        /// Kept so that a second About click can close the old window before it opens a new one.
        /// </summary>
        private frmAbout frmAbt;

        private frmMain frmMain;

        //This Event is used by frmMain for Showing Balloon.
        public event ShowNotificationBalloon ShowNotificationBalloon;

        /// <summary>
        /// Used as both user name and password when the emergency checkbox is checked, and to
        /// detect a saved emergency login on load.
        /// </summary>
        private const string EMERGENCY_USER_NAME = "emergency";

        /// <summary>
        /// Leaves frmMain null, so the main-window callbacks that check for null are skipped.
        /// </summary>
        public frmConfigureService()
        {
            InitializeComponent();
        }

        public frmConfigureService(frmMain frmMain)
        {
            this.frmMain = frmMain;
            InitializeComponent();
        }

        /// <summary>
        /// Checks the fields in order and stops at the first failure. Empty fields are reported in
        /// lblErr, while a bad port opens a message box instead. Returns true only when every check
        /// passes.
        /// </summary>
        private bool Validate_Fields()
        {
            // Clears an earlier message so that a passing run leaves no stale error.
            lblErr.Content = string.Empty;

            if (txtServerAddress.Text.Trim().Length == 0)
            {
                lblErr.Content = "Server Address can't be empty";
                return false;
            }

            if (txtPort.Text.Trim().Length == 0)
            {
                lblErr.Content = "Port can't be empty";
                return false;
            }
           
            // Rejects more than five characters before parsing, e.g. "123456"; "65536" passes here
            // but fails the range test below.
            if (txtPort.Text.Length > 5)
            {
                MessageBox.Show("Invalid Port.", "ZalteRo Desktop Alert", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            Int32 port;
            // Valid ports are 1 to 65535; TryParse fails on text such as "80a", and "0" or "-5"
            // fail the range test.
            bool isNumeric = Int32.TryParse(txtPort.Text, out port);
            if (isNumeric == false || port < 1 || port > 65535)
            {
                MessageBox.Show("Invalid Port.", "ZalteRo Desktop Alert", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            if (txtUserId.Text.Trim().Length == 0)
            {
                lblErr.Content = "User name can't be empty";
                return false;
            }

            // Trims only for the emptiness test; the password is saved as typed.
            if(txtPassword.Password.Trim().Length == 0)
            {
                lblErr.Content = "Password can't be empty";
                return false;
            }

            return true;
        }

        private bool IsIPv4(string value)
        {
            string[] octets = value.Split('.');
            if (octets.Length != 4)
            {
                return false;
            }
            int number;
            foreach (var item in octets)
            {
                if (int.TryParse(item, out number))
                {
                    if ((!number.ToString().Length.Equals(item.Length)) || (number < 0 || number > 255))
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Opens the link with the shell's default handler. If that fails, it shows the error and
        /// ends the whole process with exit code 0, not just this window.
        /// </summary>
        private void lblHelp_Click(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.ToString()));
                e.Handled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Following Exception Occured: " + ex.Message, "ZalteRo Desktop Alert", MessageBoxButton.OK, MessageBoxImage.Error);
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Starting a mailto URI hands it to the default mail client; a failure only shows a
        /// message.
        /// </summary>
        private void lblSupport_Click(object sender, EventArgs e)
        {
            try
            {
                Process p = new Process();
                p.StartInfo.FileName = "mailto:support@helpdesk.example?subject=ZalteRo Support";
                p.Start();
            }
            catch (System.Exception x)
            {
                MessageBox.Show("Following Error Occured: " + x.Message, "ZalteRo Desktop Alert", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Window Loaded event. this function is used to load. Default is loaded with Saved XMLServerSettings.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Window Loaded event argument</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Any failure while loading shows the error and closes the form.
            try
            {
                string strUserId = string.Empty;
                string strPassword = string.Empty;
                fenroRexDirectoryPath = this.GetFenroRexDirectoryPath();
                string strAttach = this.GetAttachmentPath();  //attachment path
                // Creates the Attachment folder under the registry directory if it is missing, so
                // the path saved later exists.
                if (!Directory.Exists(strAttach))
                {
                    Directory.CreateDirectory(strAttach);
                }

                if (File.Exists(fenroRexDirectoryPath + "\\HLFenroRex_config.xml"))
                {
                    // GetFenroRexDirectoryPath has just set strregKey to the same directory that
                    // fenroRexDirectoryPath holds, so this opens the file checked above.
                    using (XmlTextReader reader = new XmlTextReader(strregKey + "\\HLFenroRex_config.xml"))
                    {
                        if (reader != null)
                        {
                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    // The carrier name is read past and not shown, because save
                                    // always writes strCarrier.
                                    if (reader.Name == "HLServer_Carrier_Name")
                                    {
                                        reader.Read();
                                    }
                                    else if (reader.Name == "HLServer_Address")
                                    {
                                        // ReadString returns the element's text content, and the
                                        // Read that follows moves past the element before the loop
                                        // continues.
                                        txtServerAddress.Text = reader.ReadString();
                                        reader.Read();
                                    }
                                    else if (reader.Name == "HLServer_Port")
                                    {
                                        txtPort.Text = reader.ReadString();
                                        reader.Read();
                                    }
                                    else if (reader.Name == "HLServer_UserId")
                                    {
                                        // User id and password are trimmed here, unlike address
                                        // and port.
                                        txtUserId.Text = reader.ReadString().Trim();
                                        strUserId = txtUserId.Text;
                                        reader.Read();
                                    }
                                    else if (reader.Name == "HLServer_Password")
                                    {
                                        txtPassword.Password = reader.ReadString().Trim();
                                        strPassword = txtPassword.Password;
                                        reader.Read();
                                    }
                                }
                            }
                            reader.Close();
                        }

                        // Runs after the whole file is read. It can only check the box, never
                        // uncheck it.
                        this.SetEmergencyUserCheckbox(strUserId, strPassword);
                    }
                }
            }
            catch (Exception x)
            {
                MessageBox.Show("Following Exception Occured: " + x.Message, "ZalteRo Desktop Alert", MessageBoxButton.OK, MessageBoxImage.Error);
                this.Close();
            }
        }

        /// <summary>
        /// Window closing event. It is used to close this form
        /// </summary>
        /// <param name="sender">sender objcte</param>
        /// <param name="e">Window Closing event</param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

            // Raises ShowNotificationBalloon for any subscriber before the form goes away.
            if (this.ShowNotificationBalloon != null)
            {
                this.ShowNotificationBalloon(this);
            }

            // btnSave_Click detaches this handler while it closes the form, so reaching here means
            // the form closed without saving; the result is therefore marked cancelled.
            frmMain.frmConfigService = null;
            bisCancelled = true;

            // Notifies the main window only when it opened this form and a reference to it exists.
            if (b_isCalledMain && this.frmMain != null)  //This form is Called from Main form
            {
                this.frmMain.onConfigMain(this);
            }
        }

        /// <summary>
        /// Canecl button click event. Used to close this form.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Button Click event argument</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Close raises Closing before it returns, so Window_Closing, when attached, runs
            // before the lines below.
            bisCancelled = true;
            this.Close();
            frmMain.frmConfigService = null;

            if (b_isCalledMain && this.frmMain != null)  //This form is Called from Main form
            {
                this.frmMain.onConfigMain(this);
            }
        }
        /// <summary>
        /// Enter key press event in server Address field.
        /// Intialize save button click event
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Key Event argument</param>
        private void txtServerAddress_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter here triggers the same save as the Save button, including validation.
            if (e.Key == Key.Return)
            {
                this.btnSave_Click(this, e);
            }
        }

        /// <summary>
        /// Enter key press event in Port field.
        /// Intialize save button click event
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Key Event argument</param>
        private void txtPort_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.btnSave_Click(this, e);
            }
        }

        /// <summary>
        /// Enter triggers a save, as in the other fields.
        /// </summary>
        private void txt6_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSave_Click(this, e);
            }
        }
        
        private void txtUserId_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSave_Click(this, e);
            }
        }
        /// <summary>
        /// Save button click event. Used to save the entered field in xml file.
        /// This function also removed the server config table and insert the changed entry in this table.
        /// This function also reset the settings is activated to false, User Login is set to false in this table.
        /// This function is designed to reload the inits(from main form) and exit the settings page.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">event argument</param>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Detaches Window_Closing so that the Close after a successful save neither marks
                // the form cancelled nor raises the balloon. The finally block reattaches it
                // whether validation fails, a step throws or the save succeeds.
                this.Closing -= Window_Closing;
                if (this.Validate_Fields())
                {
                    // GetValue returns the third argument when the value name is missing and null
                    // when the key is missing. Otherwise the result is the directory holding the
                    // config file that Window_Loaded reads.
                    string strDBSourceDir = (string)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Zaltero ELSAVO-Client\\Config\\", "DBSourceDir", "Return this default if NoSuchName does not exist.");

                    // Emergency mode is cleared in every Login row before anything else is
                    // written, so it stays cleared even if a later step fails.
                    using (SQLiteConnection conn = new SQLiteConnection(frmMain.connstr))
                    {
                        conn.SetPassword("<db-password>");
                        conn.Open();
                        // create a new SQL command
                        SQLiteCommand cmd = conn.CreateCommand();
                        cmd.CommandText = "update Login set is_EmergencyMode='false'";
                        cmd.ExecuteNonQuery();
                        conn.Close();
                    }

                    // Overwrites the whole settings file; with a null encoding the writer uses
                    // UTF-8.
                    using (XmlTextWriter writer = new System.Xml.XmlTextWriter(strDBSourceDir + "\\HLFenroRex_config.xml", null))
                    {
                        writer.WriteStartDocument();
                        writer.WriteStartElement("XMPPClient_ServerSettings");
                        writer.WriteStartElement("HLServer_Carrier_Name");
                        writer.WriteString(strCarrier);
                        writer.WriteEndElement();
                        // Puts each element on its own line. Window_Loaded matches elements by
                        // name, so neither order nor spacing matters to it.
                        writer.WriteWhitespace("\n");
                        writer.WriteStartElement("HLServer_Address");
                        writer.WriteString(txtServerAddress.Text);
                        writer.WriteEndElement();
                        writer.WriteWhitespace("\n");
                        writer.WriteStartElement("HLServer_Port");
                        writer.WriteString(txtPort.Text);
                        writer.WriteEndElement();
                        writer.WriteWhitespace("\n");
                        writer.WriteStartElement("HLServer_ServiceName");
                        writer.WriteString(SERVICE_NAME);
                        writer.WriteEndElement();
                        writer.WriteWhitespace("\n");
                        writer.WriteStartElement("HLServer_UserId");
                        writer.WriteString(txtUserId.Text);
                        writer.WriteEndElement();
                        writer.WriteWhitespace("\n");
                        writer.WriteStartElement("HLServer_Password");
                        writer.WriteString(txtPassword.Password);
                        writer.WriteEndElement();
                        writer.WriteWhitespace("\n");
                        writer.WriteStartElement("HLUser_LoggedIn");
                        // Always "true", since TrueString lower-cased gives "true".
                        writer.WriteString(Boolean.TrueString.ToLower());
                        writer.WriteEndElement();
                        writer.WriteWhitespace("\n");
                        writer.WriteStartElement("HLServer_Attachment_Path");
                        // Built from the directory found on load, which comes from the same
                        // registry value as strDBSourceDir.
                        writer.WriteString(this.GetAttachmentPath());
                        writer.WriteEndElement();
                        writer.WriteWhitespace("\n");
                        writer.WriteEndElement();
                        writer.WriteEndDocument();
                        writer.Close();
                    }
                    MessageBox.Show("Settings Saved", "ZalteRo Desktop Alert", MessageBoxButton.OK, MessageBoxImage.Information);
                    // When the main window opened the form, the save also deactivates Settings,
                    // marks it for reset, and logs out every Login row.
                    if (b_isCalledMain)
                    {
                        using (SQLiteConnection conn = new SQLiteConnection(frmMain.connstr))
                        {
                            conn.SetPassword("<db-password>");
                            conn.Open();
                            // create a new SQL command
                            SQLiteCommand cmd = conn.CreateCommand();
                            // There is no WHERE clause, so every Settings row changes.
                            cmd.CommandText = "update Settings set isActivated='False',is_Reset='True'";
                            cmd.ExecuteNonQuery();
                            conn.Close();
                        }
                        using (SQLiteConnection conn = new SQLiteConnection(frmMain.connstr))
                        {
                            conn.SetPassword("<db-password>");
                            conn.Open();
                            // create a new SQL command
                            SQLiteCommand cmd = conn.CreateCommand();
                            cmd.CommandText = "update Login set is_Loggedin='false',is_EmergencyMode='false'";
                            cmd.ExecuteNonQuery();
                            conn.Close();
                        }
                    }
             
                    //Update Reload table
                    using (SQLiteConnection conn = new SQLiteConnection(frmMain.connstr))
                    {
                        conn.SetPassword("<db-password>");
                        conn.Open();
                        SQLiteCommand cmd = conn.CreateCommand();
                        // Deletes all rows first, so ServiceInit ends with exactly one row whose
                        // is_Reload is 'True'.
                        cmd.CommandText = "DELETE FROM ServiceInit";
                        cmd.ExecuteNonQuery();
                        cmd = conn.CreateCommand();
                        cmd.CommandText = "INSERT INTO ServiceInit(is_Reload) VALUES('True')";
                        cmd.ExecuteNonQuery();
                        conn.Close();
                    }

                    using (SQLiteConnection conn = new SQLiteConnection(frmMain.connstr))
                    {
                        conn.SetPassword("<db-password>");
                        conn.Open();
                        // create a new SQL command
                        SQLiteCommand cmd = conn.CreateCommand();
                        // Settings keeps the full id, e.g. "jdoe" becomes "jdoe@elsavo". Login
                        // below keeps the bare user id and the password. Parameters keep the typed
                        // text out of the SQL string.
                        cmd.CommandText = "update Settings set UserId =@UserId";
                        cmd.Parameters.Add(new SQLiteParameter("@UserId", txtUserId.Text + "@" + SERVICE_NAME));
                        cmd.ExecuteNonQuery();

                        cmd = conn.CreateCommand();
                        cmd.CommandText = "update Login set UserId =@UserId,Password =@Pass";
                        cmd.Parameters.Add(new SQLiteParameter("@UserId", txtUserId.Text));
                        cmd.Parameters.Add(new SQLiteParameter("@Pass", txtPassword.Password));
                        cmd.ExecuteNonQuery();
                        conn.Close();
                    }
                    // The outcome is set before Close, and because Window_Closing is detached,
                    // bisCancelled stays false.
                    frmMain.frmConfigService = null;
                    bisCancelled = false;
                    this.Close();

                    // frmMain is used here without a null check, so this path needs the form to
                    // have been built with the frmMain constructor.
                    if (b_isCalledMain == true)
                    {
                        this.frmMain.onConfigMain(this);
                    }
                }
            }
            catch (Exception x)
            {
                // On failure the form stays open, and writes made before the exception, such as
                // the XML file, stay in place.
                MessageBox.Show("Following Exception Occured: " + x.Message, "ZalteRo Desktop Alert", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                this.Closing += Window_Closing;
            }
        }

        /// <summary>
        /// Blocks each listed symbol as it is typed, "@" among them, while "-", "." and "_" still
        /// pass. Only input that equals one symbol exactly is blocked.
        /// </summary>
        private void txtUserId_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            string str = e.Text;
            if (str.Equals("!") || str.Equals("$") || str.Equals("#") || str.Equals("@") || str.Equals("|") || str.Equals("+") || str.Equals("%") || str.Equals("^") || str.Equals("&") || str.Equals("*") || str.Equals("(") || str.Equals(")") || str.Equals("=") || str.Equals("{") || str.Equals("}") || str.Equals("[") || str.Equals("]") || str.Equals(":") || str.Equals(";") || str.Equals("'") || str.Equals("\"") || str.Equals(",") || str.Equals("<") || str.Equals(">") || str.Equals("?") || str.Equals("/") || str.Equals("\\") || str.Equals("`") || str.Equals("~"))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same list as the user id filter plus "-"; returns true for a character that must be
        /// blocked.
        /// </summary>
        private bool Validate_Char(string str)
        {
            if (str.Equals("!") || str.Equals("$") || str.Equals("#") || str.Equals("@") || str.Equals("|") || str.Equals("+") || str.Equals("%") || str.Equals("^") || str.Equals("&") || str.Equals("*") || str.Equals("(") || str.Equals(")") || str.Equals("-") || str.Equals("=") || str.Equals("{") || str.Equals("}") || str.Equals("[") || str.Equals("]") || str.Equals(":") || str.Equals(";") || str.Equals("'") || str.Equals("\"") || str.Equals(",") || str.Equals("<") || str.Equals(">") || str.Equals("?") || str.Equals("/") || str.Equals("\\") || str.Equals("`") || str.Equals("~"))
            { return true; }
            else
                return false;
        }

        private void txtPassword_PreviewKeyUp_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.btnSave_Click(this, e);
            }
        }

        /// <summary>
        /// Password input refuses every character that Validate_Char lists, so "-" is blocked here
        /// although the user id allows it.
        /// </summary>
        private void txtPassword_PreviewTextInput_1(object sender, TextCompositionEventArgs e)
        {
            if (Validate_Char(e.Text))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// About Link click event
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">event argument</param>
        private void lblAbout_Click(object sender, RoutedEventArgs e)
        {
            // Keeps at most one About window: a second click closes the existing one and opens a
            // fresh one.
            if (frmAbt == null)
            {
                frmAbt = new frmAbout();
                var windowInteropHelper = new WindowInteropHelper(frmAbt);
                // The owner is the Win32 handle of the process's main window, not this form.
                windowInteropHelper.Owner = Process.GetCurrentProcess().MainWindowHandle;
                frmAbt.Show();
            }
            else
            {
                frmAbt.Close();
                frmAbt = null;
                frmAbt = new frmAbout();
                var windowInteropHelper = new WindowInteropHelper(frmAbt);
                windowInteropHelper.Owner = Process.GetCurrentProcess().MainWindowHandle;
                frmAbt.Show();
            }
        }

        private string GetFenroRexDirectoryPath()
        {
            // Also stores the result in strregKey for Window_Loaded. Returns null when the
            // registry key is missing and the default text when only the value is missing.
            strregKey = (string)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Zaltero ELSAVO-Client\\Config\\", "DBSourceDir", "Return this default if NoSuchName does not exist.");
            return strregKey;
        }

        /// <summary>
        /// Depends on fenroRexDirectoryPath, so it gives "\Attachment" until Window_Loaded has run.
        /// </summary>
        private string GetAttachmentPath()
        {
            return this.fenroRexDirectoryPath + "\\Attachment";
        }

        /// <summary>
        /// Called when EmergencyUser checkbox is checked/unchecked
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">event argument</param>
        private void chkEmergencyUser_Checked(object sender, RoutedEventArgs e)
        {
            // Both checkbox handlers pass the current state, so one method decides what the fields
            // hold.
            this.HandleEmergencyUserCheckboxState(chkEmergencyUser.IsChecked);
        }

        private void chkEmergencyUser_Unchecked(object sender, RoutedEventArgs e)
        {
            this.HandleEmergencyUserCheckboxState(chkEmergencyUser.IsChecked);
        }

        private void HandleEmergencyUserCheckboxState(bool? isChecked)
        {
            // A null (indeterminate) state counts as unchecked.
            if (isChecked.HasValue && isChecked.Value)
            {
                // Checking fills both fields with the emergency name; unchecking clears them and
                // discards whatever was typed.
                txtUserId.Text = EMERGENCY_USER_NAME;
                txtPassword.Password = EMERGENCY_USER_NAME;
            }
            else
            {
                txtUserId.Text = String.Empty;
                txtPassword.Password = String.Empty;
            }
        }

        private void SetEmergencyUserCheckbox(string userId, string password)
        {
            // Exact, case-sensitive match on the trimmed stored id.
            if (userId == EMERGENCY_USER_NAME)
            {
                this.chkEmergencyUser.IsChecked = true;
            }
        }
    }
}
