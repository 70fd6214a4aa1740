using System;
using System.Globalization;

namespace InstrumentAI.Models
{
    /// <summary>
    /// Выдача инструмента. Даты хранятся как yyyy-MM-dd, показываются как dd.MM.yyyy
    /// (пусто, если даты нет).
    /// </summary>
    public class ToolIssue
    {
        public int Id { get; set; }
        public int ToolId { get; set; }
        public int EmployeeId { get; set; }
        public string IssueDate { get; set; } = string.Empty;
        public string? PlannedReturnDate { get; set; }
        public string? ActualReturnDate { get; set; }
        // 'выдан' / 'возвращен'
        public string Status { get; set; } = string.Empty;
        public string? Notes { get; set; }
        public string? ReturnReason { get; set; }
        public string? IssuedBy { get; set; }
        public string ToolName { get; set; } = string.Empty;
        public string ToolModel { get; set; } = string.Empty;
        public string InventoryNumber { get; set; } = string.Empty;
        public string EmployeeName { get; set; } = string.Empty;

        public string DisplayName => $"{ToolName} {ToolModel} (№{InventoryNumber})".Trim();

        public string IssueDateDisplay => FormatDate(IssueDate);
        public string PlannedReturnDateDisplay => FormatDate(PlannedReturnDate);
        public string ActualReturnDateDisplay => FormatDate(ActualReturnDate);

        private static string FormatDate(string? date)
        {
            if (string.IsNullOrWhiteSpace(date)) return string.Empty;
            return DateTime.TryParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
                ? d.ToString("dd.MM.yyyy")
                : date;
        }
    }
}
