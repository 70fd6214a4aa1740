using System.ComponentModel;

namespace InstrumentAI.Models
{
    /// <summary>
    /// Экземпляр инструмента. InventoryNumber сообщает об изменении: ToolsViewModel меняет его
    /// на месте (проверка и генерация номера), и поле формы должно это показать.
    /// </summary>
    public class Tool : INotifyPropertyChanged
    {
        private string _inventoryNumber = string.Empty;

        public event PropertyChangedEventHandler? PropertyChanged;

        public int Id { get; set; }
        public int NameId { get; set; }
        public int ModelId { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Model { get; set; } = string.Empty;
        public string Status { get; set; } = "На складе";

        public string InventoryNumber
        {
            get => _inventoryNumber;
            set
            {
                if (_inventoryNumber == value) return;
                _inventoryNumber = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(InventoryNumber)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayName)));
            }
        }

        public string DisplayName => $"{Name} {Model} (№{InventoryNumber})".Trim();
    }
}
