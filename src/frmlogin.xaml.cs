using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Data.SQLite;
using System.Xml;
using FenroRex.Utilities;
using Microsoft.Win32;

namespace FenroRex
{
    /// <summary>
    /// Interaction logic for frmLogin.xaml
    /// </summary>
    public partial class frmLogin : Window
    {
        /// <summary>
        /// User ID value that Window_Loaded treats specially: when the config file holds this name,
        /// it is not shown in the user ID box and its password is not kept.
        /// </summary>
        const string EMERGENCY_USER_NAME = "emergency";

        /// <summary>
        /// Reassigned by each using block below and disposed at the end of that block, so no open
        /// connection carries over between methods.
        /// </summary>
        private SQLiteConnection conn;
        /// <summary>
        /// Static and shared with other code. The second constructor and btnOk_Click reset it to
        /// false, and Window_Closing sets it to true when the OK path did not finish.
        /// </summary>
        public static bool bis_Cancelled;
        /// <summary>
        /// StoreLoginInfo sets this to true after writing the Login row. Window_Closing reads it to
        /// decide whether the close counts as a cancel.
        /// </summary>
        private bool bis_btnOk = false;
        /// <summary>
        /// Filled from the config file in Window_Loaded, and later passed to SilentLogin by
        /// Window_ContentRendered.
        /// </summary>
        private string userId = string.Empty;
        private string password = string.Empty;
        /// <summary>
        /// Stays null when the parameterless constructor is used. Only btnConfigure_Click checks it
        /// for null; the other handlers rely on the second constructor having set it.
        /// </summary>
        private frmMain frmMain = null;
        private bool wasLastSilentLoginSuccessful;

        public frmLogin()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Resets the shared cancel flag so a value left over from an earlier login window does not
        /// leak into this one.
        /// </summary>
        public frmLogin(bool wasLastSilentLoginSuccessful, frmMain frmMain)
        {
            InitializeComponent();
            this.wasLastSilentLoginSuccessful = wasLastSilentLoginSuccessful;
            this.frmMain = frmMain;
            bis_Cancelled = false;          
        }

        /// <summary>
        /// Clears old error labels first so stale messages don't linger. When the emergency box is
        /// checked (or IsChecked is null), it returns true without any checks. The user ID is
        /// checked before the password, so at most one error shows; whitespace-only input counts as
        /// empty because of Trim.
        /// </summary>
        private bool Validate_Fields()
        {
            lblErrorUserId.Content = lblErrorPassword.Content = string.Empty;
            if (chkIsEmergency.IsChecked == false)
            {
                if (txtUserId.Text.Trim().Length == 0)
                {
                    lblErrorUserId.Content = "User ID is not Provided.";
                    return false;
                }
                else
                {
                    if (txtPassword.Password.Trim().Length == 0)
                    {
                        lblErrorPassword.Content = "Password is not Provided.";
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Locates the config folder through the DBSourceDir registry value, pre-fills the stored
        /// credentials from the XML file, and then sets the emergency box from the database.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            const string userRoot = "HKEY_LOCAL_MACHINE";
            const string subkey = "SOFTWARE\\Zaltero ELSAVO-Client\\Config\\";
            const string keyDir = userRoot + "\\" + subkey;
            string strRegistryValueData = (string)Registry.GetValue(keyDir, "DBSourceDir", "Return this default if NoSuchName does not exist.");
           
            //*************************************************************
            //                  Read User Info from Config File
            //*************************************************************
            XmlTextReader xmlreader = new XmlTextReader(strRegistryValueData + "\\" +
                                                     "HLFenroRex_config.xml");
            if (xmlreader != null)
            {
                // Nulling the resolver stops the reader from fetching external DTDs or entities
                // referenced by the file.
                xmlreader.XmlResolver = null;
                while (xmlreader.Read())
                {
                    if (xmlreader.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        if (xmlreader.Name == "HLServer_UserId")
                        {
                            // ReadString returns the element text and leaves the reader on the end
                            // tag. The next Read moves past it, and because the password test
                            // below is a separate if, a directly following password element is
                            // handled in the same pass.
                            userId = xmlreader.ReadString();
                            if (userId != EMERGENCY_USER_NAME)
                            {
                                txtUserId.Text = userId;
                            }
                            xmlreader.Read();
                        }
                        if (xmlreader.Name == "HLServer_Password")
                        {
                            if (userId != EMERGENCY_USER_NAME)
                            {
                                // Depends on the user ID element coming before the password
                                // element, since userId must already be set. For the emergency
                                // name, password stays empty, which later makes SilentLogin return
                                // early.
                                password = xmlreader.ReadString();
                            }
                            xmlreader.Read();
                        }
                    }
                }
                xmlreader.Close();
            }

            // The password is set before Open so the encrypted database can be read.
            using (conn = new SQLiteConnection(frmMain.connstr))
            {
                conn.SetPassword("<db-password>");
                // Initialize the connection  (aliased to conn)
                conn.Open();
                SQLiteCommand _Command = conn.CreateCommand();
                _Command.CommandText = "Select count(*) from Login where is_EmergencyMode ='true'";
                object count = _Command.ExecuteScalar();
                conn.Close();
                // COUNT(*) comes back as a boxed integer, so it is parsed through its text form.
                // Example: one emergency row gives 1, and the box is checked.
                int current_count = int.Parse(count.ToString());
                if (current_count > 0)
                {
                    // Checking the box raises chkIsEmergency_Checked, which clears and disables
                    // the user ID text loaded just above.
                    chkIsEmergency.IsChecked = true;
                }
                else
                {
                    chkIsEmergency.IsChecked = false;
                }
            }
        }

        private void chkIsEmergency_Checked(object sender, RoutedEventArgs e)
        {
            // Disables the boxes and clears their contents. chkIsEmergency_Unchecked re-enables
            // them but does not restore the text.
            txtUserId.IsEnabled = txtPassword.IsEnabled = false;
            txtUserId.Text = txtPassword.Password = string.Empty;
            lblErrorUserId.Content = lblErrorPassword.Content = string.Empty;            
        }

        /// <summary>
        /// Runs on every close, including the Close() inside StoreLoginInfo. In that case bis_btnOk
        /// is already true, so the cancel flag stays false.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!bis_btnOk)
                bis_Cancelled = true;
            frmMain.SetNotificationIconMenuItemsStateAsLogout();
        }

        /// <summary>
        /// Override the preview key down event, since the invalid char key press event comes as
        /// Shift+D1, Shift+D2 etc. We cant ignore the shift key press events since we should
        /// allow the user to type capital letters, so we Know that the user has pressed invalid
        /// char, when the shift key is held down and user pressed D1,D2 keys to type invalid
        /// chars. 
        /// </summary>
        private void txtPassword_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.ToString() == "\r")
            {
                btnOk_Click(this, e);
            }
            else
                if (Validate_Char(e.Key.ToString()))
                    e.Handled = true;
        }

        /// <summary>
        /// Validate the chars, the user has typed in password box.
        /// </summary>
        private bool Validate_Char(string str)
        {
            // Compares the whole string to single symbols, so any multi-character text returns
            // false. This list includes '-', which the user ID filter allows.
            if ((str.Equals("!") || str.Equals("$") || str.Equals("#") || str.Equals("@") || str.Equals("|")
                || str.Equals("+") || str.Equals("%") || str.Equals("^") || str.Equals("&") || str.Equals("*")
                || str.Equals("(") || str.Equals(")") || str.Equals("-") || str.Equals("=")
                || str.Equals("{") || str.Equals("}") || str.Equals("[") || str.Equals("]") || str.Equals(":") || str.Equals(";")
                || str.Equals("'") || str.Equals("\"") || str.Equals(",") || str.Equals("<")
                || str.Equals(">") || str.Equals("?") || str.Equals("/") || str.Equals("\\") || str.Equals("`") || str.Equals("~")))
                return true;
            else return false;

        }

        /// <summary>
        /// Writes the database row first, then the config file. Validation failure only leaves the
        /// window open with an error label. Any exception shows a message and ends the process with
        /// exit code 0.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Validate_Fields())
                {
                    // StoreLoginInfo calls Close before StoreUserCredentials runs. Close does not
                    // stop this method, so the XML file is still written afterwards.
                    StoreLoginInfo(txtUserId.Text.Trim(), txtPassword.Password.Trim(), chkIsEmergency.IsChecked);
                    StoreUserCredentials(txtUserId.Text.Trim(), txtPassword.Password.Trim(), chkIsEmergency.IsChecked);
                }
                else
                    bis_btnOk = false;
                bis_Cancelled = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Following Exception Occured: " + ex.Message, "ZalteRo Desktop Alert", MessageBoxButton.OK, MessageBoxImage.Error);
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Closing the login window first runs Window_Closing, marking the login as cancelled, and
        /// then the main window is closed.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            this.frmMain.Close();
        }

        private void chkIsEmergency_Unchecked(object sender, RoutedEventArgs e)
        {
            txtUserId.IsEnabled = txtPassword.IsEnabled = true;
        }

        /// <summary>
        /// Lets Enter submit from the user ID box without a button press.
        /// </summary>
        private void txtUserId_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnOk_Click(this, e);
            }
        }

        private void txtPassword_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnOk_Click(this, e);
            }
        }

        /// <summary>
        /// Marking the input as handled keeps the character out of the text box. The symbol set
        /// matches Validate_Char except that '-' is allowed here.
        /// </summary>
        private void txtUserId_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            string str = e.Text;
            if ((str.Equals("!") || str.Equals("$") || str.Equals("#") || str.Equals("@") || str.Equals("|")
                || str.Equals("+") || str.Equals("%") || str.Equals("^") || str.Equals("&") || str.Equals("*")
                || str.Equals("(") || str.Equals(")") || str.Equals("=")
                || str.Equals("{") || str.Equals("}") || str.Equals("[") || str.Equals("]") || str.Equals(":") || str.Equals(";")
                || str.Equals("'") || str.Equals("\"") || str.Equals(",") || str.Equals("<")
                || str.Equals(">") || str.Equals("?") || str.Equals("/") || str.Equals("\\") || str.Equals("`") || str.Equals("~")))
                e.Handled = true;
        }

        private void txtPassword_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            if (Validate_Char(e.Text))
                e.Handled = true;
        }

        private void btnConfigure_Click(object sender, RoutedEventArgs e)
        {
            if (this.frmMain != null)
                this.frmMain.ShowConfigurationForm();
        }

        #region private methods

        /// <summary>
        /// Treats Login as a one-row table: it inserts when the table is empty, and otherwise
        /// updates every row, since the UPDATE has no WHERE. Example: an empty table, no emergency,
        /// and user "bob" gives an insert with is_EmergencyMode 'false' and is_Loggedin 'true'. In
        /// emergency mode, an insert writes fixed placeholder credentials, while an update leaves
        /// the stored credentials unchanged.
        /// </summary>
        private void StoreLoginInfo(string username, string password, bool? isEmergency)
        {
            bool alreadyExisted = false;
            //*************************************************************
            //                          Storing Login Info.
            //*************************************************************
            using (conn = new SQLiteConnection(frmMain.connstr))
            {
                conn.SetPassword("<db-password>");
                // Initialize the connection  (aliased to conn)
                conn.Open();
                SQLiteCommand _Command = conn.CreateCommand();
                _Command.CommandText = "Select count(*) from Login";
                object count = _Command.ExecuteScalar();
                int current_count = int.Parse(count.ToString());
                if (current_count <= 0)
                {
                    if (isEmergency == true)
                        _Command.CommandText = "insert into Login(UserId,Password,is_EmergencyMode,is_Loggedin) " +
                                               "values('_hl_emerg_user_','_hl_emerg_user_','true','true')";
                    else
                    {
                        _Command.CommandText = "insert into Login(UserId,Password,is_EmergencyMode,is_Loggedin) " +
                                               "values(@UserId,@Password,'false','true')";
                        _Command.Parameters.AddWithValue("@UserId", username);
                        _Command.Parameters.AddWithValue("@Password", password);
                    }
                }
                else
                {
                    if (isEmergency == true)
                        _Command.CommandText = "Update Login set is_Loggedin='true',is_EmergencyMode='" +
                                               (isEmergency == true ? "true" : "false") + "'";
                    else
                    {
                        _Command.CommandText = "Update Login set UserId=@UserId,Password=@Password,is_Loggedin='true'," +
                                               "is_EmergencyMode='" + (isEmergency == true ? "true" : "false") + "'";
                        _Command.Parameters.AddWithValue("@UserId", username);
                        _Command.Parameters.AddWithValue("@Password", password);
                    }
                }

                _Command.ExecuteNonQuery();
                conn.Close();
            }

            // Only ever sets the main window's emergency flag; this method never clears it.
            if (isEmergency == true)
                frmMain.b_isEmergency = true;
            bis_btnOk = true;
            if (!alreadyExisted)
            {
                if (isEmergency == true)
                    frmMain.strUserName = "Emergency User";
                else
                    frmMain.strUserName = username;
                // alreadyExisted is never changed in this method, so this branch closes the
                // window.
                Close();
            }
            else
                bis_btnOk = false;
            // For an emergency login the display name is "Emergency User", and the password passed
            // on is the trimmed, cleared text box.
            UserInfo.SetUserInfo(frmMain.strUserName, password, frmMain.b_isEmergency);
        }

        /// <summary>
        /// Runs only when isEmergency is exactly false, so emergency and null states leave the file
        /// alone. Only direct children of the root element are rewritten, which are the same names
        /// Window_Loaded reads back on the next start.
        /// </summary>
        private void StoreUserCredentials(string username, string password, bool? isEmergency)
        {
            if (isEmergency == false)
            {
                const string userRoot = "HKEY_LOCAL_MACHINE";
                const string subkey = "SOFTWARE\\Zaltero ELSAVO-Client\\Config\\";
                const string keyDir = userRoot + "\\" + subkey;
                string strRegistryValueData = (string)Registry.GetValue(keyDir, "DBSourceDir", "Return this default if NoSuchName does not exist.");

                //*************************************************************
                //                  Write User Info to Config File
                //*************************************************************
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.XmlResolver = null;
                // Loads the whole document so the other nodes survive the save below unchanged.
                xmldoc.Load(strRegistryValueData + "\\" + "HLFenroRex_config.xml");
                XmlNode rootNode = xmldoc.DocumentElement;
                    foreach (XmlNode node in rootNode.ChildNodes)
                    {
                        if (node.Name == "HLServer_UserId")
                        {
                            node.InnerText = username;
                        }
                        else if (node.Name == "HLServer_Password")
                        {
                            node.InnerText = password;
                        }
                        else if (node.Name == "HLUser_LoggedIn")
                        {
                             // Written as lower-case "true" rather than True.
                             node.InnerText = bool.TrueString.ToLower();
                        }
                    }
                    xmldoc.Save(strRegistryValueData + "\\" + "HLFenroRex_config.xml");
            }
        }

        /// <summary>
        /// Repeats the OK path without field validation and always as a non-emergency login.
        /// Missing stored credentials make it do nothing, leaving the window open for manual entry.
        /// </summary>
        private void SilentLogin(string username, string password)
        {
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                return;
            }

            StoreLoginInfo(username, password, false);

            StoreUserCredentials(username, password, false);
        }

        #endregion

        /// <summary>
        /// Fires after the first render, which is after Window_Loaded has read userId and password.
        /// A successful silent login then closes the window through StoreLoginInfo.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (wasLastSilentLoginSuccessful)
            {
                SilentLogin(userId, password);
            }
        }
    }
}
