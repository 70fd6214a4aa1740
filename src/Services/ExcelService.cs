/*
 * Moves employees, tools and tool issue records between the database and .xlsx workbooks through
 * ClosedXML, and writes blank import templates. Each export reads a full list from the shared
 * DatabaseService, writes a styled header in row 1 and one record per row from row 2, autosizes
 * the columns, asks for a path, saves, and hands the path to VerifyAndReport. Each import reads
 * the first worksheet and skips its first used row. It validates each remaining row, turns names
 * into ids through the GetOrCreate helpers and adds records one at a time, then shows a summary of
 * successes and failures. Write-permission failures during export go to ShowAccessDeniedHelp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ClosedXML.Excel;
using Microsoft.Win32;
using InstrumentAI.Data;
using InstrumentAI.Models;

namespace InstrumentAI.Services
{
    /// <summary>
    /// Its only state is the DatabaseService below, so its public methods can be called in any
    /// order; each one opens its own file dialog and message boxes.
    /// </summary>
    public class ExcelService
    {
        /// <summary>
        /// One DatabaseService per ExcelService instance, shared by every export, import and
        /// GetOrCreate helper.
        /// </summary>
        private readonly DatabaseService _dbService = new DatabaseService();

        // Экспорт списка сотрудников в Excel
        public void ExportEmployeesToExcel()
        {
            try
            {
                // The whole list is loaded before any cell is written; an empty list still
                // produces a header-only workbook that can be saved.
                var employees = _dbService.GetAllEmployees();

                // The workbook exists only inside this using block, so it is disposed both after
                // saving and when the user cancels the dialog.
                using (var workbook = new XLWorkbook())
                {
                    var worksheet = workbook.Worksheets.Add("Сотрудники");

                    // Заголовки
                    string[] headers = { "ID", "ФИО", "Цех", "Должность", "Телефон", "Дата приёма" };
                    // ClosedXML cells are 1-based, hence i + 1: header index 0 goes to column A
                    // and index 5 to column F.
                    for (int i = 0; i < headers.Length; i++)
                    {
                        worksheet.Cell(1, i + 1).Value = headers[i];
                    }
                    // The styled range spans exactly as many columns as there are headers, so
                    // adding a header extends the styling with no other change.
                    var headerRange = worksheet.Range(1, 1, 1, headers.Length);
                    headerRange.Style.Font.Bold = true;
                    headerRange.Style.Fill.BackgroundColor = XLColor.LightBlue;
                    headerRange.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
                    headerRange.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;

                    // Данные
                    for (int i = 0; i < employees.Count; i++)
                    {
                        var emp = employees[i];
                        // Row 1 holds the header, so the record at list index 0 lands in row 2 and
                        // index 9 in row 11.
                        int row = i + 2;

                        worksheet.Cell(row, 1).Value = emp.Id;
                        worksheet.Cell(row, 2).Value = emp.FullName;
                        worksheet.Cell(row, 3).Value = emp.WorkshopName;
                        worksheet.Cell(row, 4).Value = emp.PositionName;
                        // Null phone and hire date are replaced with empty strings before being
                        // assigned; the other fields are written unchanged.
                        worksheet.Cell(row, 5).Value = emp.Phone ?? "";
                        worksheet.Cell(row, 6).Value = emp.HireDate ?? "";
                    }

                    // Autosizing runs after the data is written, so column widths account for both
                    // header text and values.
                    worksheet.Columns().AdjustToContents();

                    // Сохранение
                    var saveFileDialog = new SaveFileDialog
                    {
                        FileName = $"Employees_{DateTime.Now:yyyyMMdd_HHmm}.xlsx",
                        Filter = "Excel files (*.xlsx)|*.xlsx",
                        Title = "Сохранить список сотрудников"
                    };

                    // ShowDialog returns a nullable bool and only an explicit true means a path
                    // was chosen; cancel skips saving and shows nothing. The suggested name
                    // carries the time to the minute, so two exports within one minute propose the
                    // same name.
                    if (saveFileDialog.ShowDialog() == true)
                    {
                        // SaveAs throws UnauthorizedAccessException when the folder refuses
                        // writes, which the first catch below turns into the access help dialog.
                        workbook.SaveAs(saveFileDialog.FileName);
                        // Existence is checked after saving because the file can be missing even
                        // when SaveAs returns without an exception.
                        VerifyAndReport(saveFileDialog.FileName, employees.Count, "сотрудников");
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // This catch has to stay before the general Exception catch; C# rejects a specific
                // catch placed after a broader one.
                ShowAccessDeniedHelp();
            }
            catch (Exception ex)
            {
                // Any other failure, including a database error from the initial read, is logged
                // and shown here, and the method then returns normally to its caller.
                Logger.Error("Ошибка экспорта сотрудников", ex);
                System.Windows.MessageBox.Show("Ошибка при экспорте: " + ex.Message, "Ошибка",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        // Экспорт списка инструментов в Excel
        public void ExportToolsToExcel()
        {
            try
            {
                // Same sequence as the employee export, with five columns; Status is written as
                // stored, without any mapping.
                var tools = _dbService.GetAllTools();

                using (var workbook = new XLWorkbook())
                {
                    var worksheet = workbook.Worksheets.Add("Инструменты");

                    string[] headers = { "ID", "Название", "Модель", "Инв. номер", "Статус" };
                    for (int i = 0; i < headers.Length; i++)
                    {
                        worksheet.Cell(1, i + 1).Value = headers[i];
                    }
                    var headerRange = worksheet.Range(1, 1, 1, headers.Length);
                    headerRange.Style.Font.Bold = true;
                    headerRange.Style.Fill.BackgroundColor = XLColor.LightGreen;
                    headerRange.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
                    headerRange.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;

                    for (int i = 0; i < tools.Count; i++)
                    {
                        var tool = tools[i];
                        // Data rows again start at row 2, directly under the header.
                        int row = i + 2;

                        worksheet.Cell(row, 1).Value = tool.Id;
                        worksheet.Cell(row, 2).Value = tool.Name;
                        worksheet.Cell(row, 3).Value = tool.Model;
                        worksheet.Cell(row, 4).Value = tool.InventoryNumber;
                        worksheet.Cell(row, 5).Value = tool.Status;
                    }

                    worksheet.Columns().AdjustToContents();

                    var saveFileDialog = new SaveFileDialog
                    {
                        FileName = $"Tools_{DateTime.Now:yyyyMMdd_HHmm}.xlsx",
                        Filter = "Excel files (*.xlsx)|*.xlsx",
                        Title = "Сохранить список инструментов"
                    };

                    if (saveFileDialog.ShowDialog() == true)
                    {
                        // If the dialog is cancelled, the built workbook is never saved and is
                        // discarded when the using block ends.
                        workbook.SaveAs(saveFileDialog.FileName);
                        VerifyAndReport(saveFileDialog.FileName, tools.Count, "инструментов");
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                ShowAccessDeniedHelp();
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка экспорта инструментов", ex);
                System.Windows.MessageBox.Show("Ошибка при экспорте: " + ex.Message, "Ошибка",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        // Экспорт истории выдач в Excel
        public void ExportIssuesToExcel()
        {
            try
            {
                // The dates arrive as the IssueDateDisplay, PlannedReturnDateDisplay and
                // ActualReturnDateDisplay properties of each record, so no date formatting is done
                // here.
                var issues = _dbService.GetIssuesForExport();

                using (var workbook = new XLWorkbook())
                {
                    var worksheet = workbook.Worksheets.Add("Выдачи инструментов");

                    // Twelve headers for the twelve cells written per row below; a column added to
                    // one list must be added to the other at the same position.
                    string[] headers = { "ID", "Инв.№", "Инструмент", "Модель", "Сотрудник", "Дата выдачи",
                                        "Вернуть до", "Дата возврата", "Причина возврата", "Комплектация", "Кто выдал", "Статус" };
                    for (int i = 0; i < headers.Length; i++)
                    {
                        worksheet.Cell(1, i + 1).Value = headers[i];
                    }
                    var headerRange = worksheet.Range(1, 1, 1, headers.Length);
                    headerRange.Style.Font.Bold = true;
                    headerRange.Style.Fill.BackgroundColor = XLColor.LightSalmon;
                    headerRange.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
                    headerRange.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;

                    for (int i = 0; i < issues.Count; i++)
                    {
                        var issue = issues[i];
                        int row = i + 2;

                        worksheet.Cell(row, 1).Value = issue.Id;
                        worksheet.Cell(row, 2).Value = issue.InventoryNumber;
                        worksheet.Cell(row, 3).Value = issue.ToolName;
                        worksheet.Cell(row, 4).Value = issue.ToolModel;
                        worksheet.Cell(row, 5).Value = issue.EmployeeName;
                        worksheet.Cell(row, 6).Value = issue.IssueDateDisplay;
                        worksheet.Cell(row, 7).Value = issue.PlannedReturnDateDisplay;
                        worksheet.Cell(row, 8).Value = issue.ActualReturnDateDisplay;
                        // Return reason, notes and issuer fall back to empty strings when null;
                        // the other issue fields are written as they come.
                        worksheet.Cell(row, 9).Value = issue.ReturnReason ?? "";
                        worksheet.Cell(row, 10).Value = issue.Notes ?? "";
                        worksheet.Cell(row, 11).Value = issue.IssuedBy ?? "";
                        worksheet.Cell(row, 12).Value = issue.Status;
                    }

                    worksheet.Columns().AdjustToContents();

                    var saveFileDialog = new SaveFileDialog
                    {
                        FileName = $"Issues_{DateTime.Now:yyyyMMdd_HHmm}.xlsx",
                        Filter = "Excel files (*.xlsx)|*.xlsx",
                        Title = "Сохранить историю выдач"
                    };

                    if (saveFileDialog.ShowDialog() == true)
                    {
                        workbook.SaveAs(saveFileDialog.FileName);
                        // The noun passed here follows the count in both the log line and the
                        // message box.
                        VerifyAndReport(saveFileDialog.FileName, issues.Count, "записей о выдачах");
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                ShowAccessDeniedHelp();
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка экспорта выдач", ex);
                System.Windows.MessageBox.Show("Ошибка при экспорте: " + ex.Message, "Ошибка",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        // Проверяет, что файл реально появился на диске, и честно сообщает об этом.
        private static void VerifyAndReport(string path, int count, string what)
        {
            // File.Exists is the only success signal: with the file present it logs and shows the
            // count, otherwise it logs an error and lists likely causes instead of reporting
            // success.
            if (File.Exists(path))
            {
                // The count is whatever the caller passed, not read back from the file; the
                // template downloads pass 1.
                Logger.Info($"Экспорт: сохранено {count} {what} в {path}");
                System.Windows.MessageBox.Show($"Экспорт завершен!\nСохранено {count} {what}.\n\nФайл:\n{path}",
                    "Успех", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
            else
            {
                Logger.Error("Экспорт: файл отсутствует после SaveAs: " + path);
                System.Windows.MessageBox.Show(
                    "Файл не удалось создать по указанному пути.\n\n" +
                    "Путь: " + path + "\n\n" +
                    "Возможные причины:\n" +
                    "• Windows заблокировала запись (см. «Недопустимые изменения заблокированы»);\n" +
                    "• антивирус удалил файл сразу после создания;\n" +
                    "• нет прав записи в эту папку.\n\n" +
                    "Попробуйте сохранить в другую папку (например D:\\ или Загрузки).",
                    "Ошибка сохранения",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        // Подсказка по «Защите от программ-шантажистов» (Controlled Folder Access).
        private static void ShowAccessDeniedHelp()
        {
            // Logged before asking, so every blocked export leaves a log entry whether or not the
            // user opens the settings.
            Logger.Error("Экспорт заблокирован: отказано в доступе (вероятно, Controlled Folder Access)");
            var answer = System.Windows.MessageBox.Show(
                "Windows запретила программе запись файла в эту папку.\n\n" +
                "Обычно это «Защита от программ-шантажистов» (Безопасность Windows):\n" +
                "в уведомлениях вы могли видеть «Недопустимые изменения заблокированы».\n\n" +
                "── ЧТО ДЕЛАТЬ ──\n\n" +
                "Вариант 1 (быстрый): при сохранении выберите папку,\n" +
                "не защищённую Windows (например, D:\\ или Загрузки).\n\n" +
                "Вариант 2 (постоянный): разрешите программе запись:\n" +
                "Параметры → Конфиденциальность и защита → Безопасность Windows →\n" +
                "Защита от вирусов и угроз → Управление защитой от программ-шантажистов →\n" +
                "Доступ к контролируемым папкам → Разрешить приложению →\n" +
                "укажите InstrumentAI.exe.\n\n" +
                "Открыть настройки сейчас?",
                "Запись заблокирована Windows",
                System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning);

            // Only Yes launches anything; No just closes the dialog, and the export method then
            // returns normally.
            if (answer == System.Windows.MessageBoxResult.Yes)
            {
                try
                {
                    // UseShellExecute lets the shell hand the URI scheme to its registered handler
                    // instead of treating it as an executable path.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = "windowsdefender://RansomwareProtection",
                        UseShellExecute = true
                    });
                }
                catch
                {
                    // If the first settings URI cannot be opened, a second, more general one is
                    // tried; a failure there is swallowed so the help dialog never throws back
                    // into the export's catch.
                    try
                    {
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                        {
                            FileName = "ms-settings:windowsdefender",
                            UseShellExecute = true
                        });
                    }
                    catch { }
                }
            }
        }

        // Импорт списка сотрудников из Excel
        public void ImportEmployeesFromExcel()
        {
            try
            {
                // Nothing is read until the user confirms a file; cancelling returns without any
                // message.
                var openFileDialog = new OpenFileDialog
                {
                    Filter = "Excel files (*.xlsx)|*.xlsx",
                    Title = "Выберите файл для импорта сотрудников"
                };

                if (openFileDialog.ShowDialog() == true)
                {
                    // A locked or malformed file makes this constructor throw, which lands in the
                    // outer catch and ends the import before any row is added.
                    using (var workbook = new XLWorkbook(openFileDialog.FileName))
                    {
                        // Only the first worksheet is read, whatever its name.
                        var worksheet = workbook.Worksheet(1);
                        // RangeUsed returns null for a sheet with no used cells, and the
                        // null-conditional then leaves rows null. The first used row is dropped
                        // even if it is not row 1. A sheet with only a header gives an empty,
                        // non-null sequence and a summary of 0 imported, 0 errors.
                        var rows = worksheet.RangeUsed()?.RowsUsed().Skip(1); // Пропускаем заголовок

                        if (rows == null)
                        {
                            System.Windows.MessageBox.Show("Файл пуст или не содержит данных.", "Ошибка",
                                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                            return;
                        }

                        // errors counts every rejected row, while errorMessages only gets text for
                        // rows that threw, so they can differ: three rows with blank required
                        // fields plus two failed inserts give errors = 5 with two messages.
                        int imported = 0;
                        int errors = 0;
                        List<string> errorMessages = new List<string>();

                        foreach (var row in rows)
                        {
                            // Each row has its own try, so a failing row is counted and skipped
                            // and the loop goes on with the next one.
                            try
                            {
                                // Структура: ФИО | Цех | Должность | Телефон
                                string fullName = row.Cell(1).GetString().Trim();
                                // GetString returns an empty string for an empty cell, so Trim has
                                // a string to work on.
                                string workshopName = row.Cell(2).GetString().Trim();
                                string positionName = row.Cell(3).GetString().Trim();
                                string phone = row.Cell(4).GetString().Trim();

                                // Phone is the only optional column; a row missing name, workshop
                                // or position is counted as an error without a message.
                                if (string.IsNullOrWhiteSpace(fullName) || 
                                    string.IsNullOrWhiteSpace(workshopName) || 
                                    string.IsNullOrWhiteSpace(positionName))
                                {
                                    errors++;
                                    continue;
                                }

                                // Поиск или создание цеха
                                int workshopId = GetOrCreateWorkshop(workshopName);
                                // Both lookups run before the insert; if AddEmployee then fails, a
                                // workshop or position created for this row stays in the database.
                                int positionId = GetOrCreatePosition(positionName);

                                // Only the four template columns are mapped; HireDate is not set
                                // from the file.
                                var employee = new Employee
                                {
                                    FullName = fullName,
                                    WorkshopId = workshopId,
                                    PositionId = positionId,
                                    Phone = phone
                                };

                                _dbService.AddEmployee(employee);
                                imported++;
                            }
                            catch (Exception ex)
                            {
                                errors++;
                                errorMessages.Add($"Ошибка в строке: {ex.Message}");
                            }
                        }

                        // The summary appears even when nothing was imported; the icon becomes a
                        // warning as soon as one row counts as an error.
                        string message = $"Импорт завершен!\n✅ Импортировано: {imported}\n❌ Ошибок: {errors}";
                        if (errorMessages.Any())
                        {
                            // At most five messages are listed: with eight failed inserts the box
                            // lists the first five while the counter above still says 8.
                            message += "\n\nДетали ошибок:\n" + string.Join("\n", errorMessages.Take(5));
                        }

                        System.Windows.MessageBox.Show(message, "Результат импорта",
                            System.Windows.MessageBoxButton.OK, 
                            errors > 0 ? System.Windows.MessageBoxImage.Warning : System.Windows.MessageBoxImage.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка импорта сотрудников", ex);
                System.Windows.MessageBox.Show("Ошибка при импорте: " + ex.Message, "Ошибка",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        // Импорт списка инструментов из Excel
        public void ImportToolsFromExcel()
        {
            try
            {
                var openFileDialog = new OpenFileDialog
                {
                    Filter = "Excel files (*.xlsx)|*.xlsx",
                    Title = "Выберите файл для импорта инструментов"
                };

                if (openFileDialog.ShowDialog() == true)
                {
                    using (var workbook = new XLWorkbook(openFileDialog.FileName))
                    {
                        var worksheet = workbook.Worksheet(1);
                        // Same header skip and empty-sheet handling as the employee import.
                        var rows = worksheet.RangeUsed()?.RowsUsed().Skip(1);

                        if (rows == null)
                        {
                            System.Windows.MessageBox.Show("Файл пуст или не содержит данных.", "Ошибка",
                                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                            return;
                        }

                        int imported = 0;
                        int errors = 0;
                        List<string> errorMessages = new List<string>();

                        foreach (var row in rows)
                        {
                            try
                            {
                                // Структура: Название | Модель | Инв. номер | Статус
                                string toolName = row.Cell(1).GetString().Trim();
                                string model = row.Cell(2).GetString().Trim();
                                string inventoryNumber = row.Cell(3).GetString().Trim();
                                string status = row.Cell(4).GetString().Trim();

                                // Status is the only optional column; name, model and inventory
                                // number are required.
                                if (string.IsNullOrWhiteSpace(toolName) || 
                                    string.IsNullOrWhiteSpace(model) || 
                                    string.IsNullOrWhiteSpace(inventoryNumber))
                                {
                                    errors++;
                                    continue;
                                }

                                // Проверка уникальности инв. номера
                                if (!_dbService.IsInventoryNumberUnique(inventoryNumber))
                                {
                                    errors++;
                                    errorMessages.Add($"Инв.№ {inventoryNumber} уже существует");
                                    continue;
                                }

                                // The inventory number check above runs before these lookups, so a
                                // rejected duplicate creates no tool name or model entry.
                                int toolNameId = GetOrCreateToolName(toolName);
                                int toolModelId = GetOrCreateToolModel(model);

                                // Статус по умолчанию "На складе" если не указан
                                if (string.IsNullOrWhiteSpace(status))
                                {
                                    // Only an empty status is replaced; any other text is stored
                                    // as given, without checking it against known statuses.
                                    status = "На складе";
                                }

                                var tool = new Tool
                                {
                                    NameId = toolNameId,
                                    ModelId = toolModelId,
                                    InventoryNumber = inventoryNumber,
                                    Status = status
                                };

                                _dbService.AddTool(tool);
                                imported++;
                            }
                            catch (Exception ex)
                            {
                                errors++;
                                // Exceptions from the lookups and from AddTool both land here, so
                                // an insert that fails after a lookup created a name or model
                                // leaves that entry in place.
                                errorMessages.Add($"Ошибка: {ex.Message}");
                            }
                        }

                        string message = $"Импорт инструментов завершен!\n✅ Импортировано: {imported}\n❌ Ошибок: {errors}";
                        if (errorMessages.Any())
                        {
                            message += "\n\nДетали ошибок:\n" + string.Join("\n", errorMessages.Take(5));
                        }

                        System.Windows.MessageBox.Show(message, "Результат импорта",
                            System.Windows.MessageBoxButton.OK,
                            errors > 0 ? System.Windows.MessageBoxImage.Warning : System.Windows.MessageBoxImage.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка импорта инструментов", ex);
                System.Windows.MessageBox.Show("Ошибка при импорте: " + ex.Message, "Ошибка",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        // Вспомогательные методы
        private int GetOrCreateWorkshop(string name)
        {
            // The full list is read on every call. Matching uses OrdinalIgnoreCase, so an imported
            // "MAIN" reuses an existing "Main" and returns its id. A new entry's id is found by
            // re-reading the list and matching the name.
            var workshops = _dbService.GetAllWorkshops();
            var existing = workshops.FirstOrDefault(w => w.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
                return existing.Id;

            _dbService.AddWorkshop(name);
            // First throws InvalidOperationException if the name is still not found after the
            // insert; during import that exception is caught per row and counted as an error.
            return _dbService.GetAllWorkshops().First(w => w.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).Id;
        }

        /// <summary>
        /// Same find-or-add pattern as GetOrCreateWorkshop, applied to positions.
        /// </summary>
        private int GetOrCreatePosition(string name)
        {
            var positions = _dbService.GetAllPositions();
            var existing = positions.FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
                return existing.Id;

            _dbService.AddPosition(name);
            return _dbService.GetAllPositions().First(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).Id;
        }

        /// <summary>
        /// Same find-or-add pattern, applied to tool names.
        /// </summary>
        private int GetOrCreateToolName(string name)
        {
            var toolNames = _dbService.GetAllToolNames();
            var existing = toolNames.FirstOrDefault(n => n.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
                return existing.Id;

            _dbService.AddToolName(name);
            return _dbService.GetAllToolNames().First(n => n.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).Id;
        }

        /// <summary>
        /// Same find-or-add pattern, matching on the Model property rather than Name.
        /// </summary>
        private int GetOrCreateToolModel(string model)
        {
            var models = _dbService.GetAllToolModels();
            var existing = models.FirstOrDefault(m => m.Model.Equals(model, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
                return existing.Id;

            _dbService.AddToolModel(model);
            return _dbService.GetAllToolModels().First(m => m.Model.Equals(model, StringComparison.OrdinalIgnoreCase)).Id;
        }

        // Скачать пустой шаблон для сотрудников
        public void DownloadEmployeeTemplate()
        {
            // There is no try/catch here, unlike the exports: failures while building or saving
            // the template propagate to the caller.
            using (var workbook = new XLWorkbook())
            {
                var worksheet = workbook.Worksheets.Add("Шаблон сотрудников");

                // Заголовки
                worksheet.Cell(1, 1).Value = "ФИО";
                // Column order matches what ImportEmployeesFromExcel reads: full name, workshop,
                // position, phone.
                worksheet.Cell(1, 2).Value = "Цех";
                worksheet.Cell(1, 3).Value = "Должность";
                worksheet.Cell(1, 4).Value = "Телефон";

                var headerRange = worksheet.Range(1, 1, 1, 4);
                headerRange.Style.Font.Bold = true;
                headerRange.Style.Fill.BackgroundColor = XLColor.LightBlue;
                headerRange.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;

                // Пример строки
                worksheet.Cell(2, 1).Value = "Иванов Иван Иванович";
                // The sample row sits in row 2, which the import reads as data, so a template
                // imported unchanged adds this example employee.
                worksheet.Cell(2, 2).Value = "Механический";
                worksheet.Cell(2, 3).Value = "Токарь";
                worksheet.Cell(2, 4).Value = "8-999-123-45-67";

                worksheet.Columns().AdjustToContents();

                // The suggested name carries only the date, while the exports also add hours and
                // minutes.
                var saveFileDialog = new SaveFileDialog
                {
                    FileName = $"EmployeeTemplate_{DateTime.Now:yyyyMMdd}.xlsx",
                    Filter = "Excel files (*.xlsx)|*.xlsx",
                    Title = "Сохранить шаблон сотрудников"
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    workbook.SaveAs(saveFileDialog.FileName);
                    // Passing 1 as the count makes the success message report one template saved.
                    VerifyAndReport(saveFileDialog.FileName, 1, "шаблон");
                }
            }
        }

        // Скачать пустой шаблон для инструментов
        public void DownloadToolTemplate()
        {
            // Same layout as the employee template, with the four columns ImportToolsFromExcel
            // reads, in the same order.
            using (var workbook = new XLWorkbook())
            {
                var worksheet = workbook.Worksheets.Add("Шаблон инструментов");

                // Заголовки
                worksheet.Cell(1, 1).Value = "Название";
                worksheet.Cell(1, 2).Value = "Модель";
                worksheet.Cell(1, 3).Value = "Инвентарный номер";
                worksheet.Cell(1, 4).Value = "Статус";

                var headerRange = worksheet.Range(1, 1, 1, 4);
                headerRange.Style.Font.Bold = true;
                headerRange.Style.Fill.BackgroundColor = XLColor.LightGreen;
                headerRange.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;

                // Пример строки
                worksheet.Cell(2, 1).Value = "Дрель";
                // Like the employee sample, this row is treated as data on import and goes through
                // the same checks as any other row, the inventory number check included.
                worksheet.Cell(2, 2).Value = "Bosch GSB 13";
                worksheet.Cell(2, 3).Value = "DR-001";
                worksheet.Cell(2, 4).Value = "На складе";

                worksheet.Columns().AdjustToContents();

                var saveFileDialog = new SaveFileDialog
                {
                    FileName = $"ToolTemplate_{DateTime.Now:yyyyMMdd}.xlsx",
                    Filter = "Excel files (*.xlsx)|*.xlsx",
                    Title = "Сохранить шаблон инструментов"
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    workbook.SaveAs(saveFileDialog.FileName);
                    VerifyAndReport(saveFileDialog.FileName, 1, "шаблон");
                }
            }
        }
    }
}
