using System;
using ClosedXML.Excel;
using Microsoft.Win32;
using System.Windows;
using System.Collections.ObjectModel;
using InstrumentAI.Models;
using System.Linq;

namespace InstrumentAI.Services
{
    /// <summary>
    /// Spreadsheet exchange for staff, instruments and loan history. Every public method opens its
    /// own file dialog, shows its own message boxes and logs the outcome, so callers only need to
    /// invoke it. A cancelled dialog makes the method return without doing anything.
    /// </summary>
    public class ExcelService
    {
        /// <summary>
        /// Each service instance creates its own database service. Everything exported or imported
        /// goes through this field.
        /// </summary>
        private readonly DatabaseService _dbService = new DatabaseService();

        /// <summary>
        /// Writes every employee to a single sheet. Row 1 holds the headers and data begins at row
        /// 2. The column order here differs from the import template, which has no ID column and no
        /// termination or status columns, so an exported file cannot be re-imported as is.
        /// </summary>
        public void ExportEmployeesToExcel()
        {
            var saveFileDialog = new SaveFileDialog
            {
                Filter = "Excel Files|*.xlsx",
                FileName = $"Сотрудники_{DateTime.Now:yyyyMMdd}.xlsx",
                Title = "Экспорт сотрудников"
            };

            // ShowDialog returns a nullable bool, so comparing with true treats both cancel
            // (false) and a closed dialog (null) as "do nothing".
            if (saveFileDialog.ShowDialog() == true)
            {
                // Any failure while reading, building or saving is shown to the user and logged
                // here, so it never reaches the caller. The status line in the window will
                // therefore still report success.
                try
                {
                    var employees = _dbService.GetAllEmployees();
                    var workbook = new XLWorkbook();
                    var worksheet = workbook.Worksheets.Add("Сотрудники");

                    // Заголовки
                    worksheet.Cell(1, 1).Value = "ID";
                    worksheet.Cell(1, 2).Value = "ФИО";
                    worksheet.Cell(1, 3).Value = "Должность";
                    worksheet.Cell(1, 4).Value = "Цех";
                    worksheet.Cell(1, 5).Value = "Прямой начальник";
                    worksheet.Cell(1, 6).Value = "Непосредственный руководитель";
                    worksheet.Cell(1, 7).Value = "Дата найма";
                    worksheet.Cell(1, 8).Value = "Дата увольнения";
                    worksheet.Cell(1, 9).Value = "Статус";

                    // Применяем стиль к заголовкам
                    for (int i = 1; i <= 9; i++)
                    {
                        var cell = worksheet.Cell(1, i);
                        cell.Style.Font.Bold = true;
                        cell.Style.Fill.BackgroundColor = XLColor.FromHtml("#F2F2F2");
                        cell.Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                    }

                    // Данные
                    for (int i = 0; i < employees.Count; i++)
                    {
                        var emp = employees[i];
                        // The list is zero-based, but row 1 of the sheet is taken by headers. For
                        // example, employee index 0 goes to row 2 and index 4 goes to row 6.
                        var row = i + 2;

                        worksheet.Cell(row, 1).Value = emp.Id;
                        worksheet.Cell(row, 2).Value = emp.FullName;
                        // Null text fields are written as empty strings, so those cells are set
                        // rather than left untouched.
                        worksheet.Cell(row, 3).Value = emp.Position ?? "";
                        worksheet.Cell(row, 4).Value = emp.Shop ?? "";
                        worksheet.Cell(row, 5).Value = emp.DirectSupervisor ?? "";
                        worksheet.Cell(row, 6).Value = emp.ImmediateSupervisor ?? "";
                        worksheet.Cell(row, 7).Value = emp.HireDate;

                        // Cell 8 is left blank when there is no termination date, instead of being
                        // written with a placeholder.
                        if (emp.TerminationDate.HasValue)
                            worksheet.Cell(row, 8).Value = emp.TerminationDate.Value;

                        worksheet.Cell(row, 9).Value = emp.IsActive ? "Работает" : "Уволен";

                        // Подсветка для уволенных
                        if (!emp.IsActive)
                        {
                            // Former employees get a light red fill across all nine columns. Row 1
                            // keeps its header style because data rows start at 2.
                            var rowRange = worksheet.Range(row, 1, row, 9);
                            rowRange.Style.Fill.BackgroundColor = XLColor.FromHtml("#FFEBEE");
                        }
                    }

                    // Автонастройка ширины
                    worksheet.Columns().AdjustToContents();

                    // Nothing touches the disk until this call. A failure before it leaves no
                    // partial file; a failure during it is handled by the catch below.
                    workbook.SaveAs(saveFileDialog.FileName);

                    MessageBox.Show($"Данные экспортированы в файл:\n{saveFileDialog.FileName}",
                        "Экспорт завершен", MessageBoxButton.OK, MessageBoxImage.Information);

                    Logger.Info($"Экспорт сотрудников в Excel: {employees.Count} записей");
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Ошибка экспорта: {ex.Message}", "Ошибка",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    Logger.Error("Ошибка экспорта сотрудников", ex);
                }
            }
        }

        /// <summary>
        /// Writes every instrument to one sheet with eight columns. It follows the same header and
        /// row layout as the employee export.
        /// </summary>
        public void ExportToolsToExcel()
        {
            var saveFileDialog = new SaveFileDialog
            {
                Filter = "Excel Files|*.xlsx",
                FileName = $"Инструменты_{DateTime.Now:yyyyMMdd}.xlsx",
                Title = "Экспорт инструментов"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    var tools = _dbService.GetAllTools();
                    var workbook = new XLWorkbook();
                    var worksheet = workbook.Worksheets.Add("Инструменты");

                    // Заголовки
                    worksheet.Cell(1, 1).Value = "ID";
                    worksheet.Cell(1, 2).Value = "Номенклатурный номер";
                    worksheet.Cell(1, 3).Value = "Серийный номер";
                    worksheet.Cell(1, 4).Value = "Название";
                    worksheet.Cell(1, 5).Value = "Категория";
                    worksheet.Cell(1, 6).Value = "Статус";
                    worksheet.Cell(1, 7).Value = "Срок калибровки";
                    worksheet.Cell(1, 8).Value = "Текущий сотрудник";

                    // Применяем стиль к заголовкам
                    for (int i = 1; i <= 8; i++)
                    {
                        var cell = worksheet.Cell(1, i);
                        cell.Style.Font.Bold = true;
                        cell.Style.Fill.BackgroundColor = XLColor.FromHtml("#F2F2F2");
                        cell.Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                    }

                    // Данные
                    for (int i = 0; i < tools.Count; i++)
                    {
                        var tool = tools[i];
                        var row = i + 2;

                        worksheet.Cell(row, 1).Value = tool.Id;
                        worksheet.Cell(row, 2).Value = tool.NomenclatureNumber;
                        worksheet.Cell(row, 3).Value = tool.SerialNumber ?? "";
                        worksheet.Cell(row, 4).Value = tool.Name;
                        worksheet.Cell(row, 5).Value = tool.Category ?? "";
                        worksheet.Cell(row, 6).Value = tool.Status;

                        if (tool.CalibrationDueDate.HasValue)
                        {
                            worksheet.Cell(row, 7).Value = tool.CalibrationDueDate.Value;

                            // Выделение просроченной калибровки
                            if (tool.CalibrationDueDate.Value < DateTime.Now)
                            {
                                worksheet.Cell(row, 7).Style.Font.FontColor = XLColor.Red;
                            }
                        }

                        // Column 8 stays empty for instruments with no current borrower, including
                        // ones where the name is an empty string.
                        if (!string.IsNullOrEmpty(tool.CurrentEmployeeName))
                        {
                            worksheet.Cell(row, 8).Value = tool.CurrentEmployeeName;
                        }
                    }

                    // Автонастройка ширины
                    worksheet.Columns().AdjustToContents();

                    workbook.SaveAs(saveFileDialog.FileName);

                    MessageBox.Show($"Данные экспортированы в файл:\n{saveFileDialog.FileName}",
                        "Экспорт завершен", MessageBoxButton.OK, MessageBoxImage.Information);

                    Logger.Info($"Экспорт инструментов в Excel: {tools.Count} записей");
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Ошибка экспорта: {ex.Message}", "Ошибка",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    Logger.Error("Ошибка экспорта инструментов", ex);
                }
            }
        }

        /// <summary>
        /// Exports loan records. The argument true is passed to GetIssuedTools so the sheet holds
        /// the history; what that flag selects is defined in the database service.
        /// </summary>
        public void ExportIssuesToExcel()
        {
            var saveFileDialog = new SaveFileDialog
            {
                Filter = "Excel Files|*.xlsx",
                FileName = $"История_выдач_{DateTime.Now:yyyyMMdd}.xlsx",
                Title = "Экспорт истории выдач"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    var issues = _dbService.GetIssuedTools(true);
                    var workbook = new XLWorkbook();
                    var worksheet = workbook.Worksheets.Add("История выдач");

                    // Заголовки
                    worksheet.Cell(1, 1).Value = "ID";
                    worksheet.Cell(1, 2).Value = "Инструмент";
                    worksheet.Cell(1, 3).Value = "Сотрудник";
                    worksheet.Cell(1, 4).Value = "Выдал";
                    worksheet.Cell(1, 5).Value = "Дата выдачи";
                    worksheet.Cell(1, 6).Value = "Предполагаемый возврат";
                    worksheet.Cell(1, 7).Value = "Фактический возврат";
                    worksheet.Cell(1, 8).Value = "Статус";
                    worksheet.Cell(1, 9).Value = "Цель";

                    // Применяем стиль к заголовкам
                    for (int i = 1; i <= 9; i++)
                    {
                        var cell = worksheet.Cell(1, i);
                        cell.Style.Font.Bold = true;
                        cell.Style.Fill.BackgroundColor = XLColor.FromHtml("#F2F2F2");
                        cell.Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                    }

                    // Данные
                    for (int i = 0; i < issues.Count; i++)
                    {
                        var issue = issues[i];
                        var row = i + 2;

                        worksheet.Cell(row, 1).Value = issue.Id;
                        worksheet.Cell(row, 2).Value = issue.ToolName ?? "";
                        worksheet.Cell(row, 3).Value = issue.EmployeeName ?? "";
                        worksheet.Cell(row, 4).Value = issue.IssuedByName ?? "";
                        worksheet.Cell(row, 5).Value = issue.IssueDate;

                        if (issue.ExpectedReturnDate.HasValue)
                            worksheet.Cell(row, 6).Value = issue.ExpectedReturnDate.Value;

                        if (issue.ActualReturnDate.HasValue)
                            worksheet.Cell(row, 7).Value = issue.ActualReturnDate.Value;

                        worksheet.Cell(row, 8).Value = issue.Status;

                        if (!string.IsNullOrEmpty(issue.Purpose))
                        {
                            worksheet.Cell(row, 9).Value = issue.Purpose;
                        }

                        // Подсветка просроченных возвратов
                        if (issue.ExpectedReturnDate.HasValue &&
                            issue.ExpectedReturnDate.Value < DateTime.Now &&
                            !issue.ActualReturnDate.HasValue)
                        {
                            worksheet.Cell(row, 6).Style.Font.FontColor = XLColor.Red;
                        }
                    }

                    // Автонастройка ширины
                    worksheet.Columns().AdjustToContents();

                    workbook.SaveAs(saveFileDialog.FileName);

                    MessageBox.Show($"Данные экспортированы в файл:\n{saveFileDialog.FileName}",
                        "Экспорт завершен", MessageBoxButton.OK, MessageBoxImage.Information);

                    Logger.Info($"Экспорт выдач в Excel: {issues.Count} записей");
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Ошибка экспорта: {ex.Message}", "Ошибка",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    Logger.Error("Ошибка экспорта выдач", ex);
                }
            }
        }

        /// <summary>
        /// Reads the first sheet of the chosen file, asks for confirmation, then adds employees one
        /// at a time. The .xls extension is offered in the filter, but the file is opened with
        /// XLWorkbook.
        /// </summary>
        public void ImportEmployeesFromExcel()
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = "Excel Files|*.xlsx;*.xls",
                Title = "Выберите файл с сотрудниями"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    // Reading happens before the prompt, so the count shown to the user covers
                    // only rows that parsed. Rows that failed to parse were already logged and
                    // left out.
                    var employees = ReadEmployeesFromExcel(openFileDialog.FileName);

                    var result = MessageBox.Show(
                        $"Найдено {employees.Count} сотрудников.\n" +
                        "Добавить их в базу данных?",
                        "Импорт данных",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question);

                    if (result == MessageBoxResult.Yes)
                    {
                        int added = 0;
                        // Each insert is tried on its own. A failing row is logged and skipped,
                        // and the rows already added stay in the database. Nothing is rolled back.
                        foreach (var employee in employees)
                        {
                            try
                            {
                                _dbService.AddEmployee(employee);
                                added++;
                            }
                            catch (Exception ex)
                            {
                                Logger.Error($"Ошибка при добавлении сотрудника {employee.FullName}", ex);
                            }
                        }

                        // "added" can be lower than the total when some inserts threw exceptions.
                        // Both numbers are shown so the user can see the gap.
                        MessageBox.Show($"Успешно импортировано {added} из {employees.Count} сотрудников",
                            "Импорт завершен", MessageBoxButton.OK, MessageBoxImage.Information);

                        Logger.Info($"Импорт сотрудников из Excel: {added} из {employees.Count}");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Ошибка импорта: {ex.Message}", "Ошибка",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    Logger.Error("Ошибка импорта сотрудников", ex);
                }
            }
        }

        /// <summary>
        /// The same flow as the employee import, applied to instruments. Only rows that have a
        /// nomenclature number and a name reach the prompt.
        /// </summary>
        public void ImportToolsFromExcel()
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = "Excel Files|*.xlsx;*.xls",
                Title = "Выберите файл с инструментами"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    var tools = ReadToolsFromExcel(openFileDialog.FileName);

                    var result = MessageBox.Show(
                        $"Найдено {tools.Count} инструментов.\n" +
                        "Добавить их в базу данных?",
                        "Импорт данных",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question);

                    if (result == MessageBoxResult.Yes)
                    {
                        int added = 0;
                        foreach (var tool in tools)
                        {
                            try
                            {
                                _dbService.AddTool(tool);
                                added++;
                            }
                            catch (Exception ex)
                            {
                                Logger.Error($"Ошибка при добавлении инструмента {tool.Name}", ex);
                            }
                        }

                        MessageBox.Show($"Успешно импортировано {added} из {tools.Count} инструментов",
                            "Импорт завершен", MessageBoxButton.OK, MessageBoxImage.Information);

                        Logger.Info($"Импорт инструментов из Excel: {added} из {tools.Count}");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Ошибка импорта: {ex.Message}", "Ошибка",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    Logger.Error("Ошибка импорта инструментов", ex);
                }
            }
        }

        /// <summary>
        /// Column layout for employees: 1 full name, 2 position, 3 shop, 4 direct supervisor, 5
        /// immediate supervisor, 6 hire date. Every imported employee is set to active. Empty names
        /// are not filtered out here.
        /// </summary>
        private ObservableCollection<Employee> ReadEmployeesFromExcel(string filePath)
        {
            var employees = new ObservableCollection<Employee>();

            using (var workbook = new XLWorkbook(filePath))
            {
                var worksheet = workbook.Worksheet(1);
                // RowsUsed skips blank rows, and Skip(1) drops the first used row as the header.
                // If the header row is empty, the first data row would be dropped instead.
                var rows = worksheet.RowsUsed().Skip(1); // Пропускаем заголовок

                foreach (var row in rows)
                {
                    try
                    {
                        // GetDateTime throws when cell 6 does not hold a date value. That rejects
                        // the whole row through the catch below rather than importing it without a
                        // date.
                        var employee = new Employee
                        {
                            FullName = row.Cell(1).GetString()?.Trim(),
                            Position = row.Cell(2).GetString()?.Trim(),
                            Shop = row.Cell(3).GetString()?.Trim(),
                            DirectSupervisor = row.Cell(4).GetString()?.Trim(),
                            ImmediateSupervisor = row.Cell(5).GetString()?.Trim(),
                            HireDate = row.Cell(6).GetDateTime(),
                            IsActive = true
                        };

                        employees.Add(employee);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error($"Ошибка при чтении строки {row.RowNumber()} в Excel", ex);
                        continue;
                    }
                }
            }

            return employees;
        }

        /// <summary>
        /// Column layout for instruments: 1 nomenclature number, 2 serial number, 3 name, 4
        /// category, 5 calibration interval in months. Every imported tool starts with status
        /// "Исправен".
        /// </summary>
        private ObservableCollection<Tool> ReadToolsFromExcel(string filePath)
        {
            var tools = new ObservableCollection<Tool>();

            using (var workbook = new XLWorkbook(filePath))
            {
                var worksheet = workbook.Worksheet(1);
                var rows = worksheet.RowsUsed().Skip(1); // Пропускаем заголовок

                foreach (var row in rows)
                {
                    try
                    {
                        var nomenclatureNumber = row.Cell(1).GetString()?.Trim();

                        // Проверяем обязательные поля
                        if (string.IsNullOrWhiteSpace(nomenclatureNumber))
                            continue;

                        var name = row.Cell(3).GetString()?.Trim();
                        if (string.IsNullOrWhiteSpace(name))
                            continue;

                        var tool = new Tool
                        {
                            NomenclatureNumber = nomenclatureNumber,
                            SerialNumber = row.Cell(2).GetString()?.Trim(),
                            Name = name,
                            Category = row.Cell(4).GetString()?.Trim(),
                            CalibrationIntervalMonths = row.Cell(5).TryGetValue<int>(out var interval) ? interval : null,
                            Status = "Исправен"
                        };

                        tools.Add(tool);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error($"Ошибка при чтении строки {row.RowNumber()} в Excel", ex);
                        continue;
                    }
                }
            }

            return tools;
        }

        /// <summary>
        /// Saves a fill-in sheet whose columns match what ReadEmployeesFromExcel expects.
        /// </summary>
        public void DownloadEmployeeTemplate()
        {
            var saveFileDialog = new SaveFileDialog
            {
                Filter = "Excel Files|*.xlsx",
                FileName = "Шаблон_сотрудников.xlsx",
                Title = "Сохранить шаблон сотрудников"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    var workbook = new XLWorkbook();
                    var worksheet = workbook.Worksheets.Add("Сотрудники");

                    // Заголовки
                    worksheet.Cell(1, 1).Value = "ФИО";
                    worksheet.Cell(1, 2).Value = "Должность";
                    worksheet.Cell(1, 3).Value = "Цех";
                    worksheet.Cell(1, 4).Value = "Прямой начальник";
                    worksheet.Cell(1, 5).Value = "Непосредственный руководитель";
                    worksheet.Cell(1, 6).Value = "Дата найма (dd.MM.yyyy)";

                    // Стиль заголовков
                    for (int i = 1; i <= 6; i++)
                    {
                        var cell = worksheet.Cell(1, i);
                        cell.Style.Font.Bold = true;
                        cell.Style.Fill.BackgroundColor = XLColor.FromHtml("#F2F2F2");
                    }

                    // Примеры данных
                    worksheet.Cell(2, 1).Value = "Иванов Иван Иванович";
                    worksheet.Cell(2, 2).Value = "Геодезист";
                    worksheet.Cell(2, 3).Value = "Геодезисты";
                    worksheet.Cell(2, 4).Value = "Петров Петр Петрович";
                    worksheet.Cell(2, 5).Value = "Сидоров А.А.";
                    // The sample row is written as text, while the import calls GetDateTime on
                    // column 6. The sample is also on row 2, so it gets imported like real data if
                    // it is left in place.
                    worksheet.Cell(2, 6).Value = "01.01.2020";

                    // Инструкция
                    worksheet.Cell(4, 1).Value = "Инструкция:";
                    worksheet.Cell(4, 1).Style.Font.Bold = true;
                    worksheet.Cell(5, 1).Value = "1. Заполните данные начиная со строки 2";
                    worksheet.Cell(6, 1).Value = "2. Дата найма в формате дд.MM.yyyy";
                    worksheet.Cell(7, 1).Value = "3. ФИО обязательно для заполнения";
                    worksheet.Cell(8, 1).Value = "4. Ссылка на руководителя указывается по ID из системы";

                    // Автонастройка ширины
                    worksheet.Columns().AdjustToContents();

                    workbook.SaveAs(saveFileDialog.FileName);

                    MessageBox.Show("Шаблон сохранен успешно", "Готово",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    Logger.Info("Шаблон сотрудников скачан");
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Ошибка при создании шаблона: {ex.Message}", "Ошибка",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    Logger.Error("Ошибка создания шаблона сотрудников", ex);
                }
            }
        }

        /// <summary>
        /// Saves a fill-in sheet whose columns match what ReadToolsFromExcel expects.
        /// </summary>
        public void DownloadToolTemplate()
        {
            var saveFileDialog = new SaveFileDialog
            {
                Filter = "Excel Files|*.xlsx",
                FileName = "Шаблон_инструментов.xlsx",
                Title = "Сохранить шаблон инструментов"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    var workbook = new XLWorkbook();
                    var worksheet = workbook.Worksheets.Add("Инструменты");

                    // Заголовки
                    worksheet.Cell(1, 1).Value = "Номенклатурный номер";
                    worksheet.Cell(1, 2).Value = "Серийный номер";
                    worksheet.Cell(1, 3).Value = "Название";
                    worksheet.Cell(1, 4).Value = "Категория";
                    worksheet.Cell(1, 5).Value = "Интервал калибровки (месяцы)";

                    // Стиль заголовков
                    for (int i = 1; i <= 5; i++)
                    {
                        var cell = worksheet.Cell(1, i);
                        cell.Style.Font.Bold = true;
                        cell.Style.Fill.BackgroundColor = XLColor.FromHtml("#F2F2F2");
                    }

                    // Примеры данных
                    worksheet.Cell(2, 1).Value = "ГК-001";
                    worksheet.Cell(2, 2).Value = "SN12345";
                    worksheet.Cell(2, 3).Value = "Тахеометр Leica TS16";
                    worksheet.Cell(2, 4).Value = "Геодезия";
                    // The interval is written as the text "12", so when the import reads it
                    // through TryGetValue<int> the outcome depends on how ClosedXML converts text.
                    worksheet.Cell(2, 5).Value = "12";

                    // Инструкция
                    worksheet.Cell(4, 1).Value = "Инструкция:";
                    worksheet.Cell(4, 1).Style.Font.Bold = true;
                    worksheet.Cell(5, 1).Value = "1. Заполните данные начиная со строки 2";
                    worksheet.Cell(6, 1).Value = "2. Номенклатурный номер и Название обязательны для заполнения";
                    worksheet.Cell(7, 1).Value = "3. Интервал калибровки указывается в месяцах (число)";
                    worksheet.Cell(8, 1).Value = "4. Серийный номер и Категория не обязательны";

                    // Автонастройка ширины
                    worksheet.Columns().AdjustToContents();

                    workbook.SaveAs(saveFileDialog.FileName);

                    MessageBox.Show("Шаблон сохранен успешно", "Готово",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    Logger.Info("Шаблон инструментов скачан");
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Ошибка при создании шаблона: {ex.Message}", "Ошибка",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    Logger.Error("Ошибка создания шаблона инструментов", ex);
                }
            }
        }
    }
}
