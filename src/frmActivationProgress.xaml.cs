/*
 * Shows a progress window while a background thread waits for activation to be recorded in a
 * password-protected SQLite database. On load, the worker clears the error log. Then, every 500
 * ms, it checks the service status row, the Settings table for an activated flag, and the first
 * error log row. When it finds success or a logged failure, it stores the outcome in b_isOk and
 * ErrorMsg, sets the shared ManualResetEvent, and closes the window on the UI thread. A stopped
 * service or an exception ends the program instead.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Data.SQLite;
using System.Data;
using System.Windows.Threading;


namespace FenroRex
{
    /// <summary>
    /// Interaction logic for frmActivationProgress.xaml
    /// </summary>
    public partial class frmActivationProgress : Window
    {

        #region Declaration
        SQLiteConnection conn;
        private ManualResetEvent activationProgressManualResetEvent;
        /// <summary>
        /// Static, so every instance shares one value.
        /// </summary>
        public static Boolean bis_Cancelled = false;
        /// <summary>
        /// Written by Cancel on the UI thread and read by the worker loop; volatile makes the loop
        /// see that write.
        /// </summary>
        private volatile bool b_isStopped = false;
        /// <summary>
        /// Holds true once activation is found and false once a failure is logged; ErrorMsg is
        /// empty on success and holds the logged message on failure.
        /// </summary>
        public bool b_isOk;
        public string ErrorMsg;
        #endregion
                
        /// <summary>
        /// The caller passes the event it waits on; this window sets it when polling ends or when
        /// Cancel is pressed.
        /// </summary>
        public frmActivationProgress(ManualResetEvent activationProgressManualResetEvent)
        {
            InitializeComponent();
            this.activationProgressManualResetEvent = activationProgressManualResetEvent;
            bis_Cancelled = false;
        }

        public frmActivationProgress()
        {
            InitializeComponent();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // This flag is static; the constructor resets it for each new window.
            bis_Cancelled = true;
            // Ends this window's poll, and wakes the waiting caller at once.
            b_isStopped = true;
            activationProgressManualResetEvent.Set();
            this.Close();
        }

        /// <summary>
        /// Hiding leaves the worker running, so the event is still set and Close still called when
        /// polling ends.
        /// </summary>
        private void btnHide_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Polling runs off the UI thread so the window stays responsive during the waits.
            Thread threadActivate = new Thread(new ThreadStart(this.ThreadActivate));
            // A background thread does not keep the process alive once the program ends.
            threadActivate.IsBackground = true;
            threadActivate.Start();
        }

        #region Methods

        public void ThreadActivate()
        {
            try
            {
                using (conn = new SQLiteConnection(frmMain.connstr))
                {
                    conn.SetPassword("<db-password>");
                    conn.Open();
                    SQLiteCommand cmdReset = conn.CreateCommand();
                    // Clears any earlier result, so a failure logged by a previous attempt is not
                    // read as this attempt's outcome.
                    cmdReset.CommandText = "UPDATE ErrorLog set is_OK=NULL,Err_Message='" + string.Empty + "'";
                    cmdReset.ExecuteNonQuery();
                    conn.Close();
                }

                // Polls every 500 ms until activation succeeds or a failure is logged. With
                // neither, the loop keeps running, so the window stays open until Cancel is
                // pressed, which ends the poll.
                while (!b_isStopped)
                {
                    using (conn = new SQLiteConnection(frmMain.connstr))
                    {
                        conn.SetPassword("<db-password>");
                        conn.Open();
                        SQLiteCommand cmdCheckExists = conn.CreateCommand();
                        cmdCheckExists.CommandText = "Select is_Running from ServiceStatus";
                        // With no row the result is null and the service check is skipped; a
                        // non-numeric value makes int.Parse throw into the catch below.
                        object oResult1 = cmdCheckExists.ExecuteScalar();                       
                        conn.Close();

                        if (oResult1 != null)
                        {
                            if (int.Parse(oResult1.ToString()) == 0)
                            {
                                // Runs synchronously on the UI thread, so the message box is owned
                                // by this window and the worker waits until it returns.
                                this.Dispatcher.Invoke(DispatcherPriority.Send, new Action(delegate
                                {
                                    MessageBox.Show(this, "Service is stopped. please manually start the \"ELSAVO Client Service\" from Services.", "ZalteRo Desktop Alert", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    // Reopens the connection closed above to mark the app not
                                    // activated and due for first-time setup, then ends the
                                    // process.
                                    conn.SetPassword("<db-password>");
                                    conn.Open();
                                    SQLiteCommand cmd = conn.CreateCommand();
                                    cmd.CommandText = "UPDATE Settings SET isFirstTime=1,isActivated='" + bool.FalseString + "'";
                                    cmd.ExecuteNonQuery();
                                    conn.Close();
                                    Environment.Exit(0);
                                }));
                            }
                        }
                        
                    }
                    using (conn = new SQLiteConnection(frmMain.connstr))
                    {
                        conn.SetPassword("<db-password>");
                        conn.Open();
                        SQLiteCommand cmdCheckExists = conn.CreateCommand();
                        cmdCheckExists.CommandText = "Select count(*) from Settings where isActivated='" + bool.TrueString + "'";
                        object oResult1 = cmdCheckExists.ExecuteScalar();
                        // Any Settings row marked activated counts as success, for example a count
                        // of 1 stops the loop with b_isOk true.
                        int iAppResult = int.Parse(oResult1.ToString());
                        if (iAppResult > 0)
                        {
                            b_isOk = true;
                            ErrorMsg = string.Empty;
                            break;
                        }
                        else
                        {
                            DataTable dt = new DataTable();
                            dt.Clear();
                            cmdCheckExists.CommandText = "Select * from ErrorLog";
                            SQLiteDataAdapter sqlDa = new SQLiteDataAdapter(cmdCheckExists);
                            sqlDa.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                            sqlDa.Fill(dt);
                            conn.Close();

                            // Only the first ErrorLog row is read; an empty is_Ok, as left by the
                            // reset, means no result yet, so polling continues.
                            if ((dt.Rows.Count > 0) && (dt.Rows[0]["is_Ok"].ToString() != string.Empty))
                            {

                                // Only "1" counts as success; for example "0" stores Err_Message
                                // in ErrorMsg and stops the loop, while "1" without activation
                                // keeps polling.
                                bool bResult = dt.Rows[0]["is_Ok"].ToString() == "1";
                                if (bResult == false)
                                {
                                    b_isOk = false;
                                    ErrorMsg = dt.Rows[0]["Err_Message"].ToString();
                                    break;
                                }
                            }
                        }
                    }

                    Thread.Sleep(500);
                }
                // After Cancel the event is already set and the window closed, so the worker just
                // returns.
                if (b_isStopped)
                {
                    return;
                }
                // The outcome fields are written before the event is set, so a waiter woken here
                // can read them.
                activationProgressManualResetEvent.Set();
                // The window belongs to the UI thread, so Close is marshalled there.
                this.Dispatcher.Invoke(DispatcherPriority.Send, new Action(delegate
                {
                    this.Close();
                }));
            }
            catch (Exception ex)
            {
                // Shown from the worker thread without an owner window; the event is not set here,
                // and the application shuts down on the UI thread instead.
                MessageBox.Show("Following Exception Occured: " + ex.Message, "ZalteRo Desktop Alert");
                this.Dispatcher.Invoke(DispatcherPriority.Send, new Action(delegate
                {
                    System.Windows.Application.Current.Shutdown();
                }));
            }
        }

        #endregion

      
    }
   
}
