using IxneLio.Model;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Navigation;

namespace IxneLio
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = new SystemInfo();
        }

        private void Link_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            OpenLink(e.Uri.OriginalString);
            e.Handled = true;
        }

        private void RunAsAdmin_Click(object sender, RoutedEventArgs e)
        {
            OpenLink("RunAsAdmin");
        }

        /// <summary>
        /// The marker "RunAsAdmin" starts this program again with administrator rights and closes
        /// this instance; any other url opens in the browser.
        /// </summary>
        private void OpenLink(string url)
        {
            if (url != "RunAsAdmin")
            {
                Process.Start(url);
                return;
            }
            try
            {
                Process.Start(new ProcessStartInfo(Assembly.GetExecutingAssembly().Location) { Verb = "runas" });
                Close();
            }
            catch (Win32Exception)
            {
                // The user declined the elevation prompt: this instance stays open.
            }
        }
    }
}
