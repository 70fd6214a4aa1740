using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using InstrumentAI.Data;
using InstrumentAI.Models;

namespace InstrumentAI.ViewModels
{
    /// <summary>Карточка инструмента: сам инструмент, у кого он сейчас и история выдач.</summary>
    public class ToolCardViewModel : BaseViewModel
    {
        private readonly DatabaseService _dbService = new();

        public ToolCardViewModel(int toolId)
        {
            CloseCommand = new RelayCommand(() => CloseAction?.Invoke());
            try
            {
                Tool = _dbService.GetAllTools().FirstOrDefault(t => t.Id == toolId)
                       ?? new Tool { Id = toolId, Name = "Инструмент не найден" };
                CurrentIssue = _dbService.GetCurrentToolIssue(toolId).FirstOrDefault();
                foreach (var issue in _dbService.GetToolHistory(toolId))
                    History.Add(issue);
            }
            catch (Exception ex)
            {
                Tool ??= new Tool { Id = toolId, Name = "Ошибка загрузки" };
                ShowError($"Ошибка загрузки карточки инструмента: {ex.Message}");
            }
        }

        public Action? CloseAction { get; set; }

        public Tool Tool { get; }

        /// <summary>Открытая выдача (у кого инструмент) или null, если он не выдан.</summary>
        public ToolIssue? CurrentIssue { get; }

        public ObservableCollection<ToolIssue> History { get; } = new();

        public ICommand CloseCommand { get; }
    }
}
