using System.Collections.Generic;
using System.Linq;
using System.Windows;
using InstrumentAI.Models;

namespace InstrumentAI.Views
{
    /// <summary>Лист QR-этикеток для переданных инструментов и его печать.</summary>
    public partial class PrintQrLabelsWindow : Window
    {
        public PrintQrLabelsWindow(List<Tool> tools)
        {
            InitializeComponent();
            LabelsSheet.ItemsSource = tools.Select(t => new QrLabel(t)).ToList();
            CountText.Text = $"Этикеток: {tools.Count}";
        }

        private void Print_Click(object sender, RoutedEventArgs e) => PrintHelper.Print(LabelsSheet, "QR-этикетки");

        private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();
    }
}
