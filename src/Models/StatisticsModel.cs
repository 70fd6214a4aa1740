namespace InstrumentAI.Models
{
    /// <summary>Счётчики для главной страницы.</summary>
    public class StatisticsModel
    {
        public int TotalEmployees { get; set; }
        public int ActiveEmployees { get; set; }
        public int TotalTools { get; set; }
        public int AvailableTools { get; set; }
        public int IssuedTools { get; set; }
        public int RepairTools { get; set; }
    }
}
