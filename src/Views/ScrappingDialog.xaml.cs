using System;
using System.Windows;

namespace InstrumentAI.Views
{
    /// <summary>Причина (обязательна) и дата списания; результат — DialogResult.</summary>
    public partial class ScrappingDialog : Window
    {
        public ScrappingDialog(string toolName)
        {
            InitializeComponent();
            ToolNameText.Text = toolName;
            ScrapDatePicker.SelectedDate = DateTime.Today;
        }

        public string Reason { get; private set; } = string.Empty;

        public DateTime ScrapDate { get; private set; } = DateTime.Today;

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(ReasonBox.Text))
            {
                MessageBox.Show("Укажите причину списания!", "Внимание", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            Reason = ReasonBox.Text.Trim();
            ScrapDate = ScrapDatePicker.SelectedDate ?? DateTime.Today;
            DialogResult = true;
        }
    }
}
