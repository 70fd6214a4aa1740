using System;
using System.Collections.ObjectModel;
using InstrumentAI.Data;
using InstrumentAI.Models;

namespace InstrumentAI.ViewModels
{
    /// <summary>Архив списанных инструментов: восстановление и удаление навсегда.</summary>
    public class ScrappedToolsViewModel : BaseViewModel
    {
        private readonly DatabaseService _dbService = new();
        private ObservableCollection<Tool> _scrappedTools = new();
        private Tool? _selectedTool;

        public ScrappedToolsViewModel()
        {
            LoadScrappedTools();
        }

        public ObservableCollection<Tool> ScrappedTools
        {
            get => _scrappedTools;
            set => SetProperty(ref _scrappedTools, value);
        }

        public Tool? SelectedTool
        {
            get => _selectedTool;
            set => SetProperty(ref _selectedTool, value);
        }

        private void LoadScrappedTools()
        {
            try
            {
                ScrappedTools.Clear();
                foreach (var tool in _dbService.GetScrappedTools())
                    ScrappedTools.Add(tool);
                UpdateStatusBar(ScrappedTools.Count, "списанных");
            }
            catch (Exception ex)
            {
                ShowError($"Ошибка загрузки: {ex.Message}", "Ошибка");
            }
        }

        public void RestoreTool()
        {
            if (_selectedTool == null)
            {
                ShowWarning("Выберите инструмент!", "Внимание");
                return;
            }

            try
            {
                int id = _selectedTool.Id;
                string displayName = _selectedTool.DisplayName;
                _dbService.RestoreTool(id);
                _dbService.AddRecentActivity("Восстановление", $"Инструмент: {displayName}", "Инструменты");
                LoadScrappedTools();
                SelectedTool = null;
                ShowInfo("Инструмент восстановлен и возвращён на склад!", "Успех");
            }
            catch (Exception ex)
            {
                ShowError($"Ошибка: {ex.Message}", "Ошибка");
            }
        }

        public void PermanentlyDelete()
        {
            if (_selectedTool == null)
            {
                ShowWarning("Выберите инструмент!", "Внимание");
                return;
            }

            int id = _selectedTool.Id;
            string displayName = _selectedTool.DisplayName;

            if (!Confirm($"Вы уверены, что хотите НАВСЕГДА удалить инструмент:\n{displayName}?\n\nВся история выдач будет потеряна!",
                    "Подтверждение удаления"))
                return;

            try
            {
                _dbService.PermanentlyDeleteTool(id);
                _dbService.AddRecentActivity("Полное удаление", $"Инструмент: {displayName}", "Инструменты");
                LoadScrappedTools();
                SelectedTool = null;
                ShowInfo("Инструмент удалён навсегда!", "Успех");
            }
            catch (Exception ex)
            {
                ShowError($"Ошибка: {ex.Message}", "Ошибка");
            }
        }
    }
}
