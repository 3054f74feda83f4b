// Stand-in for the "ELSAVO Client Service", the Windows service that ZalteRo Desktop Alert hands
// its work to through the shared SQLite database and HLFenroRex_config.xml. It is not that
// service: it only reports that it runs and answers the activation that frmActivationProgress
// waits for, by trying a TCP connection to the server named in the config file.
using System;
using System.Data.SQLite;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using Microsoft.Win32;

namespace FenroRex.ElsavoService
{
    internal static class Program
    {
        private const int CONNECT_TIMEOUT_MS = 5000;
        private static volatile bool b_isStopped = false;
        private static string connstr;

        private static void Main()
        {
            const string keyDir = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Zaltero ELSAVO-Client\\Config\\";
            string strDBSourceDir = (string)Registry.GetValue(keyDir, "DBSourceDir", "Return this default if NoSuchName does not exist.");
            string strDBPath = strDBSourceDir + "\\HLFenroRex.db";
            string strConfigPath = strDBSourceDir + "\\HLFenroRex_config.xml";
            connstr = "Data Source=" + strDBPath + ";Version=3;";
            Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
            {
                e.Cancel = true;
                b_isStopped = true;
            };

            Console.WriteLine("Waiting for " + strDBPath + " (Ctrl+C stops).");
            while (!b_isStopped && !File.Exists(strDBPath))
            {
                Thread.Sleep(1000);
            }
            if (b_isStopped)
            {
                return;
            }

            SetRunning(1);
            Console.WriteLine("Running.");
            while (!b_isStopped)
            {
                if (IsActivationPending())
                {
                    Activate(strConfigPath);
                }
                Thread.Sleep(1000);
            }
            SetRunning(0);
            Console.WriteLine("Stopped.");
        }

        private static SQLiteConnection Open()
        {
            SQLiteConnection conn = new SQLiteConnection(connstr);
            conn.SetPassword("<db-password>");
            conn.Open();
            return conn;
        }

        private static void SetRunning(int isRunning)
        {
            using (SQLiteConnection conn = Open())
            {
                SQLiteCommand cmd = conn.CreateCommand();
                cmd.CommandText = "DELETE FROM ServiceStatus";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "INSERT INTO ServiceStatus(is_Running) VALUES(@Running)";
                cmd.Parameters.AddWithValue("@Running", isRunning);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// A user is logged in, the activation is not done and no result is logged for it yet.
        /// </summary>
        private static bool IsActivationPending()
        {
            using (SQLiteConnection conn = Open())
            {
                SQLiteCommand cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT (SELECT count(*) FROM Login WHERE is_Loggedin=@LoggedIn) > 0" +
                                  " AND (SELECT count(*) FROM Settings WHERE isActivated IS NOT @Activated) > 0" +
                                  " AND (SELECT count(*) FROM ErrorLog WHERE is_OK IS NULL) > 0";
                cmd.Parameters.AddWithValue("@LoggedIn", "true");
                cmd.Parameters.AddWithValue("@Activated", bool.TrueString);
                return Convert.ToInt32(cmd.ExecuteScalar()) == 1;
            }
        }

        /// <summary>
        /// Tries the server that the config file names and logs the result where
        /// frmActivationProgress reads it.
        /// </summary>
        private static void Activate(string strConfigPath)
        {
            string strError = null;
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.XmlResolver = null;
                xmldoc.Load(strConfigPath);
                string strAddress = xmldoc.DocumentElement["HLServer_Address"].InnerText.Trim();
                int port = int.Parse(xmldoc.DocumentElement["HLServer_Port"].InnerText.Trim());
                Console.WriteLine("Activating against " + strAddress + ":" + port + ".");
                using (TcpClient client = new TcpClient())
                {
                    IAsyncResult result = client.BeginConnect(strAddress, port, null, null);
                    if (!result.AsyncWaitHandle.WaitOne(CONNECT_TIMEOUT_MS))
                    {
                        throw new TimeoutException("Connection to " + strAddress + ":" + port + " timed out.");
                    }
                    client.EndConnect(result);
                }
            }
            catch (Exception ex)
            {
                strError = ex.Message;
            }

            using (SQLiteConnection conn = Open())
            {
                SQLiteCommand cmd = conn.CreateCommand();
                if (strError == null)
                {
                    cmd.CommandText = "UPDATE Settings SET isActivated=@Activated";
                    cmd.Parameters.AddWithValue("@Activated", bool.TrueString);
                    cmd.ExecuteNonQuery();
                    cmd = conn.CreateCommand();
                    cmd.CommandText = "UPDATE ErrorLog SET is_OK=@OK";
                    cmd.Parameters.AddWithValue("@OK", 1);
                }
                else
                {
                    cmd.CommandText = "UPDATE ErrorLog SET is_OK=@OK, Err_Message=@Message";
                    cmd.Parameters.AddWithValue("@OK", 0);
                    cmd.Parameters.AddWithValue("@Message", strError);
                }
                cmd.ExecuteNonQuery();
            }
            Console.WriteLine(strError == null ? "Activated." : "Activation failed: " + strError);
        }
    }
}
