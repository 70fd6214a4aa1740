namespace InstrumentAI.Models
{
    public class RecentActivity
    {
        public string ActivityDate { get; set; } = string.Empty;
        public string ActionType { get; set; } = string.Empty;
        public string Details { get; set; } = string.Empty;
        public string Module { get; set; } = string.Empty;
    }
}
