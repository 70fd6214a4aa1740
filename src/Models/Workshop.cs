namespace InstrumentAI.Models
{
    public class Workshop
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
    }
}
