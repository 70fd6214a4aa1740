namespace InstrumentAI.Models
{
    public class UpcomingMaintenanceInfo
    {
        public int EquipmentId { get; set; }
        public string EquipmentName { get; set; } = string.Empty;
        public string MaintenanceType { get; set; } = string.Empty;
        public string NextDueDate { get; set; } = string.Empty;
    }
}
