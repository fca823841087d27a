using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using GartarioWCFLibrary;
using GartarioWCFLibrary.ExternalController;
using GartarioWCFLibrary.HelperClass;

namespace WelriRix
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {

        public AboutWindow()
        {

            string strDemo = "";
            string strLongBuildDate = "";
          
            if(App.DemoVersionSwitch)
            {
                strDemo = " Demo";
            }

            // Must run before the text boxes and image below are assigned, since it creates those
            // named elements.
            InitializeComponent();

            //Get client build 

            DateTime dtBuildClient = BuildDateTime.GetBuildDateTime(Assembly.GetExecutingAssembly());
            DateTime dtBuildServer = ModelAccess.oBuildTimeServer; 
            // A server year below 2000 counts as no server date, so only the client date is shown;
            // otherwise both appear, with the server date in parentheses.
            if (dtBuildServer.Year<2000 || (dtBuildClient.Year== dtBuildServer.Year && dtBuildClient.Month == dtBuildServer.Month && dtBuildClient.Day == dtBuildServer.Day))
            {
                strLongBuildDate = dtBuildClient.ToShortDateString();
            }
            else
            {
                strLongBuildDate = dtBuildClient.ToShortDateString() + "(" + dtBuildServer.ToShortDateString() + ")";
            }
            
            AboutGartarioVersionNumberTextBox.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString() + strDemo;
           
            AboutGartarioBuildDateTextBox.Text = strLongBuildDate;
            
            // Only the four-digit year of the client build is shown.
            AboutGartarioCopyrightTextBox.Text = dtBuildClient.ToString("yyyy");

            //Load company image

            string sCompanyName; 

            if (App.MyLanguageHandler.LanguageStrings.ContainsKey("AssemblyCompanyImage"))
            {
                sCompanyName = App.MyLanguageHandler.LanguageStrings["AssemblyCompanyImage"];
            }
            else if (App.MyLanguageHandler.DefaultLanguageStrings.ContainsKey("AssemblyCompanyImage"))
            {
                sCompanyName = App.MyLanguageHandler.DefaultLanguageStrings["AssemblyCompanyImage"];
            }
            else
            { 
                // The text fields are already filled, so returning here only skips the banner
                // image.
                return; 
            }

            try
            {
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                // The file name is the language string plus "_Banner.png".
                bitmapImage.UriSource = new Uri("pack://application:,,,/Resources/Images/" + sCompanyName + "_Banner.png", UriKind.Absolute);
                bitmapImage.EndInit();
                AboutImage.Source = bitmapImage;
            }
            catch
            { }
        }

        private void AboutHyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(AboutHyperlink.NavigateUri.AbsoluteUri))
            {
                // Hands the address to the shell, which opens it with its default handler.
                System.Diagnostics.Process.Start(AboutHyperlink.NavigateUri.AbsoluteUri);
            }

        }

        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
