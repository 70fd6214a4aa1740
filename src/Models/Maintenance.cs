using System;

namespace InstrumentAI.Models
{
    /// <summary>Запись истории обслуживания оборудования (таблица maintenance).</summary>
    public class Maintenance
    {
        public int Id { get; set; }
        public int EquipmentId { get; set; }
        public string EquipmentName { get; set; } = string.Empty;
        public string MaintenanceType { get; set; } = string.Empty;
        public string? LastMaintenanceDate { get; set; }
        public string? NextMaintenanceDate { get; set; }
        public int? PerformedBy { get; set; }
        public string PerformedByName { get; set; } = string.Empty;
        public string? Result { get; set; }
        public string? Notes { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
