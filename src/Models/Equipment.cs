using System;

namespace InstrumentAI.Models
{
    public class Equipment
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Model { get; set; } = string.Empty;
        public string InventoryNumber { get; set; } = string.Empty;
        public string? Location { get; set; }
        public int? ResponsibleEmployeeId { get; set; }
        public string ResponsibleEmployeeName { get; set; } = string.Empty;
        public DateTime? CommissioningDate { get; set; }
        // 'В работе' / 'В ремонте' / 'Списано'
        public string Status { get; set; } = "В работе";
        public DateTime CreatedAt { get; set; }

        public string DisplayName => $"{Name} {Model} (№{InventoryNumber})".Trim();
    }
}
