using System;

namespace InstrumentAI.ViewModels
{
    /// <summary>
    /// Плановая работа ТО (строка maintenance_schedule). LastPerformed = DateTime.MinValue
    /// означает «ещё не выполнялась».
    /// </summary>
    public class MaintenancePlanItem
    {
        public int Id { get; set; }
        public string Type { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string ScheduleType { get; set; } = string.Empty;
        public string ScheduleValue { get; set; } = string.Empty;
        public int IntervalDays { get; set; }
        public DateTime LastPerformed { get; set; } = DateTime.MinValue;
        public DateTime NextDue { get; set; }
        public bool IsCompleted { get; set; }

        /// <summary>Следующая дата: последнее выполнение (или сегодня, если не выполнялась) плюс интервал.</summary>
        public DateTime CalculateNextDate()
        {
            var from = LastPerformed == DateTime.MinValue ? DateTime.Today : LastPerformed.Date;
            return from.AddDays(IntervalDays);
        }
    }
}
