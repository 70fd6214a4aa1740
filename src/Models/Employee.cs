namespace InstrumentAI.Models
{
    public class Employee
    {
        public int Id { get; set; }
        public string FullName { get; set; } = string.Empty;
        public int WorkshopId { get; set; }
        public int PositionId { get; set; }
        public string WorkshopName { get; set; } = string.Empty;
        public string PositionName { get; set; } = string.Empty;
        public string Phone { get; set; } = string.Empty;
        // Дата приёма в виде, в котором её хранит БД (yyyy-MM-dd) или ввёл пользователь.
        public string? HireDate { get; set; }
        // Status: 'active' / 'inactive'; EmployeeStatus: 'Работает' / 'Уволен'.
        public string Status { get; set; } = "active";
        public string EmployeeStatus { get; set; } = "Работает";
    }
}
