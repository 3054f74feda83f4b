/*
 * Shows the About window, which displays the running assembly's version number and closes when OK
 * is clicked.
 */
using System.Reflection;
using System.Windows;

namespace FenroRex
{
    /// <summary>
    /// Interaction logic for frmAbout.xaml
    /// </summary>
    public partial class frmAbout : Window
    {
        public frmAbout()
        {
            InitializeComponent();
            // The number is read from this program's own assembly metadata each time the window
            // opens.
            lblVersion.Content = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
