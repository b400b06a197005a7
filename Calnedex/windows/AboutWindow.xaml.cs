/*
 * An About dialog that fills VersionParagraph with the executing assembly's version when it is
 * built, and closes when the OK button is clicked.
 */
using System;
using System.Windows;
using System.Windows.Documents;

namespace Calnedex.windows
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();

            Run rVersion = new Run();
            Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            rVersion.Text = "Version: " + version.ToString();
            // Clearing first replaces any text set in the XAML, so only the version run is left.
            VersionParagraph.Inlines.Clear();
            VersionParagraph.Inlines.Add(rVersion);
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }

}
