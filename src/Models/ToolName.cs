namespace InstrumentAI.Models
{
    public class ToolName
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
        public int ToolCount { get; set; }
    }
}
