using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using InstrumentAI.Data;
using InstrumentAI.Models;
using InstrumentAI.Services;
using InstrumentAI.ViewModels;
using Microsoft.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InstrumentAI.Tests
{
    public class DatabaseServiceTests
    {
        private readonly DatabaseService _db = new();

        private static string Unique(string prefix) => prefix + " " + Guid.NewGuid().ToString("N")[..8];

        private int AddWorkshop(string name)
        {
            _db.AddWorkshop(name);
            return _db.GetAllWorkshops().Single(w => w.Name == name).Id;
        }

        private int AddPosition(string name)
        {
            _db.AddPosition(name);
            return _db.GetAllPositions().Single(p => p.Name == name).Id;
        }

        private Employee AddEmployee(int? workshopId = null, string? hireDate = null)
        {
            var name = Unique("Сотрудник");
            _db.AddEmployee(new Employee
            {
                FullName = name,
                WorkshopId = workshopId ?? AddWorkshop(Unique("Цех")),
                PositionId = AddPosition(Unique("Должность")),
                Phone = "123",
                HireDate = hireDate
            });
            return _db.GetAllEmployees().Single(e => e.FullName == name);
        }

        private Tool AddTool(string? name = null)
        {
            name ??= Unique("Дрель");
            _db.AddToolName(name);
            var model = Unique("Модель");
            _db.AddToolModel(model);
            var inv = Unique("INV");
            _db.AddTool(new Tool
            {
                NameId = _db.GetAllToolNames().Single(n => n.Name == name).Id,
                ModelId = _db.GetAllToolModels().Single(m => m.Model == model).Id,
                InventoryNumber = inv
            });
            return _db.GetAllTools().Single(t => t.InventoryNumber == inv);
        }

        [Fact]
        public void CompanySettings_SavedThenLoaded()
        {
            var name = Unique("Завод");
            _db.SaveCompanySettings(new CompanySettings
            {
                CompanyName = name, CompanyAddress = "ул. Ленина, 1", DirectorName = "Петров",
                DirectorPhone = "555", StorekeeperName = "Кладовщик Иванов"
            });

            var loaded = _db.LoadCompanySettings();
            Assert.Equal(name, loaded.CompanyName);
            Assert.Equal("Кладовщик Иванов", loaded.StorekeeperName);
            Assert.Equal("", loaded.MasterName);
        }

        [Fact]
        public void Employee_AddUpdateDismissRestoreDelete()
        {
            var emp = AddEmployee(hireDate: "05.03.2020");
            Assert.Equal("2020-03-05", emp.HireDate);

            emp.Phone = "999";
            _db.UpdateEmployee(emp);
            var updated = _db.GetAllEmployees().Single(e => e.Id == emp.Id);
            Assert.Equal("999", updated.Phone);
            Assert.Equal("2020-03-05", updated.HireDate);

            _db.DismissEmployee(emp.Id);
            Assert.Contains(_db.GetDismissedEmployees(), e => e.Id == emp.Id);
            Assert.Equal("Уволен", _db.GetAllEmployees().Single(e => e.Id == emp.Id).EmployeeStatus);

            _db.RestoreEmployee(emp.Id);
            Assert.DoesNotContain(_db.GetDismissedEmployees(), e => e.Id == emp.Id);
            Assert.Equal("active", _db.GetAllEmployees().Single(e => e.Id == emp.Id).Status);

            _db.DismissEmployee(emp.Id);
            _db.PermanentlyDeleteEmployee(emp.Id);
            Assert.DoesNotContain(_db.GetAllEmployees(), e => e.Id == emp.Id);
        }

        [Fact]
        public void Employee_WithIssuedTool_HasActiveIssuesAndCannotBeDeleted()
        {
            var emp = AddEmployee();
            var tool = AddTool();
            _db.IssueTool(tool.Id, emp.Id, "01.02.2024", null, null, "Кладовщик");

            Assert.True(_db.HasActiveIssues(emp.Id));
            Assert.Throws<InvalidOperationException>(() => _db.DeleteEmployee(emp.Id));
        }

        [Fact]
        public void WorkshopsAndPositions_AddRename_DeleteRefusedWhileHeld()
        {
            var wsId = AddWorkshop(Unique("Цех"));
            var renamed = Unique("Цех новый");
            _db.UpdateWorkshop(wsId, renamed);
            Assert.Equal(renamed, _db.GetAllWorkshops().Single(w => w.Id == wsId).Name);

            var posId = AddPosition(Unique("Должность"));
            var renamedPos = Unique("Должность новая");
            _db.UpdatePosition(posId, renamedPos);
            Assert.Equal(renamedPos, _db.GetAllPositions().Single(p => p.Id == posId).Name);

            var emp = AddEmployee(workshopId: wsId);
            Assert.Equal(1, _db.GetEmployeeCountInWorkshop(wsId));
            Assert.Equal(1, _db.GetEmployeeCountInPosition(emp.PositionId));
            Assert.Throws<SqliteException>(() => _db.DeleteWorkshop(wsId));
            Assert.Throws<SqliteException>(() => _db.DeletePosition(emp.PositionId));

            _db.DeletePosition(posId);
            Assert.DoesNotContain(_db.GetAllPositions(), p => p.Id == posId);
        }

        [Fact]
        public void Tool_AddUniqueUpdate_DeleteRefusedWhileIssued()
        {
            var tool = AddTool();
            Assert.Equal("На складе", tool.Status);
            Assert.False(_db.IsInventoryNumberUnique(tool.InventoryNumber));
            Assert.True(_db.IsInventoryNumberUnique(tool.InventoryNumber, tool.Id));
            Assert.Throws<SqliteException>(() => _db.AddTool(new Tool
            {
                NameId = tool.NameId, ModelId = tool.ModelId, InventoryNumber = tool.InventoryNumber
            }));

            tool.Status = "В ремонте";
            _db.UpdateTool(tool);
            Assert.Equal("В ремонте", _db.GetAllTools().Single(t => t.Id == tool.Id).Status);

            tool.Status = "На складе";
            _db.UpdateTool(tool);
            var emp = AddEmployee();
            _db.IssueTool(tool.Id, emp.Id, "01.02.2024", null, null, null);
            Assert.Throws<InvalidOperationException>(() => _db.DeleteTool(tool.Id));

            _db.ReturnTool(_db.GetCurrentToolIssue(tool.Id).Single().Id, "02.02.2024", "Исправен");
            _db.DeleteTool(tool.Id);
            Assert.DoesNotContain(_db.GetAllTools(), t => t.Id == tool.Id);
        }

        [Fact]
        public void GenerateUniqueInventoryNumber_GivesFreeEightDigitNumber()
        {
            var number = _db.GenerateUniqueInventoryNumber();
            Assert.Matches("^[0-9]{8}$", number);
            Assert.True(_db.IsInventoryNumberUnique(number));

            var tool = AddTool();
            Assert.Equal(new[] { tool.InventoryNumber }, _db.FindInventoryNumbers(tool.InventoryNumber[..12]));
        }

        [Fact]
        public void ToolNamesAndModels_AddRename_DeleteRefusedWhileUsed()
        {
            var tool = AddTool();
            var newName = Unique("Перфоратор");
            _db.UpdateToolName(tool.NameId, newName);
            var newModel = Unique("Модель новая");
            _db.UpdateToolModel(tool.ModelId, newModel);

            var reloaded = _db.GetAllTools().Single(t => t.Id == tool.Id);
            Assert.Equal(newName, reloaded.Name);
            Assert.Equal(newModel, reloaded.Model);
            Assert.Equal(1, _db.GetAllToolNames().Single(n => n.Id == tool.NameId).ToolCount);

            Assert.False(_db.DeleteToolName(tool.NameId));
            Assert.False(_db.DeleteToolModel(tool.ModelId));

            var freeName = Unique("Ключ");
            _db.AddToolName(freeName);
            Assert.True(_db.DeleteToolName(_db.GetAllToolNames().Single(n => n.Name == freeName).Id));
            Assert.DoesNotContain(_db.GetAllToolNames(), n => n.Name == freeName);
        }

        [Fact]
        public void IssueAndReturn_MoveToolAndIssueBetweenLists()
        {
            var emp = AddEmployee();
            var tool = AddTool();

            _db.IssueTool(tool.Id, emp.Id, "10.01.2024", "15.01.2024", "с кейсом", "Кладовщик");
            Assert.Equal("Выдан", _db.GetAllTools().Single(t => t.Id == tool.Id).Status);
            Assert.DoesNotContain(_db.GetAvailableTools(), t => t.Id == tool.Id);
            var issue = Assert.Single(_db.GetCurrentIssuesByEmployee(emp.Id));
            Assert.Equal("2024-01-10", issue.IssueDate);
            Assert.Equal("10.01.2024", issue.IssueDateDisplay);
            Assert.Equal("Кладовщик", issue.IssuedBy);
            Assert.Equal(tool.InventoryNumber, issue.InventoryNumber);
            Assert.Contains(_db.GetOverdueIssues(), i => i.Id == issue.Id);

            _db.ReturnTool(issue.Id, "20.01.2024", "Износ");
            Assert.Equal("На складе", _db.GetAllTools().Single(t => t.Id == tool.Id).Status);
            Assert.Empty(_db.GetCurrentIssuesByEmployee(emp.Id));
            var past = Assert.Single(_db.GetHistoryIssuesByEmployee(emp.Id));
            Assert.Equal("Износ", past.ReturnReason);
            Assert.Equal("20.01.2024", past.ActualReturnDateDisplay);
            Assert.DoesNotContain(_db.GetOverdueIssues(), i => i.Id == issue.Id);
            Assert.Single(_db.GetToolHistory(tool.Id));
            Assert.Contains(_db.GetIssuesForExport(), i => i.Id == issue.Id);
        }

        [Fact]
        public void Issue_WithoutPlannedDate_IsNeverOverdue()
        {
            var emp = AddEmployee();
            var tool = AddTool();
            _db.IssueTool(tool.Id, emp.Id, "10.01.2020", "", null, null);

            var issue = Assert.Single(_db.GetCurrentIssuesByEmployee(emp.Id));
            Assert.Null(issue.PlannedReturnDate);
            Assert.Equal("", issue.PlannedReturnDateDisplay);
            Assert.DoesNotContain(_db.GetOverdueIssues(), i => i.Id == issue.Id);
        }

        [Fact]
        public void Scrap_RefusedWhileIssued_ThenListedRestoredDeleted()
        {
            var emp = AddEmployee();
            var tool = AddTool();
            _db.IssueTool(tool.Id, emp.Id, "10.01.2024", null, null, null);
            Assert.Throws<InvalidOperationException>(() => _db.ScrapeTool(tool.Id));

            _db.ReturnTool(_db.GetCurrentToolIssue(tool.Id).Single().Id, "11.01.2024", "Сломан");
            _db.ScrapeTool(tool.Id);
            Assert.Contains(_db.GetScrappedTools(), t => t.Id == tool.Id);

            _db.RestoreTool(tool.Id);
            Assert.DoesNotContain(_db.GetScrappedTools(), t => t.Id == tool.Id);
            Assert.Equal("На складе", _db.GetAllTools().Single(t => t.Id == tool.Id).Status);

            _db.ScrapeTool(tool.Id);
            _db.PermanentlyDeleteTool(tool.Id);
            Assert.DoesNotContain(_db.GetAllTools(), t => t.Id == tool.Id);
            Assert.Empty(_db.GetToolHistory(tool.Id));
        }

        private Equipment AddEquipment()
        {
            var inv = Unique("EQ");
            _db.AddEquipment(new Equipment
            {
                Name = "Станок", Model = "16К20", InventoryNumber = inv,
                CommissioningDate = new DateTime(2021, 6, 1)
            });
            return _db.GetAllEquipment().Single(e => e.InventoryNumber == inv);
        }

        [Fact]
        public void Equipment_AddUpdate_DeleteRemovesPlansAndHistory()
        {
            var eq = AddEquipment();
            Assert.Equal("В работе", eq.Status);
            Assert.Equal(new DateTime(2021, 6, 1), eq.CommissioningDate);
            Assert.False(_db.IsEquipmentInventoryNumberUnique(eq.InventoryNumber));
            Assert.True(_db.IsEquipmentInventoryNumberUnique(eq.InventoryNumber, eq.Id));

            eq.Location = "Цех 2";
            eq.Status = "В ремонте";
            _db.UpdateEquipment(eq);
            var updated = _db.GetAllEquipment().Single(e => e.Id == eq.Id);
            Assert.Equal("Цех 2", updated.Location);
            Assert.Equal("В ремонте", updated.Status);

            _db.SaveMaintenanceSchedule(eq.Id, new MaintenancePlanItem
            {
                Type = "ТО-1", Name = "Смазка", ScheduleType = "Интервал", ScheduleValue = "30",
                IntervalDays = 30, NextDue = DateTime.Today.AddDays(30)
            });
            _db.AddMaintenance(new Maintenance { EquipmentId = eq.Id, MaintenanceType = "ТО-1", Result = "Выполнено" });
            Assert.NotNull(_db.GetLastMaintenance(eq.Id));

            _db.DeleteEquipment(eq.Id);
            Assert.DoesNotContain(_db.GetAllEquipment(), e => e.Id == eq.Id);
            Assert.Empty(_db.LoadMaintenancePlans(eq.Id));
            Assert.Empty(_db.GetMaintenanceHistory(eq.Id));
        }

        [Fact]
        public void MaintenancePlan_SaveLoadCompleteUpdateDelete_AndUpcoming()
        {
            var eq = AddEquipment();
            var plan = new MaintenancePlanItem
            {
                Type = "ТО-2", Name = "Замена масла", ScheduleType = "Интервал", ScheduleValue = "90",
                IntervalDays = 90, NextDue = DateTime.Today.AddDays(5)
            };
            plan.Id = _db.SaveMaintenanceSchedule(eq.Id, plan);

            var loaded = Assert.Single(_db.LoadMaintenancePlans(eq.Id));
            Assert.Equal(DateTime.MinValue, loaded.LastPerformed);
            Assert.Equal(DateTime.Today.AddDays(5), loaded.NextDue);
            Assert.Contains(_db.GetAllUpcomingMaintenance(14), u => u.EquipmentId == eq.Id && u.MaintenanceType == "ТО-2");

            loaded.LastPerformed = DateTime.Today;
            loaded.NextDue = loaded.CalculateNextDate();
            _db.UpdateMaintenanceCompletion(loaded.Id, loaded.LastPerformed, loaded.NextDue);
            var done = _db.LoadMaintenancePlans(eq.Id).Single();
            Assert.Equal(DateTime.Today, done.LastPerformed);
            Assert.Equal(DateTime.Today.AddDays(90), done.NextDue);
            Assert.DoesNotContain(_db.GetAllUpcomingMaintenance(14), u => u.EquipmentId == eq.Id);

            done.Name = "Замена масла и фильтра";
            done.IntervalDays = 10;
            done.NextDue = DateTime.Today.AddDays(10);
            _db.UpdateMaintenanceSchedule(done.Id, done);
            var edited = _db.LoadMaintenancePlans(eq.Id).Single();
            Assert.Equal("Замена масла и фильтра", edited.Name);
            Assert.Contains(_db.GetAllUpcomingMaintenance(14), u => u.EquipmentId == eq.Id);

            _db.DeleteMaintenanceSchedule(edited.Id);
            Assert.Empty(_db.LoadMaintenancePlans(eq.Id));
        }

        [Fact]
        public void RecentActivities_KeepOnlyNewestFifty()
        {
            _db.AddRecentActivity("Старое", "маркер", "Сотрудники");
            Thread.Sleep(1100);
            for (int i = 0; i < 50; i++)
                _db.AddRecentActivity("Новое", $"#{i}", "Инструменты");

            var all = _db.GetRecentActivities(100);
            Assert.Equal(50, all.Count);
            Assert.All(all, a => Assert.Equal("Новое", a.ActionType));
        }

        [Fact]
        public void ReportFigures_CountIssuesToolsEmployees()
        {
            var before = _db.GetToolsByStatus();
            var wsId = AddWorkshop(Unique("Цех отчёта"));
            var emp = AddEmployee(workshopId: wsId);
            AddEmployee(workshopId: wsId);
            var tool = AddTool();
            var today = DateTime.Today.ToString("dd.MM.yyyy");
            _db.IssueTool(tool.Id, emp.Id, today, null, null, null);
            _db.ReturnTool(_db.GetCurrentToolIssue(tool.Id).Single().Id, today, "ok");
            _db.IssueTool(tool.Id, emp.Id, today, null, null, null);

            Assert.True(_db.GetIssuesByDay(7)[DateTime.Today.ToString("dd.MM")] >= 2);
            var top = _db.GetTopTools(1000);
            Assert.Contains((tool.Name + " " + tool.Model, 2), top);
            var wsName = _db.GetAllWorkshops().Single(w => w.Id == wsId).Name;
            Assert.Equal(2, _db.GetEmployeesByWorkshop()[wsName]);
            var after = _db.GetToolsByStatus();
            Assert.Equal(before.GetValueOrDefault("Выдан") + 1, after["Выдан"]);
        }

        [Fact]
        public void Backups_HoldLatestData_KeepFive_OneAutoADay()
        {
            var name = Unique("Копия");
            _db.SaveCompanySettings(new CompanySettings
            {
                CompanyName = name, CompanyAddress = "-", DirectorName = "-", DirectorPhone = "-"
            });

            var path = BackupService.CreateBackup("manual");
            Assert.NotNull(path);
            using (var conn = new SqliteConnection($"Data Source={path};Mode=ReadOnly;Pooling=False"))
            {
                conn.Open();
                using var cmd = new SqliteCommand("SELECT CompanyName FROM company_settings", conn);
                Assert.Equal(name, cmd.ExecuteScalar());
            }

            for (int i = 0; i < 6; i++)
                BackupService.CreateBackup("test" + i);
            var files = Directory.GetFiles(BackupService.BackupDirectory, "company_*.db");
            Assert.Equal(5, files.Length);
            Assert.Contains(files, f => Path.GetFileName(f).StartsWith("company_test5_"));

            BackupService.AutoBackupAtStartup();
            BackupService.AutoBackupAtStartup();
            Assert.Single(Directory.GetFiles(BackupService.BackupDirectory, $"company_auto_{DateTime.Now:yyyy-MM-dd}*.db"));
        }
    }
}
