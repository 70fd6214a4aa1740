namespace InstrumentAI.Models
{
    public class ToolModel
    {
        public int Id { get; set; }
        public string Model { get; set; } = string.Empty;
        public int ToolCount { get; set; }
    }
}
