namespace InstrumentAI.Models
{
    /// <summary>Реквизиты предприятия (одна строка таблицы company_settings).</summary>
    public class CompanySettings
    {
        public int Id { get; set; }
        public string CompanyName { get; set; } = string.Empty;
        public string CompanyAddress { get; set; } = string.Empty;
        public string DirectorName { get; set; } = string.Empty;
        public string DirectorPhone { get; set; } = string.Empty;
        public string MasterName { get; set; } = string.Empty;
        public string MasterPhone { get; set; } = string.Empty;
        public string StorekeeperName { get; set; } = string.Empty;
    }
}
