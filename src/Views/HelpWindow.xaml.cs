/*
 * Code-behind for a help window whose buttons scroll to named sections, open the application's
 * data or log folder in the shell, or close the window. Each folder button creates its directory
 * first and discards any exception from creating it or launching the shell.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using InstrumentAI.Services;

namespace InstrumentAI.Views
{
    public partial class HelpWindow : Window
    {
        public HelpWindow()
        {
            InitializeComponent();
        }

        private void GoTo_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag must be a string naming an element in this window's namescope, or
            // the click does nothing.
            if (sender is Button button && button.Tag is string name && FindName(name) is FrameworkElement target)
            {
                target.BringIntoView();
            }
        }

        private void OpenDataFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "InstrumentAI");
                Directory.CreateDirectory(root);
                // UseShellExecute lets the shell open a directory path, usually in the file
                // explorer.
                Process.Start(new ProcessStartInfo { FileName = root, UseShellExecute = true });
            }
            catch
            {
            }
        }

        private void OpenLogsFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Directory.CreateDirectory(Logger.LogDirectory);
                Process.Start(new ProcessStartInfo { FileName = Logger.LogDirectory, UseShellExecute = true });
            }
            catch
            {
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();
    }
}
