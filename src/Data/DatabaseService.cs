/*
 * Keeps the application's company data in one SQLite file under the user's application-data
 * folder, and serves every screen's reads and writes against it. The constructor builds a
 * connection string with foreign keys switched on, then creates the schema and runs column and
 * date migrations once per process. Each public method opens its own short-lived connection, runs
 * parameterized SQL, maps rows to model objects, logs any error through Services.Logger and
 * usually rethrows. A few checks instead return false, 0 or null on error. Dates are written as
 * yyyy-MM-dd text so that SQL date() filters for overdue issues and upcoming maintenance can
 * compare them, and issuing or returning a tool changes the issue row and the tool's Status inside
 * one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace InstrumentAI.Data
{
    /// <summary>
    /// Holds no open connection between calls, so an instance only carries the connection string,
    /// and any number of instances share the same file and the same one-time schema setup.
    /// </summary>
    public class DatabaseService
    {
        /// <summary>
        /// Set once in the constructor. Every method creates a new SqliteConnection from it and
        /// disposes it before returning, so no connection, transaction or reader outlives a single
        /// call.
        /// </summary>
        private readonly string _connectionString;
        /// <summary>
        /// Static, so it is shared by every instance in the process. It becomes true only after the
        /// whole schema and migration sequence has finished; if that sequence throws, it stays
        /// false and the next constructor call runs everything again.
        /// </summary>
        private static bool _initialized;
        
        // Свойство для получения строки соединения
        public string ConnectionString => _connectionString;
        
        // Общий SELECT для выдач.
        // Расположение полей (позиции 0..13) совпадает с ReadToolIssue.
        private const string ToolIssueSelect = @"
            SELECT ti.Id, ti.ToolId, ti.EmployeeId, ti.IssueDate, 
                   ti.PlannedReturnDate, ti.ActualReturnDate, ti.Status,
                   ti.Notes, ti.ReturnReason, ti.IssuedBy,
                   tn.Name as ToolName, tm.Model as ToolModel, t.InventoryNumber,
                   e.FullName as EmployeeName
            FROM tool_issues ti
            JOIN tools t ON ti.ToolId = t.Id
            JOIN tool_names tn ON t.NameId = tn.Id
            JOIN tool_models tm ON t.ModelId = tm.Id
            JOIN employees e ON ti.EmployeeId = e.Id";

        /// <summary>
        /// Building an instance touches the disk: it creates the data folder, and on the first
        /// successful construction in the process it creates or upgrades the schema. Any failure
        /// during that setup escapes from the constructor.
        /// </summary>
        public DatabaseService()
        {
            // Данные компании — ПОЛЬЗОВАТЕЛЬСКИЕ ДАННЫЕ: храним в %AppData%\InstrumentAI и
            // никогда не затираем при обновлении (схема эволюционирует через миграции).
            var appData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            // The file path is fixed to the roaming application-data folder, for example
            // ...\AppData\Roaming\InstrumentAI\company.db on Windows, and nothing here lets a
            // caller choose another location.
            var dbPath = Path.Combine(appData, "InstrumentAI", "company.db");
            // GetDirectoryName can return null or empty only for a root path; the check keeps
            // CreateDirectory from being called with that value.
            var dataDir = Path.GetDirectoryName(dbPath);
            // SQLite creates a missing database file but not missing folders, so the folder must
            // exist before the first Open. CreateDirectory does nothing when the folder is already
            // there.
            if (!string.IsNullOrEmpty(dataDir)) Directory.CreateDirectory(dataDir);
            // With Foreign Keys=True, every connection opened from this string enforces the
            // REFERENCES clauses in the schema. Deleting a row that another table still points to
            // therefore throws, which is why the delete methods below remove child rows first,
            // inside the same transaction.
            _connectionString = $"Data Source={dbPath};Foreign Keys=True";
            // Runs after _connectionString is set, because InitializeDatabase opens a connection
            // with it.
            InitializeDatabase();
        }
        
        /// <summary>
        /// The steps run in a fixed order: journal mode, tables in dependency order (parents before
        /// the tables that reference them), indexes, column migrations, then date migration. CREATE
        /// TABLE IF NOT EXISTS leaves an existing table untouched, so a column added to a CREATE
        /// statement here never reaches an existing user file; only AddColumnIfMissing changes
        /// existing tables.
        /// </summary>
        private void InitializeDatabase()
        {
            // Избегаем повторной инициализации
            if (_initialized) return;
            
            // Every failure is logged and then rethrown, so the constructor fails instead of
            // leaving a half-built schema marked as ready.
            try
            {
                // Logged before the connection is opened, so a failure to open the file still
                // shows up between this line and the error entry.
                Services.Logger.Info("Инициализация базы данных...");
                // This connection is used for every statement below and is disposed when the
                // method leaves, whether it succeeds or throws.
                using var connection = new SqliteConnection(_connectionString);
                // Opening creates company.db if it does not exist yet; the folder was created in
                // the constructor.
                connection.Open();
                
                // Включаем WAL для лучшей производительности
                using var walCmd = new SqliteCommand("PRAGMA journal_mode=WAL;", connection);
                walCmd.ExecuteNonQuery();
                
                // Таблица настроек компании
                Execute(connection, @"
                    CREATE TABLE IF NOT EXISTS company_settings (
                        Id INTEGER PRIMARY KEY AUTOINCREMENT,
                        CompanyName TEXT NOT NULL,
                        CompanyAddress TEXT NOT NULL,
                        DirectorName TEXT NOT NULL,
                        DirectorPhone TEXT NOT NULL,
                        MasterName TEXT,
                        MasterPhone TEXT,
                        CreatedAt DATETIME DEFAULT CURRENT_TIMESTAMP)");
                
                // Цеха
                Execute(connection, @"
                    CREATE TABLE IF NOT EXISTS workshops (
                        Id INTEGER PRIMARY KEY AUTOINCREMENT,
                        Name TEXT NOT NULL UNIQUE,
                        CreatedAt DATETIME DEFAULT CURRENT_TIMESTAMP)");
                
                // Должности
                Execute(connection, @"
                    CREATE TABLE IF NOT EXISTS positions (
                        Id INTEGER PRIMARY KEY AUTOINCREMENT,
                        Name TEXT NOT NULL UNIQUE,
                        CreatedAt DATETIME DEFAULT CURRENT_TIMESTAMP)");
                
                // Сотрудники
                Execute(connection, @"
                    CREATE TABLE IF NOT EXISTS employees (
                        Id INTEGER PRIMARY KEY AUTOINCREMENT,
                        FullName TEXT NOT NULL,
                        WorkshopId INTEGER NOT NULL,
                        PositionId INTEGER NOT NULL,
                        Phone TEXT,
                        HireDate TEXT DEFAULT CURRENT_DATE,
                        Status TEXT DEFAULT 'active',
                        EmployeeStatus TEXT DEFAULT 'Работает',
                        CreatedAt DATETIME DEFAULT CURRENT_TIMESTAMP,
                        FOREIGN KEY (WorkshopId) REFERENCES workshops(Id),
                        FOREIGN KEY (PositionId) REFERENCES positions(Id))");
                
                // Названия инструментов (группы)
                Execute(connection, @"
                    CREATE TABLE IF NOT EXISTS tool_names (
                        Id INTEGER PRIMARY KEY AUTOINCREMENT,
                        Name TEXT NOT NULL UNIQUE,
                        Description TEXT,
                        CreatedAt DATETIME DEFAULT CURRENT_TIMESTAMP)");
                
                // Модели инструментов (уточнения)
                Execute(connection, @"
                    CREATE TABLE IF NOT EXISTS tool_models (
                        Id INTEGER PRIMARY KEY AUTOINCREMENT,
                        Model TEXT NOT NULL UNIQUE,
                        Manufacturer TEXT,
                        Specifications TEXT,
                        CreatedAt DATETIME DEFAULT CURRENT_TIMESTAMP)");
                
                // Инструменты (конкретные экземпляры)
                Execute(connection, @"
                    CREATE TABLE IF NOT EXISTS tools (
                        Id INTEGER PRIMARY KEY AUTOINCREMENT,
                        NameId INTEGER NOT NULL,
                        ModelId INTEGER NOT NULL,
                        InventoryNumber TEXT NOT NULL UNIQUE,
                        Status TEXT NOT NULL DEFAULT 'На складе',
                        CreatedAt DATETIME DEFAULT CURRENT_TIMESTAMP,
                        FOREIGN KEY (NameId) REFERENCES tool_names(Id),
                        FOREIGN KEY (ModelId) REFERENCES tool_models(Id))");
                
                // Выдачи инструментов
                Execute(connection, @"
                    CREATE TABLE IF NOT EXISTS tool_issues (
                        Id INTEGER PRIMARY KEY AUTOINCREMENT,
                        ToolId INTEGER NOT NULL,
                        EmployeeId INTEGER NOT NULL,
                        IssueDate TEXT NOT NULL,
                        PlannedReturnDate TEXT,
                        ActualReturnDate TEXT,
                        Status TEXT NOT NULL,
                        Notes TEXT,
                        ReturnReason TEXT,
                        IssuedBy TEXT,
                        CreatedAt DATETIME DEFAULT CURRENT_TIMESTAMP,
                        FOREIGN KEY (ToolId) REFERENCES tools(Id),
                        FOREIGN KEY (EmployeeId) REFERENCES employees(Id))");
                
                // Таблица для последних действий
                Execute(connection, @"
                    CREATE TABLE IF NOT EXISTS recent_activities (
                        Id INTEGER PRIMARY KEY AUTOINCREMENT,
                        ActivityDate TEXT NOT NULL,
                        ActionType TEXT NOT NULL,
                        Details TEXT NOT NULL,
                        Module TEXT NOT NULL,
                        CreatedAt DATETIME DEFAULT CURRENT_TIMESTAMP)");
                
                // Таблица оборудования
                Execute(connection, @"
                    CREATE TABLE IF NOT EXISTS equipment (
                        Id INTEGER PRIMARY KEY AUTOINCREMENT,
                        Name TEXT NOT NULL,
                        Model TEXT NOT NULL,
                        InventoryNumber TEXT NOT NULL UNIQUE,
                        Location TEXT,
                        ResponsibleEmployeeId INTEGER,
                        CommissioningDate TEXT,
                        Status TEXT DEFAULT 'В работе',
                        CreatedAt DATETIME DEFAULT CURRENT_TIMESTAMP,
                        FOREIGN KEY (ResponsibleEmployeeId) REFERENCES employees(Id))");
                
                // Таблица истории обслуживания
                Execute(connection, @"
                    CREATE TABLE IF NOT EXISTS maintenance (
                        Id INTEGER PRIMARY KEY AUTOINCREMENT,
                        EquipmentId INTEGER NOT NULL,
                        MaintenanceType TEXT NOT NULL,
                        LastMaintenanceDate TEXT,
                        NextMaintenanceDate TEXT,
                        PerformedBy INTEGER,
                        Result TEXT,
                        Notes TEXT,
                        CreatedAt DATETIME DEFAULT CURRENT_TIMESTAMP,
                        FOREIGN KEY (EquipmentId) REFERENCES equipment(Id),
                        FOREIGN KEY (PerformedBy) REFERENCES employees(Id))");
                
                // Таблица для расписания ТО
                Execute(connection, @"
                    CREATE TABLE IF NOT EXISTS maintenance_schedule (
                        Id INTEGER PRIMARY KEY AUTOINCREMENT,
                        EquipmentId INTEGER NOT NULL,
                        MaintenanceType TEXT NOT NULL,
                        Name TEXT NOT NULL,
                        ScheduleType TEXT NOT NULL,
                        ScheduleValue TEXT NOT NULL,
                        IntervalDays INTEGER NOT NULL,
                        LastPerformedDate TEXT,
                        NextDueDate TEXT NOT NULL,
                        IsActive INTEGER DEFAULT 1,
                        CreatedAt DATETIME DEFAULT CURRENT_TIMESTAMP,
                        FOREIGN KEY (EquipmentId) REFERENCES equipment(Id))");
                
                // Индексы для ускорения запросов плановых уведомлений и выборок.
                Execute(connection, "CREATE INDEX IF NOT EXISTS idx_issues_tool ON tool_issues(ToolId)");
                // Serves the per-employee lookups: the active-issue counts in DeleteEmployee and
                // HasActiveIssues, and the employee issue lists.
                Execute(connection, "CREATE INDEX IF NOT EXISTS idx_issues_employee ON tool_issues(EmployeeId)");
                // Status is in nearly every tool_issues filter ('выдан' for current issues,
                // 'возвращен' for history), so it gets its own index.
                Execute(connection, "CREATE INDEX IF NOT EXISTS idx_issues_status ON tool_issues(Status)");
                // Serves the per-equipment plan lookups in LoadMaintenancePlans and the cascade
                // delete in DeleteEquipment.
                Execute(connection, "CREATE INDEX IF NOT EXISTS idx_schedule_equipment ON maintenance_schedule(EquipmentId)");
                
                // Миграции: колонки, появившиеся позже первоначального релиза.
                // БД застывает на версии пользователя — все апгрейды ДОЛЖНЫ быть миграциями.
                AddColumnIfMissing(connection, "company_settings", "StorekeeperName", "StorekeeperName TEXT");
                // Runs after all tables exist, because it reads from every table in its list.
                // Already converted values no longer match the old pattern, so running it on every
                // start changes nothing the second time.
                MigrateLegacyDates(connection);
                    
                // Set only after all the steps above have succeeded.
                _initialized = true;
                // Logged only on success; the catch below is the only other exit.
                Services.Logger.Info("База данных инициализирована");
            }
            catch (System.Exception ex)
            {
                // The exception is logged here and rethrown unchanged, so the constructor's caller
                // gets the original SqliteException or IOException.
                Services.Logger.Error("Ошибка инициализации БД", ex);
                // Rethrowing with a bare throw keeps the original stack trace.
                throw;
            }
        }
        
        /// <summary>
        /// Runs a statement that returns no rows on the caller's connection, with no transaction
        /// and no parameters. It is used only for the fixed DDL during initialization.
        /// </summary>
        private static void Execute(SqliteConnection connection, string sql)
        {
            // The command is disposed right after running, so a long chain of calls does not keep
            // prepared statements open.
            using var command = new SqliteCommand(sql, connection);
            // The return value (rows changed) is discarded; DDL reports nothing useful there.
            command.ExecuteNonQuery();
        }
        
        /// <summary>Добавляет колонку, если её нет (ALTER TABLE ADD COLUMN идемпотентно не умеет).</summary>
        private static void AddColumnIfMissing(SqliteConnection connection, string table, string column, string columnDdl)
        {
            bool exists = false;
            using (var pragma = new SqliteCommand($"PRAGMA table_info({table})", connection))
            using (var reader = pragma.ExecuteReader())
                while (reader.Read()) if (string.Equals(reader.GetString(1), column, System.StringComparison.OrdinalIgnoreCase)) { exists = true; break; }
            
            // The case-insensitive match above mirrors SQLite's own rule, so a column that differs
            // only in case counts as existing and is not added a second time, which would fail
            // with a duplicate-column error.
            if (!exists)
            {
                // ADD COLUMN appends the column to every existing row with NULL, because the
                // definition passed here has no DEFAULT. That is why LoadCompanySettings turns a
                // NULL StorekeeperName into an empty string.
                Execute(connection, $"ALTER TABLE {table} ADD COLUMN {columnDdl}");
                // Logged only when the column was actually added, so the log shows on which start
                // the file was upgraded.
                Services.Logger.Info($"Миграция: добавлена колонка {table}.{column}");
            }
        }
        
        /// <summary>Приводит любое сохранённое пользователем значение даты к ISO yyyy-MM-dd,
        /// чтобы SQL-сравнения (просрочки/плановые уведомления) работали посимвольно. Нераспознаваемое — сегодня.</summary>
        internal static string NormalizeDateToIso(string? date)
        {
            // The ru-RU culture is tried first, so dotted text such as dd.MM.yyyy is read day
            // first. The invariant culture is tried only for text that ru-RU rejects. Any time of
            // day is dropped by the output format. Null, blank or unreadable input does not fail;
            // it becomes today's local date, so the result is never null, and callers that must
            // keep "no date" check for blank themselves before calling.
            if (!string.IsNullOrWhiteSpace(date) &&
                (System.DateTime.TryParse(date, System.Globalization.CultureInfo.GetCultureInfo("ru-RU"), System.Globalization.DateTimeStyles.None, out var d) ||
                 System.DateTime.TryParse(date, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out d)))
                return d.ToString("yyyy-MM-dd");
            // The fallback uses the local clock, while the SQL filters compare against
            // date('now'), which is the UTC date. Near midnight the two can differ by one day.
            return System.DateTime.Today.ToString("yyyy-MM-dd");
        }
        
        /// <summary>
        /// Uses the same culture order as NormalizeDateToIso, but returns null instead of inventing
        /// today's date. That makes it the choice on read paths, where a stored value that cannot
        /// be read should show up as missing.
        /// </summary>
        private static System.DateTime? ParseDateOrNull(string? s)
        {
            // Null, empty and whitespace-only strings return null without trying to parse.
            if (string.IsNullOrWhiteSpace(s)) return null;
            // The first successful parse wins, so text that both cultures accept is always read
            // with the ru-RU field order.
            if (System.DateTime.TryParse(s, CultureInfo.GetCultureInfo("ru-RU"), DateTimeStyles.None, out var d) ||
                System.DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                return d;
            // Reached only when neither culture can read the text; the caller decides what null
            // means.
            return null;
        }

        /// <summary>
        /// Rewrites stored dates from dd.MM.yyyy to yyyy-MM-dd in the eight listed columns. Only
        /// exact matches of the two-digit day, two-digit month, four-digit year pattern are
        /// converted. ISO values, single-digit days and values with a time part fail TryParseExact
        /// and are left as they are. Table and column names are built into the SQL, so this list
        /// must hold only literal identifiers.
        /// </summary>
        private static void MigrateLegacyDates(SqliteConnection connection)
        {
            // (таблица, столбец) для каждого поля, которое раньше хранилось в dd.MM.yyyy
            var columns = new[]
            {
                ("tool_issues", "IssueDate"),
                ("tool_issues", "ActualReturnDate"),
                ("tool_issues", "PlannedReturnDate"),
                ("equipment", "CommissioningDate"),
                ("maintenance", "LastMaintenanceDate"),
                ("maintenance", "NextMaintenanceDate"),
                ("maintenance_schedule", "LastPerformedDate"),
                ("maintenance_schedule", "NextDueDate"),
            };

            // Each (table, column) pair is handled on its own: first read the rows whose value can
            // be converted, then write them back one by one.
            foreach (var (table, column) in columns)
            {
                // Сначала собираем (rowid, дата в ISO), затем обновляем строки.
                var rowsToUpdate = new List<(long id, string isoDate)>();
                // NULL values are skipped in SQL, so GetString below always receives a value.
                // Every table listed has an INTEGER PRIMARY KEY, which SQLite uses as the rowid,
                // so the rowid here is the row's Id.
                using (var select = new SqliteCommand(
                    $"SELECT rowid, {column} FROM {table} WHERE {column} IS NOT NULL", connection))
                using (var reader = select.ExecuteReader())
                {
                    // The reader is read to the end and disposed before any UPDATE runs, so no
                    // write happens while this SELECT is still stepping over the same table.
                    while (reader.Read())
                    {
                        // Read as text; ISO and other values fall through the exact-parse check
                        // below and are not collected.
                        var raw = reader.GetString(1);
                        // An exact parse with the invariant culture, so the conversion does not
                        // depend on the machine's regional settings, and text in dd.MM.yyyy order
                        // becomes yyyy-MM-dd with the same day, month and year.
                        if (System.DateTime.TryParseExact(raw, "dd.MM.yyyy",
                            System.Globalization.CultureInfo.InvariantCulture,
                            System.Globalization.DateTimeStyles.None, out var date))
                        {
                            // Only rows that actually need a change are collected; if a column has
                            // none, the update loop below runs zero times.
                            rowsToUpdate.Add((reader.GetInt64(0), date.ToString("yyyy-MM-dd")));
                        }
                    }
                }

                // Each UPDATE commits on its own, with no transaction around the loop. If the
                // process stops halfway, the rows already converted no longer match the pattern,
                // so the next start converts only the rest.
                foreach (var (id, iso) in rowsToUpdate)
                {
                    // Only the table and column names are built into the SQL text; the value and
                    // the row id are bound as parameters.
                    using var update = new SqliteCommand(
                        $"UPDATE {table} SET {column} = $v WHERE rowid = $id", connection);
                    update.Parameters.AddWithValue("$v", iso);
                    update.Parameters.AddWithValue("$id", id);
                    // At most one row changes per statement, because rowid is unique within a
                    // table.
                    update.ExecuteNonQuery();
                }
            }
        }
        
        // ==================== МЕТОДЫ ДЛЯ НАСТРОЕК КОМПАНИИ ====================
        
        public void SaveCompanySettings(Models.CompanySettings settings)
        {
            // company_settings is kept to a single row: the delete and the insert run in one
            // transaction, so if the insert fails, the rollback keeps the previous settings
            // instead of leaving the table empty.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // The transaction is disposed without commit if anything below throws, which rolls
                // back the delete.
                using var transaction = connection.BeginTransaction();
                
                // Removes every row, not only the latest, so older rows cannot pile up across
                // saves.
                using var deleteCmd = new SqliteCommand("DELETE FROM company_settings", connection, transaction);
                deleteCmd.ExecuteNonQuery();
                
                // AUTOINCREMENT never reuses an Id, so each save gets a higher Id than the one
                // before. LoadCompanySettings reads the row with the highest Id.
                using var insertCmd = new SqliteCommand(@"
                    INSERT INTO company_settings 
                    (CompanyName, CompanyAddress, DirectorName, DirectorPhone, MasterName, MasterPhone, StorekeeperName)
                    VALUES ($name, $address, $directorName, $directorPhone, $masterName, $masterPhone, $storekeeperName)", connection, transaction);
                
                insertCmd.Parameters.AddWithValue("$name", settings.CompanyName);
                insertCmd.Parameters.AddWithValue("$address", settings.CompanyAddress);
                insertCmd.Parameters.AddWithValue("$directorName", settings.DirectorName);
                insertCmd.Parameters.AddWithValue("$directorPhone", settings.DirectorPhone);
                // Null optional fields are stored as empty strings rather than NULL, so values
                // saved through this method always read back as "".
                insertCmd.Parameters.AddWithValue("$masterName", settings.MasterName ?? "");
                insertCmd.Parameters.AddWithValue("$masterPhone", settings.MasterPhone ?? "");
                // StorekeeperName exists in this table only because InitializeDatabase adds it
                // through AddColumnIfMissing; an insert that ran before that migration would fail
                // on the unknown column.
                insertCmd.Parameters.AddWithValue("$storekeeperName", settings.StorekeeperName ?? "");
                // Runs inside the same transaction as the delete; a NOT NULL violation here rolls
                // both back.
                insertCmd.ExecuteNonQuery();
                
                // Only after the commit do other connections see the new row in place of the old
                // one.
                transaction.Commit();
                // Logged only after a successful commit.
                Services.Logger.Info("Настройки компании сохранены");
            }
            catch (System.Exception ex)
            {
                // The transaction has already rolled back when control reaches here, so the
                // previous settings remain.
                Services.Logger.Error("Ошибка сохранения настроек компании", ex);
                // The exception goes back to the caller, so a save screen sees the failure rather
                // than silent data loss.
                throw;
            }
        }
        
        /// <summary>
        /// Reads the row with the highest Id by column name, so the column order in the table does
        /// not matter. When the table is empty it returns an object with the fixed company-name
        /// text and blank fields, and writes nothing to the database.
        /// </summary>
        public Models.CompanySettings LoadCompanySettings()
        {
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                
                // ORDER BY Id DESC LIMIT 1 picks the newest row, even if more than one row exists.
                using var command = new SqliteCommand("SELECT * FROM company_settings ORDER BY Id DESC LIMIT 1", connection);
                using var reader = command.ExecuteReader();
                
                // False means the table has no rows yet, for example on a fresh file before the
                // first save.
                if (reader.Read())
                {
                    // Nullable columns are mapped to "" when they hold NULL; rows written by
                    // SaveCompanySettings already hold "" there, so both cases read back the same
                    // way.
                    return new Models.CompanySettings
                    {
                        Id = System.Convert.ToInt32(reader["Id"]),
                        CompanyName = reader["CompanyName"]?.ToString() ?? "",
                        CompanyAddress = reader["CompanyAddress"]?.ToString() ?? "",
                        DirectorName = reader["DirectorName"]?.ToString() ?? "",
                        DirectorPhone = reader["DirectorPhone"]?.ToString() ?? "",
                        MasterName = reader["MasterName"] != System.DBNull.Value ? reader["MasterName"]?.ToString() ?? "" : "",
                        MasterPhone = reader["MasterPhone"] != System.DBNull.Value ? reader["MasterPhone"]?.ToString() ?? "" : "",
                        StorekeeperName = reader["StorekeeperName"] != System.DBNull.Value ? reader["StorekeeperName"]?.ToString() ?? "" : ""
                    };
                }
                
                // This default is built in memory only; its Id stays at the model's default value.
                return new Models.CompanySettings
                {
                    CompanyName = "Предприятие",
                    CompanyAddress = "",
                    DirectorName = "",
                    DirectorPhone = "",
                    MasterName = "",
                    MasterPhone = "",
                    StorekeeperName = ""
                };
            }
            catch (System.Exception ex)
            {
                // Rethrown, so a read error is not mistaken for an empty table.
                Services.Logger.Error("Ошибка загрузки настроек компании", ex);
                throw;
            }
        }
        
        // ==================== МЕТОДЫ ДЛЯ СОТРУДНИКОВ ====================
        
        public List<Models.Employee> GetAllEmployees()
        {
            // Returns every employee, dismissed or not, because the query has no status filter;
            // GetDismissedEmployees is the filtered list.
            var employees = new List<Models.Employee>();
            // The list is created before the try, so a failure rethrows rather than returning a
            // partly filled list.
            try
            {
                // A fresh connection per call, as in every public method.
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                
                // LEFT JOIN keeps an employee whose workshop or position row has no match; the
                // name then comes back NULL and is mapped to "-". ORDER BY FullName uses SQLite's
                // default binary collation, so names are sorted by character code.
                using var command = new SqliteCommand(@"
                    SELECT e.Id, e.FullName, e.WorkshopId, e.PositionId, e.Phone,
                           w.Name as WorkshopName, p.Name as PositionName,
                           e.Status, e.EmployeeStatus, e.HireDate
                    FROM employees e
                    LEFT JOIN workshops w ON e.WorkshopId = w.Id
                    LEFT JOIN positions p ON e.PositionId = p.Id
                    ORDER BY e.FullName", connection);
                
                // The reader reads by column position, so the column order of the SELECT must stay
                // in step with the indexes below.
                using var reader = command.ExecuteReader();
                // Each row becomes one Employee; with no rows the empty list is returned.
                while (reader.Read())
                {
                    // Status and EmployeeStatus are read without a NULL check; rows inserted
                    // through AddEmployee get 'active' and 'Работает' from the column defaults.
                    employees.Add(new Models.Employee
                    {
                        Id = reader.GetInt32(0),
                        FullName = reader.GetString(1),
                        WorkshopId = reader.GetInt32(2),
                        PositionId = reader.GetInt32(3),
                        Phone = reader.IsDBNull(4) ? "" : reader.GetString(4),
                        WorkshopName = reader.IsDBNull(5) ? "-" : reader.GetString(5),
                        PositionName = reader.IsDBNull(6) ? "-" : reader.GetString(6),
                        Status = reader.GetString(7),
                        EmployeeStatus = reader.GetString(8),
                        HireDate = reader.IsDBNull(9) ? "" : reader.GetString(9)
                    });
                }
            }
            catch (System.Exception ex)
            {
                // Logged with the exception and rethrown to the caller.
                Services.Logger.Error("Ошибка загрузки сотрудников", ex);
                throw;
            }
            // The list is returned only after the reader and connection have been disposed.
            return employees;
        }
        
        /// <summary>
        /// Only FullName, WorkshopId, PositionId, Phone and HireDate are written. Status and
        /// EmployeeStatus take their column defaults, so a new employee starts as 'active' /
        /// 'Работает'. WorkshopId and PositionId must match existing rows, or the enforced foreign
        /// key makes the insert throw.
        /// </summary>
        public void AddEmployee(Models.Employee employee)
        {
            // Any failure, including a foreign-key violation, is logged and rethrown.
            try
            {
                // Opened only after the model has been read into parameters below, with no
                // transaction, because a single INSERT is atomic on its own.
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                
                // Parameters use the $name form that Microsoft.Data.Sqlite binds by name.
                using var command = new SqliteCommand(@"
                    INSERT INTO employees (FullName, WorkshopId, PositionId, Phone, HireDate)
                    VALUES ($fullName, $workshopId, $positionId, $phone, $hireDate)", connection);
                
                command.Parameters.AddWithValue("$fullName", employee.FullName);
                command.Parameters.AddWithValue("$workshopId", employee.WorkshopId);
                command.Parameters.AddWithValue("$positionId", employee.PositionId);
                // A null phone is stored as "", matching how GetAllEmployees maps NULL.
                command.Parameters.AddWithValue("$phone", employee.Phone ?? "");
                // A blank or unreadable hire date is stored as today's date instead of NULL,
                // because NormalizeDateToIso never returns null.
                command.Parameters.AddWithValue("$hireDate", NormalizeDateToIso(employee.HireDate));
                
                // The new Id is not read back; callers reload the list to see it.
                command.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка добавления сотрудника", ex);
                throw;
            }
        }
        
        /// <summary>
        /// Rewrites the same five fields AddEmployee sets and leaves Status and EmployeeStatus
        /// alone; dismissal and restore go through their own methods. An Id that matches no row
        /// updates nothing and raises no error.
        /// </summary>
        public void UpdateEmployee(Models.Employee employee)
        {
            // Errors, including a foreign-key violation on a changed workshop or position, are
            // logged and rethrown.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                
                using var command = new SqliteCommand(@"
                    UPDATE employees 
                    SET FullName = $fullName, WorkshopId = $workshopId, 
                        PositionId = $positionId, Phone = $phone, HireDate = $hireDate
                    WHERE Id = $id", connection);
                
                // Parameter order does not matter, because parameters are bound by name.
                command.Parameters.AddWithValue("$id", employee.Id);
                command.Parameters.AddWithValue("$fullName", employee.FullName);
                command.Parameters.AddWithValue("$workshopId", employee.WorkshopId);
                command.Parameters.AddWithValue("$positionId", employee.PositionId);
                command.Parameters.AddWithValue("$phone", employee.Phone ?? "");
                // The hire date is normalized again on update, so a value the user edited in
                // dotted day-first form is stored as ISO.
                command.Parameters.AddWithValue("$hireDate", NormalizeDateToIso(employee.HireDate));
                
                // The number of changed rows is not checked.
                command.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка обновления сотрудника", ex);
                throw;
            }
        }
        
        /// <summary>
        /// Refuses when the employee still holds any issue with status 'выдан'; otherwise deletes
        /// the employee's returned-issue history and then the employee, all in one transaction. The
        /// foreign key is enforced, so the issue rows must go first. Rows in equipment or
        /// maintenance that still point at the employee are not cleared here, so in that case the
        /// final DELETE throws and nothing is committed.
        /// </summary>
        public void DeleteEmployee(int employeeId)
        {
            // Every path out of the try that does not reach Commit disposes the transaction and
            // rolls it back.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                
                // The check and both deletes share this transaction, so a new issue cannot be
                // committed between the check and the delete on another connection.
                using var transaction = connection.BeginTransaction();
                
                using var checkCmd = new SqliteCommand(
                    "SELECT COUNT(*) FROM tool_issues WHERE EmployeeId = $id AND Status = 'выдан'", 
                    connection, transaction);
                // The lowercase 'выдан' here is the tool_issues status, which is not the same
                // value as the capitalized tools.Status 'Выдан'.
                checkCmd.Parameters.AddWithValue("$id", employeeId);
                // COUNT(*) always returns one row, so ExecuteScalar is never null here.
                int activeIssues = System.Convert.ToInt32(checkCmd.ExecuteScalar());
                // For example, with two open issues the message reports 2. The exception passes
                // through the catch below, is logged and rethrown, and the transaction rolls back
                // without deleting anything.
                if (activeIssues > 0)
                    throw new System.InvalidOperationException($"Нельзя удалить сотрудника: у него {activeIssues} выданных инструментов");
                
                // Reached only with no open issues, so this removes only returned history rows.
                using var issuesCmd = new SqliteCommand(
                    "DELETE FROM tool_issues WHERE EmployeeId = $id", connection, transaction);
                issuesCmd.Parameters.AddWithValue("$id", employeeId);
                issuesCmd.ExecuteNonQuery();
                
                // With the issue rows gone, only the equipment and maintenance references can
                // still block this delete.
                using var cmd = new SqliteCommand(
                    "DELETE FROM employees WHERE Id = $id", connection, transaction);
                cmd.Parameters.AddWithValue("$id", employeeId);
                cmd.ExecuteNonQuery();
                
                // The commit makes both deletes visible together.
                transaction.Commit();
            }
            catch (System.Exception ex)
            {
                // Logged for both the refusal and database errors; callers can tell them apart by
                // exception type.
                Services.Logger.Error("Ошибка удаления сотрудника", ex);
                throw;
            }
        }
        
        /// <summary>
        /// An employee is listed if either flag marks them as gone. DismissEmployee always sets
        /// both, but rows where only one of the two columns was changed still appear.
        /// </summary>
        public List<Models.Employee> GetDismissedEmployees()
        {
            // Built before the try, like the other list readers.
            var employees = new List<Models.Employee>();
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                
                // The column order differs from GetAllEmployees: HireDate sits at index 7 and
                // EmployeeStatus at 8, and the mapping below follows this query, not the other
                // one.
                using var command = new SqliteCommand(@"
                    SELECT e.Id, e.FullName, e.WorkshopId, e.PositionId, e.Phone,
                           w.Name as WorkshopName, p.Name as PositionName,
                           e.HireDate, e.EmployeeStatus
                    FROM employees e
                    LEFT JOIN workshops w ON e.WorkshopId = w.Id
                    LEFT JOIN positions p ON e.PositionId = p.Id
                    WHERE e.Status = 'inactive' OR e.EmployeeStatus = 'Уволен'
                    ORDER BY e.FullName", connection);
                
                // Disposed before the list is returned.
                using var reader = command.ExecuteReader();
                // An empty list means nobody matches either flag.
                while (reader.Read())
                {
                    // Status is not read here, so it keeps the model's default value in these
                    // objects.
                    employees.Add(new Models.Employee
                    {
                        Id = reader.GetInt32(0),
                        FullName = reader.GetString(1),
                        WorkshopId = reader.GetInt32(2),
                        PositionId = reader.GetInt32(3),
                        Phone = reader.IsDBNull(4) ? "" : reader.GetString(4),
                        WorkshopName = reader.IsDBNull(5) ? "-" : reader.GetString(5),
                        PositionName = reader.IsDBNull(6) ? "-" : reader.GetString(6),
                        HireDate = reader.IsDBNull(7) ? "" : reader.GetString(7),
                        EmployeeStatus = reader.GetString(8)
                    });
                }
            }
            catch (System.Exception ex)
            {
                // Rethrown after logging.
                Services.Logger.Error("Ошибка загрузки уволенных сотрудников", ex);
                throw;
            }
            // Returned after all rows have been read.
            return employees;
        }
        
        /// <summary>
        /// A soft delete: both status columns change and every issue row is kept, so the employee's
        /// history stays reachable and RestoreEmployee can undo it.
        /// </summary>
        public void DismissEmployee(int employeeId)
        {
            // Failures are logged and rethrown.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // Both columns are set in one statement, so the two flags cannot end up
                // disagreeing.
                using var command = new SqliteCommand(@"
                    UPDATE employees SET Status = 'inactive', EmployeeStatus = 'Уволен'
                    WHERE Id = $id", connection);
                command.Parameters.AddWithValue("$id", employeeId);
                // An unknown Id changes no row and raises no error.
                command.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка увольнения сотрудника", ex);
                // Rethrown to the caller.
                throw;
            }
        }
        
        /// <summary>
        /// The exact reverse of DismissEmployee: both columns go back to the same values the table
        /// defaults give a new employee.
        /// </summary>
        public void RestoreEmployee(int employeeId)
        {
            // Failures are logged and rethrown.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // Sets the values unconditionally, so restoring an employee who was never
                // dismissed changes nothing visible.
                using var command = new SqliteCommand(@"
                    UPDATE employees SET Status = 'active', EmployeeStatus = 'Работает'
                    WHERE Id = $id", connection);
                command.Parameters.AddWithValue("$id", employeeId);
                // An unknown Id changes no row and raises no error.
                command.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка восстановления сотрудника", ex);
                // Rethrown to the caller.
                throw;
            }
        }
        
        /// <summary>
        /// Unlike DeleteEmployee there is no open-issue check, so rows still marked 'выдан' are
        /// deleted too. The Status of the tools in those rows is left as it is. The delete order
        /// (issues, then employee) is required by the enforced foreign key.
        /// </summary>
        public void PermanentlyDeleteEmployee(int employeeId)
        {
            // Failures are logged and rethrown; the transaction rolls back on any of them.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // Both deletes commit together or not at all.
                using var transaction = connection.BeginTransaction();
                
                using var deleteIssues = new SqliteCommand(
                    "DELETE FROM tool_issues WHERE EmployeeId = $id", connection, transaction);
                deleteIssues.Parameters.AddWithValue("$id", employeeId);
                // Removes every issue row of this employee, whatever its status.
                deleteIssues.ExecuteNonQuery();
                
                using var cmd = new SqliteCommand(
                    "DELETE FROM employees WHERE Id = $id", connection, transaction);
                cmd.Parameters.AddWithValue("$id", employeeId);
                // References from equipment or maintenance still make this statement throw,
                // rolling back the issue delete above.
                cmd.ExecuteNonQuery();
                
                // Both deletes become visible here.
                transaction.Commit();
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка полного удаления сотрудника", ex);
                // Rethrown to the caller.
                throw;
            }
        }
        
        /// <summary>
        /// Runs the same count as the check in DeleteEmployee, but on its own connection and
        /// without a transaction, so the answer can be out of date by the time a delete runs. On a
        /// database error it logs and returns false, which reads as "no open issues".
        /// </summary>
        public bool HasActiveIssues(int employeeId)
        {
            // The catch below swallows the error instead of rethrowing.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                using var command = new SqliteCommand(
                    "SELECT COUNT(*) FROM tool_issues WHERE EmployeeId = $id AND Status = 'выдан'", connection);
                command.Parameters.AddWithValue("$id", employeeId);
                // True for one or more open issues; for example, a count of 3 gives true.
                return System.Convert.ToInt32(command.ExecuteScalar()) > 0;
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка проверки активных выдач", ex);
                // The failure is hidden from the caller apart from the log entry.
                return false;
            }
        }
        
        // ==================== МЕТОДЫ ДЛЯ ЦЕХОВ И ДОЛЖНОСТЕЙ ====================
        
        public List<Models.Workshop> GetAllWorkshops()
        {
            // Returns every workshop sorted by name; there is no soft-delete state for workshops.
            var workshops = new List<Models.Workshop>();
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                using var command = new SqliteCommand("SELECT Id, Name FROM workshops ORDER BY Name", connection);
                using var reader = command.ExecuteReader();
                // Each row maps straight to Id and Name.
                while (reader.Read())
                    workshops.Add(new Models.Workshop { Id = reader.GetInt32(0), Name = reader.GetString(1) });
            }
            catch (System.Exception ex)
            {
                // Rethrown after logging.
                Services.Logger.Error("Ошибка загрузки цехов", ex);
                throw;
            }
            return workshops;
        }
        
        public List<Models.Position> GetAllPositions()
        {
            // Same pattern as GetAllWorkshops, for positions.
            var positions = new List<Models.Position>();
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                using var command = new SqliteCommand("SELECT Id, Name FROM positions ORDER BY Name", connection);
                using var reader = command.ExecuteReader();
                // Each row maps straight to Id and Name.
                while (reader.Read())
                    positions.Add(new Models.Position { Id = reader.GetInt32(0), Name = reader.GetString(1) });
            }
            catch (System.Exception ex)
            {
                // Rethrown after logging.
                Services.Logger.Error("Ошибка загрузки должностей", ex);
                throw;
            }
            return positions;
        }
        
        /// <summary>
        /// Name is UNIQUE, so adding a name that already exists throws a SqliteException, which is
        /// logged and rethrown.
        /// </summary>
        public void AddWorkshop(string name)
        {
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // Only Name is inserted; CreatedAt comes from its default.
                using var command = new SqliteCommand("INSERT INTO workshops (Name) VALUES ($name)", connection);
                command.Parameters.AddWithValue("$name", name);
                // The new Id is not returned.
                command.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка добавления цеха", ex);
                // Rethrown after logging.
                throw;
            }
        }
        
        /// <summary>
        /// Same as AddWorkshop: a duplicate position name fails on the UNIQUE constraint and the
        /// exception is rethrown.
        /// </summary>
        public void AddPosition(string name)
        {
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // Only Name is inserted.
                using var command = new SqliteCommand("INSERT INTO positions (Name) VALUES ($name)", connection);
                command.Parameters.AddWithValue("$name", name);
                command.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка добавления должности", ex);
                // Rethrown after logging.
                throw;
            }
        }
        
        /// <summary>
        /// Renaming to a name another workshop already has fails on UNIQUE. An unknown id changes
        /// nothing and raises no error.
        /// </summary>
        public void UpdateWorkshop(int id, string newName)
        {
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // Employees refer to the workshop by Id, so a rename shows up in every employee
                // list without changing their rows.
                using var command = new SqliteCommand("UPDATE workshops SET Name = $name WHERE Id = $id", connection);
                command.Parameters.AddWithValue("$id", id);
                command.Parameters.AddWithValue("$name", newName);
                // The number of changed rows is not checked.
                command.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка обновления цеха", ex);
                // Rethrown after logging.
                throw;
            }
        }
        
        /// <summary>
        /// Same rules as UpdateWorkshop, for positions.
        /// </summary>
        public void UpdatePosition(int id, string newName)
        {
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // Employees refer to the position by Id, so the new name shows up everywhere.
                using var command = new SqliteCommand("UPDATE positions SET Name = $name WHERE Id = $id", connection);
                command.Parameters.AddWithValue("$id", id);
                command.Parameters.AddWithValue("$name", newName);
                // The number of changed rows is not checked.
                command.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка обновления должности", ex);
                // Rethrown after logging.
                throw;
            }
        }
        
        /// <summary>
        /// employees.WorkshopId references workshops with foreign keys enforced, so deleting a
        /// workshop that any employee row (dismissed ones included) still uses throws.
        /// GetEmployeeCountInWorkshop lets a caller check first.
        /// </summary>
        public void DeleteWorkshop(int id)
        {
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // Nothing else is cleaned up here; the constraint alone decides whether the delete
                // goes through.
                using var command = new SqliteCommand("DELETE FROM workshops WHERE Id = $id", connection);
                command.Parameters.AddWithValue("$id", id);
                // An unknown id deletes nothing and raises no error.
                command.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка удаления цеха", ex);
                // A constraint failure is logged and rethrown like any other error.
                throw;
            }
        }
        
        /// <summary>
        /// Same rule as DeleteWorkshop: a position that any employee still uses cannot be deleted.
        /// </summary>
        public void DeletePosition(int id)
        {
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // Relies on the foreign key alone.
                using var command = new SqliteCommand("DELETE FROM positions WHERE Id = $id", connection);
                command.Parameters.AddWithValue("$id", id);
                // An unknown id deletes nothing.
                command.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка удаления должности", ex);
                // Rethrown after logging.
                throw;
            }
        }
        
        /// <summary>
        /// Counts every employee row with this workshop, dismissed ones included, which matches
        /// what the foreign key checks on delete. On error it logs and returns 0, so a failure
        /// looks like an empty workshop.
        /// </summary>
        public int GetEmployeeCountInWorkshop(int workshopId)
        {
            // The catch below returns a value instead of rethrowing.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // COUNT(*) always returns a single row.
                using var command = new SqliteCommand("SELECT COUNT(*) FROM employees WHERE WorkshopId = $id", connection);
                command.Parameters.AddWithValue("$id", workshopId);
                // The scalar is converted with Convert.ToInt32, because SQLite returns the count
                // as a 64-bit integer.
                return System.Convert.ToInt32(command.ExecuteScalar());
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка подсчёта сотрудников в цеху", ex);
                // The returned 0 on error cannot be told apart from a real zero.
                return 0;
            }
        }
        
        /// <summary>
        /// Same as GetEmployeeCountInWorkshop, for positions: dismissed employees count, and an
        /// error returns 0.
        /// </summary>
        public int GetEmployeeCountInPosition(int positionId)
        {
            // The catch below returns a value instead of rethrowing.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // COUNT(*) always returns a single row.
                using var command = new SqliteCommand("SELECT COUNT(*) FROM employees WHERE PositionId = $id", connection);
                command.Parameters.AddWithValue("$id", positionId);
                // Converted from the 64-bit count.
                return System.Convert.ToInt32(command.ExecuteScalar());
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка подсчёта сотрудников на должности", ex);
                // The returned 0 on error cannot be told apart from a real zero.
                return 0;
            }
        }
        
        // ==================== МЕТОДЫ ДЛЯ ИНСТРУМЕНТОВ ====================
        
        public List<Models.Tool> GetAllTools()
        {
            // Lists every tool in every status, including 'Списан'; GetAvailableTools and
            // GetScrappedTools are the filtered versions.
            var tools = new List<Models.Tool>();
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // LEFT JOIN keeps tools whose name or model row has no match and maps them to "-".
                // The sort is by group name, then model, not by inventory number.
                using var command = new SqliteCommand(@"
                    SELECT t.Id, t.NameId, t.ModelId, t.InventoryNumber, t.Status,
                           tn.Name as ToolName, tm.Model as ToolModel
                    FROM tools t
                    LEFT JOIN tool_names tn ON t.NameId = tn.Id
                    LEFT JOIN tool_models tm ON t.ModelId = tm.Id
                    ORDER BY tn.Name, tm.Model", connection);
                // Read by column position; the SELECT order and the indexes below must stay
                // aligned.
                using var reader = command.ExecuteReader();
                // With no tools the empty list is returned.
                while (reader.Read())
                {
                    // InventoryNumber and Status are NOT NULL in the schema, so they are read
                    // without a NULL check.
                    tools.Add(new Models.Tool
                    {
                        Id = reader.GetInt32(0),
                        NameId = reader.GetInt32(1),
                        ModelId = reader.GetInt32(2),
                        InventoryNumber = reader.GetString(3),
                        Status = reader.GetString(4),
                        Name = reader.IsDBNull(5) ? "-" : reader.GetString(5),
                        Model = reader.IsDBNull(6) ? "-" : reader.GetString(6)
                    });
                }
            }
            catch (System.Exception ex)
            {
                // Rethrown after logging.
                Services.Logger.Error("Ошибка загрузки инструментов", ex);
                throw;
            }
            // Returned after the connection is closed.
            return tools;
        }
        
        /// <summary>
        /// The status passed in is stored as given and is not checked against GetToolStatuses.
        /// InventoryNumber is UNIQUE, so a duplicate throws even if the caller skipped
        /// IsInventoryNumberUnique, and NameId and ModelId must match existing rows because of the
        /// enforced foreign keys.
        /// </summary>
        public void AddTool(Models.Tool tool)
        {
            // All failures are logged and rethrown.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // No transaction is needed for a single INSERT.
                using var command = new SqliteCommand(@"
                    INSERT INTO tools (NameId, ModelId, InventoryNumber, Status)
                    VALUES ($nameId, $modelId, $invNumber, $status)", connection);
                command.Parameters.AddWithValue("$nameId", tool.NameId);
                command.Parameters.AddWithValue("$modelId", tool.ModelId);
                command.Parameters.AddWithValue("$invNumber", tool.InventoryNumber);
                command.Parameters.AddWithValue("$status", tool.Status);
                // The new Id is not read back.
                command.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка добавления инструмента", ex);
                // Rethrown after logging.
                throw;
            }
        }
        
        /// <summary>
        /// Overwrites name, model, inventory number and status in one statement. The same UNIQUE
        /// and foreign-key rules as AddTool apply, and an unknown Id changes nothing.
        /// </summary>
        public void UpdateTool(Models.Tool tool)
        {
            // All failures are logged and rethrown.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // Only the tools row changes; issue rows that point at this tool are not touched.
                using var command = new SqliteCommand(@"
                    UPDATE tools 
                    SET NameId = $nameId, ModelId = $modelId, 
                        InventoryNumber = $invNumber, Status = $status
                    WHERE Id = $id", connection);
                command.Parameters.AddWithValue("$id", tool.Id);
                command.Parameters.AddWithValue("$nameId", tool.NameId);
                command.Parameters.AddWithValue("$modelId", tool.ModelId);
                command.Parameters.AddWithValue("$invNumber", tool.InventoryNumber);
                command.Parameters.AddWithValue("$status", tool.Status);
                // The number of changed rows is not checked.
                command.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка обновления инструмента", ex);
                // Rethrown after logging.
                throw;
            }
        }
        
        /// <summary>
        /// Mirrors DeleteEmployee for tools: it refuses while any issue for the tool is still
        /// 'выдан', and otherwise deletes the tool's returned history and then the tool, all in one
        /// transaction, in the order the enforced foreign key needs.
        /// </summary>
        public void DeleteTool(int toolId)
        {
            // Any exit without Commit rolls back.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // The check and both deletes share this transaction.
                using var transaction = connection.BeginTransaction();
                
                using var checkCmd = new SqliteCommand(
                    "SELECT COUNT(*) FROM tool_issues WHERE ToolId = $id AND Status = 'выдан'", 
                    connection, transaction);
                // Bound by name like the other parameters.
                checkCmd.Parameters.AddWithValue("$id", toolId);
                // COUNT(*) never returns null.
                int activeIssues = System.Convert.ToInt32(checkCmd.ExecuteScalar());
                // For example, one open issue gives the message with 1 and rolls back without
                // deleting anything.
                if (activeIssues > 0)
                    throw new System.InvalidOperationException($"Нельзя удалить инструмент: у него {activeIssues} невозвращённых выдач. Сначала верните инструмент.");
                
                using var issuesCmd = new SqliteCommand(
                    "DELETE FROM tool_issues WHERE ToolId = $id", connection, transaction);
                issuesCmd.Parameters.AddWithValue("$id", toolId);
                // Reached only with no open issues, so only returned rows are removed.
                issuesCmd.ExecuteNonQuery();
                
                using var cmd = new SqliteCommand(
                    "DELETE FROM tools WHERE Id = $id", connection, transaction);
                cmd.Parameters.AddWithValue("$id", toolId);
                // With no issue rows left, nothing else references the tool.
                cmd.ExecuteNonQuery();
                
                // Both deletes become visible together.
                transaction.Commit();
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка удаления инструмента", ex);
                // Rethrown for both the refusal and real database errors.
                throw;
            }
        }

        /// <summary>
        /// Marks a tool as 'Списан' unless its current Status is 'Выдан'. The status read and the
        /// update are separate statements with no transaction around them. An Id with no row throws
        /// before any update.
        /// </summary>
        public void ScrapeTool(int toolId)
        {
            // The refusal and "not found" exceptions pass through the catch and are logged like
            // database errors.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                // No transaction is opened; the check and the update each run on their own.
                connection.Open();
                // Выданный инструмент списать нельзя.
                string status;
                // This reads the tool's own Status column, which uses the capitalized 'Выдан', not
                // the lowercase status of tool_issues.
                using (var cmd = new SqliteCommand("SELECT Status FROM tools WHERE Id = $id", connection))
                {
                    cmd.Parameters.AddWithValue("$id", toolId);
                    var scalar = cmd.ExecuteScalar();
                    // ExecuteScalar returns null only when no row matches, so a missing tool is
                    // reported instead of being updated silently.
                    if (scalar == null) throw new System.InvalidOperationException("Инструмент не найден");
                    // A NULL status would come back as DBNull, whose text is empty, but the NOT
                    // NULL column rules that out for stored rows.
                    status = scalar.ToString() ?? "";
                }
                // Only 'Выдан' blocks scrapping; a tool in repair, in reserve or already scrapped
                // is set to 'Списан' again without complaint.
                if (status == "Выдан")
                    throw new System.InvalidOperationException("Нельзя списать выданный инструмент — сначала верните его на склад.");

                // Issue history is kept, so GetToolHistory still works for a scrapped tool and
                // RestoreTool can bring it back.
                using var updateCmd = new SqliteCommand("UPDATE tools SET Status = 'Списан' WHERE Id = $id", connection);
                updateCmd.Parameters.AddWithValue("$id", toolId);
                // Exactly one row changes, because the existence check above passed.
                updateCmd.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка списания инструмента", ex);
                // Rethrown after logging.
                throw;
            }
        }
        
        /// <summary>
        /// Counts tools, not equipment, with the same number. excludeId leaves out the tool being
        /// edited, so saving a tool with its own unchanged number still counts as unique. '=' uses
        /// SQLite's binary comparison, so numbers differing only in letter case count as different,
        /// just as the UNIQUE constraint does. On error it returns false, so the number is treated
        /// as taken.
        /// </summary>
        public bool IsInventoryNumberUnique(string inventoryNumber, int? excludeId = null)
        {
            // The catch below turns any failure into false.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // The extra condition is added only when excludeId has a value, and the matching
                // parameter is added below under the same test, so the SQL and its parameters
                // always agree.
                using var command = new SqliteCommand(
                    "SELECT COUNT(*) FROM tools WHERE InventoryNumber = $invNumber" + 
                    (excludeId.HasValue ? " AND Id != $excludeId" : ""), connection);
                command.Parameters.AddWithValue("$invNumber", inventoryNumber);
                if (excludeId.HasValue)
                    command.Parameters.AddWithValue("$excludeId", excludeId.Value);
                // True only for a count of 0; for example, one other tool with this number gives 1
                // and false.
                return System.Convert.ToInt32(command.ExecuteScalar()) == 0;
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка проверки уникальности номера", ex);
                // A failure counts as "not unique", which is what stops the retry loop in
                // GenerateUniqueInventoryNumber from ending early.
                return false;
            }
        }
        
        /// <summary>
        /// A fixed list built on every call, not read from the database. The SQL in this class
        /// compares against 'На складе', 'Выдан' and 'Списан' literally, so those entries must keep
        /// exactly this spelling.
        /// </summary>
        public List<string> GetToolStatuses()
        {
            return new List<string> { "На складе", "Выдан", "В ремонте", "Списан", "В резерве" };
        }
        
        // Метод для получения списанных инструментов
        public List<Models.Tool> GetScrappedTools()
        {
            // Same query and mapping as GetAllTools, restricted to the status ScrapeTool sets.
            var tools = new List<Models.Tool>();
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // The status filter is the capitalized tools value 'Списан'.
                using var command = new SqliteCommand(@"
                    SELECT t.Id, t.NameId, t.ModelId, t.InventoryNumber, t.Status,
                           tn.Name as ToolName, tm.Model as ToolModel
                    FROM tools t
                    LEFT JOIN tool_names tn ON t.NameId = tn.Id
                    LEFT JOIN tool_models tm ON t.ModelId = tm.Id
                    WHERE t.Status = 'Списан'
                    ORDER BY tn.Name, tm.Model", connection);
                // Read by column position, as in GetAllTools.
                using var reader = command.ExecuteReader();
                // An empty list means no scrapped tools.
                while (reader.Read())
                {
                    // Status is read back, so every object here carries 'Списан'.
                    tools.Add(new Models.Tool
                    {
                        Id = reader.GetInt32(0),
                        NameId = reader.GetInt32(1),
                        ModelId = reader.GetInt32(2),
                        InventoryNumber = reader.GetString(3),
                        Status = reader.GetString(4),
                        Name = reader.IsDBNull(5) ? "-" : reader.GetString(5),
                        Model = reader.IsDBNull(6) ? "-" : reader.GetString(6)
                    });
                }
            }
            catch (System.Exception ex)
            {
                // Rethrown after logging.
                Services.Logger.Error("Ошибка загрузки списанных инструментов", ex);
                throw;
            }
            // Returned after the connection is closed.
            return tools;
        }
        
        // Метод для восстановления инструмента
        public void RestoreTool(int toolId)
        {
            // Sets the tool back to 'На складе' whatever its current status, with no check, so
            // calling it on an issued tool also marks that tool as in stock.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // A single UPDATE; its history rows are not touched.
                using var command = new SqliteCommand(@"UPDATE tools SET Status = 'На складе' WHERE Id = $id", connection);
                command.Parameters.AddWithValue("$id", toolId);
                // An unknown Id changes nothing and raises no error.
                command.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка восстановления инструмента", ex);
                // Rethrown after logging.
                throw;
            }
        }
        
        // Метод для полного удаления инструмента
        public void PermanentlyDeleteTool(int toolId)
        {
            // Deletes the tool and all its issue rows without the open-issue check that DeleteTool
            // makes. The two deletes run in one transaction, in the order the foreign key
            // requires.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // Both deletes commit together or not at all.
                using var transaction = connection.BeginTransaction();
                
                using var deleteIssuesCmd = new SqliteCommand(
                    "DELETE FROM tool_issues WHERE ToolId = $id", connection, transaction);
                deleteIssuesCmd.Parameters.AddWithValue("$id", toolId);
                // Every issue row of this tool is removed, whatever its status.
                deleteIssuesCmd.ExecuteNonQuery();
                
                using var cmd = new SqliteCommand(
                    "DELETE FROM tools WHERE Id = $id", connection, transaction);
                cmd.Parameters.AddWithValue("$id", toolId);
                // Nothing else references tools, so only a database error can stop this delete.
                cmd.ExecuteNonQuery();
                
                // Both deletes become visible here.
                transaction.Commit();
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка полного удаления инструмента", ex);
                // Rethrown after logging.
                throw;
            }
        }
        
        // ==================== МЕТОДЫ ДЛЯ НАЗВАНИЙ И МОДЕЛЕЙ ====================
        
        public List<Models.ToolName> GetAllToolNames()
        {
            // ToolCount counts every tool of the name, scrapped ones included, which matches the
            // check in DeleteToolName.
            var names = new List<Models.ToolName>();
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();

                // Один запрос с LEFT JOIN + COUNT вместо отдельного подсчёта
                // инструментов для каждого названия.
                using var command = new SqliteCommand(@"
                    SELECT tn.Id, tn.Name, tn.Description, COUNT(t.Id) as ToolCount
                    FROM tool_names tn
                    LEFT JOIN tools t ON tn.Id = t.NameId
                    GROUP BY tn.Id
                    ORDER BY tn.Name", connection);

                // Read by column position, matching the SELECT.
                using var reader = command.ExecuteReader();
                // One row per name, including names with no tools.
                while (reader.Read())
                {
                    // COUNT(t.Id) skips the NULL that the LEFT JOIN produces for a name with no
                    // tools, so such a name gets 0; COUNT(*) would count that joined row and
                    // report 1.
                    names.Add(new Models.ToolName
                    {
                        Id = reader.GetInt32(0),
                        Name = reader.GetString(1),
                        Description = reader.IsDBNull(2) ? null : reader.GetString(2),
                        ToolCount = reader.GetInt32(3)
                    });
                }
            }
            catch (System.Exception ex)
            {
                // Rethrown after logging.
                Services.Logger.Error("Ошибка загрузки названий инструментов", ex);
                throw;
            }
            // Returned sorted by name.
            return names;
        }

        /// <summary>
        /// Name is UNIQUE, so a duplicate throws. A null description is stored as NULL; an empty
        /// string is stored as "".
        /// </summary>
        public void AddToolName(string name, string? description = null)
        {
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // CreatedAt comes from its column default.
                using var command = new SqliteCommand(
                    "INSERT INTO tool_names (Name, Description) VALUES ($name, $desc)", connection);
                command.Parameters.AddWithValue("$name", name);
                // The cast to object lets both branches of the conditional share one type;
                // AddWithValue then binds DBNull as SQL NULL.
                command.Parameters.AddWithValue("$desc", description == null ? (object)System.DBNull.Value : description);
                // The new Id is not returned.
                command.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка добавления названия инструмента", ex);
                // Rethrown after logging.
                throw;
            }
        }
        
        /// <summary>
        /// Writes Description every time, so calling it with description null clears an existing
        /// description. A rename into an existing name fails on UNIQUE.
        /// </summary>
        public void UpdateToolName(int id, string name, string? description = null)
        {
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // Tools refer to the name by Id, so a rename shows up for every tool.
                using var command = new SqliteCommand(
                    "UPDATE tool_names SET Name = $name, Description = $desc WHERE Id = $id", connection);
                command.Parameters.AddWithValue("$id", id);
                command.Parameters.AddWithValue("$name", name);
                command.Parameters.AddWithValue("$desc", description == null ? (object)System.DBNull.Value : description);
                // An unknown id changes nothing.
                command.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка обновления названия инструмента", ex);
                // Rethrown after logging.
                throw;
            }
        }
        
        /// <summary>
        /// Returns true only when the name had no tools and the delete ran. It returns false both
        /// when tools still use the name and when a database error occurs, so callers cannot tell
        /// those two apart.
        /// </summary>
        public bool DeleteToolName(int id)
        {
            // The catch below returns false instead of rethrowing.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // The count includes scrapped tools, which still hold the NameId.
                using var checkCmd = new SqliteCommand("SELECT COUNT(*) FROM tools WHERE NameId = $id", connection);
                checkCmd.Parameters.AddWithValue("$id", id);
                // For example, one scrapped tool with this name is enough to return false without
                // deleting.
                if (System.Convert.ToInt32(checkCmd.ExecuteScalar()) > 0) return false;
                using var command = new SqliteCommand("DELETE FROM tool_names WHERE Id = $id", connection);
                command.Parameters.AddWithValue("$id", id);
                // Also returns true for an id that matched no row.
                command.ExecuteNonQuery();
                return true;
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка удаления названия инструмента", ex);
                // The error shows only in the log.
                return false;
            }
        }
        
        public List<Models.ToolModel> GetAllToolModels()
        {
            // Same approach as GetAllToolNames: COUNT(t.Id) gives 0 for models with no tools.
            var models = new List<Models.ToolModel>();
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();

                // Один запрос вместо подсчёта для каждой модели (см. комментарий в GetAllToolNames).
                using var command = new SqliteCommand(@"
                    SELECT tm.Id, tm.Model, COUNT(t.Id) as ToolCount
                    FROM tool_models tm
                    LEFT JOIN tools t ON tm.Id = t.ModelId
                    GROUP BY tm.Id
                    ORDER BY tm.Model", connection);

                // Read by column position, matching the SELECT.
                using var reader = command.ExecuteReader();
                // One row per model, including models with no tools.
                while (reader.Read())
                {
                    // Manufacturer and Specifications are not selected, so they keep their
                    // defaults in these objects.
                    models.Add(new Models.ToolModel
                    {
                        Id = reader.GetInt32(0),
                        Model = reader.GetString(1),
                        ToolCount = reader.GetInt32(2)
                    });
                }
            }
            catch (System.Exception ex)
            {
                // Rethrown after logging.
                Services.Logger.Error("Ошибка загрузки моделей инструментов", ex);
                throw;
            }
            // Returned sorted by model text.
            return models;
        }
        
        /// <summary>
        /// Model is UNIQUE, so a duplicate throws. Manufacturer and Specifications are not set here
        /// and stay NULL.
        /// </summary>
        public void AddToolModel(string model)
        {
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // Only the Model column is written.
                using var command = new SqliteCommand(
                    "INSERT INTO tool_models (Model) VALUES ($model)", connection);
                command.Parameters.AddWithValue("$model", model);
                // The new Id is not returned.
                command.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка добавления модели инструмента", ex);
                // Rethrown after logging.
                throw;
            }
        }
        
        /// <summary>
        /// A rename into an existing model fails on UNIQUE; tools follow the change through
        /// ModelId.
        /// </summary>
        public void UpdateToolModel(int id, string model)
        {
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // An unknown id changes nothing.
                using var command = new SqliteCommand(
                    "UPDATE tool_models SET Model = $model WHERE Id = $id", connection);
                command.Parameters.AddWithValue("$id", id);
                command.Parameters.AddWithValue("$model", model);
                // The number of changed rows is not checked.
                command.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка обновления модели инструмента", ex);
                // Rethrown after logging.
                throw;
            }
        }
        
        /// <summary>
        /// Same contract as DeleteToolName: false means either "still used, scrapped tools
        /// included" or "database error".
        /// </summary>
        public bool DeleteToolModel(int id)
        {
            // The catch below returns false instead of rethrowing.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // Counts every tool with this ModelId.
                using var checkCmd = new SqliteCommand("SELECT COUNT(*) FROM tools WHERE ModelId = $id", connection);
                checkCmd.Parameters.AddWithValue("$id", id);
                // Any count above 0 returns without deleting.
                if (System.Convert.ToInt32(checkCmd.ExecuteScalar()) > 0) return false;
                using var command = new SqliteCommand("DELETE FROM tool_models WHERE Id = $id", connection);
                command.Parameters.AddWithValue("$id", id);
                command.ExecuteNonQuery();
                // Also true for an id that matched no row.
                return true;
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка удаления модели инструмента", ex);
                // The error shows only in the log.
                return false;
            }
        }
        
        // ==================== МЕТОДЫ ДЛЯ ВЫДАЧИ/ВОЗВРАТА ====================

        // Единый маппинг строки выдачи.
        private static Models.ToolIssue ReadToolIssue(SqliteDataReader reader) => new Models.ToolIssue
        {
            Id = reader.GetInt32(0),
            ToolId = reader.GetInt32(1),
            EmployeeId = reader.GetInt32(2),
            IssueDate = reader.GetString(3),
            PlannedReturnDate = reader.IsDBNull(4) ? null : reader.GetString(4),
            ActualReturnDate = reader.IsDBNull(5) ? null : reader.GetString(5),
            Status = reader.GetString(6),
            Notes = reader.IsDBNull(7) ? null : reader.GetString(7),
            ReturnReason = reader.IsDBNull(8) ? null : reader.GetString(8),
            IssuedBy = reader.IsDBNull(9) ? null : reader.GetString(9),
            ToolName = reader.IsDBNull(10) ? "-" : reader.GetString(10),
            ToolModel = reader.IsDBNull(11) ? "-" : reader.GetString(11),
            InventoryNumber = reader.IsDBNull(12) ? "-" : reader.GetString(12),
            EmployeeName = reader.IsDBNull(13) ? "-" : reader.GetString(13)
        };
        
        /// <summary>
        /// The issue lists use ToolIssueSelect, whose inner JOINs drop any issue whose tool, tool
        /// name, tool model or employee row is missing, and ReadToolIssue, which expects that
        /// column order. Dates are ISO text, so sorting IssueDate DESC as text gives newest first.
        /// </summary>
        public List<Models.ToolIssue> GetCurrentIssuesByEmployee(int employeeId)
        {
            var issues = new List<Models.ToolIssue>();
            // Failures are logged and rethrown.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // The WHERE clause is appended after the shared SELECT; it must begin with
                // whitespace so it does not run into the last JOIN.
                using var command = new SqliteCommand(ToolIssueSelect + @"
                    WHERE ti.EmployeeId = $employeeId AND ti.Status = 'выдан'
                    ORDER BY ti.IssueDate DESC", connection);
                // Bound by name.
                command.Parameters.AddWithValue("$employeeId", employeeId);
                using var reader = command.ExecuteReader();
                // Every row goes through the shared mapper, so a new column has to be added both
                // to ToolIssueSelect and to ReadToolIssue at the same position.
                while (reader.Read())
                    issues.Add(ReadToolIssue(reader));
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка загрузки текущих выдач сотрудника", ex);
                // Rethrown after logging.
                throw;
            }
            // Newest issue first.
            return issues;
        }
        
        /// <summary>
        /// Lists only issues marked 'возвращен', the status ReturnTool writes, sorted by the return
        /// date set there, newest first.
        /// </summary>
        public List<Models.ToolIssue> GetHistoryIssuesByEmployee(int employeeId)
        {
            var issues = new List<Models.ToolIssue>();
            // Failures are logged and rethrown.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // The same shared SELECT with a different filter and sort.
                using var command = new SqliteCommand(ToolIssueSelect + @"
                    WHERE ti.EmployeeId = $employeeId AND ti.Status = 'возвращен'
                    ORDER BY ti.ActualReturnDate DESC", connection);
                // Bound by name.
                command.Parameters.AddWithValue("$employeeId", employeeId);
                using var reader = command.ExecuteReader();
                // Mapped by the shared reader function.
                while (reader.Read())
                    issues.Add(ReadToolIssue(reader));
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка загрузки истории сотрудника", ex);
                // Rethrown after logging.
                throw;
            }
            // Most recent return first.
            return issues;
        }
        
        /// <summary>
        /// An issue is overdue when it is still 'выдан' and its planned date is strictly before
        /// today's UTC date from date('now'). A plan due today is not overdue yet; one due
        /// yesterday is. date() returns NULL for text it cannot read as a date, so a planned date
        /// not in ISO form never matches.
        /// </summary>
        public List<Models.ToolIssue> GetOverdueIssues()
        {
            var issues = new List<Models.ToolIssue>();
            // Failures are logged and rethrown.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // The IS NOT NULL test leaves out issues issued without a planned return date.
                using var command = new SqliteCommand(ToolIssueSelect + @"
                    WHERE ti.Status = 'выдан' 
                      AND ti.PlannedReturnDate IS NOT NULL 
                      AND date(ti.PlannedReturnDate) < date('now')
                    ORDER BY ti.PlannedReturnDate", connection);
                // Sorted by planned date, so the longest overdue comes first.
                using var reader = command.ExecuteReader();
                // Mapped by the shared reader function.
                while (reader.Read())
                    issues.Add(ReadToolIssue(reader));
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка загрузки просроченных выдач", ex);
                // Rethrown after logging.
                throw;
            }
            // An empty list means nothing is overdue.
            return issues;
        }
        
        // Полный журнал выдач для выгрузки.
        public List<Models.ToolIssue> GetIssuesForExport()
        {
            // Every issue row, open and returned, that survives the shared inner JOINs, newest
            // issue first.
            var issues = new List<Models.ToolIssue>();
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // No WHERE clause, only the sort appended.
                using var command = new SqliteCommand(ToolIssueSelect + " ORDER BY ti.IssueDate DESC", connection);
                using var reader = command.ExecuteReader();
                // Mapped by the shared reader function.
                while (reader.Read())
                    issues.Add(ReadToolIssue(reader));
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка выгрузки выдач", ex);
                // Rethrown after logging.
                throw;
            }
            // Returned after the connection is closed.
            return issues;
        }

        /// <summary>
        /// Only 'На складе' counts as available. Tools in repair, in reserve, issued or scrapped
        /// are left out, so they cannot be picked for IssueTool from this list.
        /// </summary>
        public List<Models.Tool> GetAvailableTools()
        {
            var tools = new List<Models.Tool>();
            // Failures are logged and rethrown.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // Same shape and mapping as GetAllTools, with a status filter.
                using var command = new SqliteCommand(@"
                    SELECT t.Id, t.NameId, t.ModelId, t.InventoryNumber, t.Status,
                           tn.Name as ToolName, tm.Model as ToolModel
                    FROM tools t
                    LEFT JOIN tool_names tn ON t.NameId = tn.Id
                    LEFT JOIN tool_models tm ON t.ModelId = tm.Id
                    WHERE t.Status = 'На складе'
                    ORDER BY tn.Name, tm.Model", connection);
                // Read by column position.
                using var reader = command.ExecuteReader();
                // An empty list means nothing is in stock.
                while (reader.Read())
                {
                    // Status is read back, so every object here carries 'На складе'.
                    tools.Add(new Models.Tool
                    {
                        Id = reader.GetInt32(0),
                        NameId = reader.GetInt32(1),
                        ModelId = reader.GetInt32(2),
                        InventoryNumber = reader.GetString(3),
                        Status = reader.GetString(4),
                        Name = reader.IsDBNull(5) ? "-" : reader.GetString(5),
                        Model = reader.IsDBNull(6) ? "-" : reader.GetString(6)
                    });
                }
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка загрузки доступных инструментов", ex);
                // Rethrown after logging.
                throw;
            }
            // Sorted by group name, then model.
            return tools;
        }
        
        /// <summary>
        /// Inserts a 'выдан' issue and sets the tool's Status to 'Выдан' in one transaction, so
        /// both changes happen or neither does. toolId and employeeId must match existing rows, or
        /// the enforced foreign keys make the insert throw and the transaction rolls back.
        /// </summary>
        public void IssueTool(int toolId, int employeeId, string issueDate, string? plannedReturnDate, string? notes, string? issuedBy)
        {
            // Any failure rolls back, is logged and rethrown.
            try
            {
                // Даты приводятся к ISO, чтобы сравнения через date() (просрочки, уведомления) работали.
                var isoIssue = NormalizeDateToIso(issueDate);
                // A blank planned date becomes NULL here instead of going through
                // NormalizeDateToIso, which would turn blank into today. Such an issue then never
                // shows up in GetOverdueIssues.
                object isoPlanned = string.IsNullOrWhiteSpace(plannedReturnDate) ? System.DBNull.Value : (object)NormalizeDateToIso(plannedReturnDate);

                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // Opened before both statements, so the insert and the status change commit
                // together.
                using var transaction = connection.BeginTransaction();
                
                // The status literal is written by the SQL itself, so a new issue always starts as
                // 'выдан'.
                using var issueCommand = new SqliteCommand(@"
                    INSERT INTO tool_issues (ToolId, EmployeeId, IssueDate, PlannedReturnDate, Status, Notes, IssuedBy)
                    VALUES ($toolId, $employeeId, $issueDate, $plannedDate, 'выдан', $notes, $issuedBy)", connection, transaction);
                
                issueCommand.Parameters.AddWithValue("$toolId", toolId);
                issueCommand.Parameters.AddWithValue("$employeeId", employeeId);
                issueCommand.Parameters.AddWithValue("$issueDate", isoIssue);
                // Already either DBNull or an ISO string from the line that builds it.
                issueCommand.Parameters.AddWithValue("$plannedDate", isoPlanned);
                // The cast to object lets a null note fall back to DBNull, which is bound as NULL.
                issueCommand.Parameters.AddWithValue("$notes", notes ?? (object)System.DBNull.Value);
                issueCommand.Parameters.AddWithValue("$issuedBy", issuedBy ?? (object)System.DBNull.Value);
                // A foreign-key failure on either id surfaces here.
                issueCommand.ExecuteNonQuery();
                
                // The tool's Status moves to 'Выдан', so the tool drops out of GetAvailableTools
                // and ScrapeTool refuses it.
                using var toolCommand = new SqliteCommand(
                    "UPDATE tools SET Status = 'Выдан' WHERE Id = $id", connection, transaction);
                toolCommand.Parameters.AddWithValue("$id", toolId);
                // An unknown toolId would already have failed on the insert above.
                toolCommand.ExecuteNonQuery();
                
                // After the commit, GetCurrentToolIssue and the tool lists agree.
                transaction.Commit();
                // The log entry shows the normalized date, not the raw input.
                Services.Logger.Info($"Инструмент {toolId} выдан сотруднику {employeeId}, дата {isoIssue}");
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка выдачи инструмента", ex);
                // Rethrown after logging.
                throw;
            }
        }
        
        /// <summary>
        /// Closes one issue: it looks up the issue's tool, marks the issue 'возвращен' with the
        /// normalized return date and reason, and puts the tool back to 'На складе', all in one
        /// transaction. A blank or unreadable return date becomes today's date.
        /// </summary>
        public void ReturnTool(int issueId, string returnDate, string? returnReason)
        {
            // Any failure rolls back, is logged and rethrown.
            try
            {
                // Normalized before the connection opens, so a parse fallback never holds the
                // database open.
                var isoReturn = NormalizeDateToIso(returnDate);

                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // The lookup and both updates share this transaction.
                using var transaction = connection.BeginTransaction();
                
                // Read inside the transaction, so the tool updated below is the one this issue
                // points at.
                int toolId;
                using (var selectCmd = new SqliteCommand(
                    "SELECT ToolId FROM tool_issues WHERE Id = $id", connection, transaction))
                {
                    selectCmd.Parameters.AddWithValue("$id", issueId);
                    // For an issueId with no row, ExecuteScalar returns null and
                    // Convert.ToInt32(null) gives 0. Both updates then match no row created
                    // through these methods, and the commit goes through without an error.
                    toolId = System.Convert.ToInt32(selectCmd.ExecuteScalar());
                }
                
                using var issueCommand = new SqliteCommand(@"
                    UPDATE tool_issues 
                    SET ActualReturnDate = $returnDate, ReturnReason = $returnReason, Status = 'возвращен'
                    WHERE Id = $id", connection, transaction);
                issueCommand.Parameters.AddWithValue("$id", issueId);
                issueCommand.Parameters.AddWithValue("$returnDate", isoReturn);
                // A null reason is stored as NULL.
                issueCommand.Parameters.AddWithValue("$returnReason", returnReason ?? (object)System.DBNull.Value);
                // The issue now appears in GetHistoryIssuesByEmployee instead of the current
                // lists.
                issueCommand.ExecuteNonQuery();
                
                // Sets the tool to 'На складе' whatever its status was, so a tool scrapped or put
                // in repair while issued also comes back as in stock.
                using var toolCommand = new SqliteCommand(
                    "UPDATE tools SET Status = 'На складе' WHERE Id = $id", connection, transaction);
                toolCommand.Parameters.AddWithValue("$id", toolId);
                // Uses the tool id read at the start of the transaction.
                toolCommand.ExecuteNonQuery();
                
                // Both updates become visible together.
                transaction.Commit();
                // Logged with the normalized date.
                Services.Logger.Info($"Выдача {issueId} закрыта, дата {isoReturn}");
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка возврата инструмента", ex);
                // Rethrown after logging.
                throw;
            }
        }
        
        /// <summary>
        /// All issues of one tool, open and returned, newest issue first. It still works after
        /// ScrapeTool, because scrapping keeps the history rows.
        /// </summary>
        public List<Models.ToolIssue> GetToolHistory(int toolId)
        {
            var issues = new List<Models.ToolIssue>();
            // Failures are logged and rethrown.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // Same shared SELECT with a tool filter.
                using var command = new SqliteCommand(ToolIssueSelect + @"
                    WHERE ti.ToolId = $toolId
                    ORDER BY ti.IssueDate DESC", connection);
                // Bound by name.
                command.Parameters.AddWithValue("$toolId", toolId);
                using var reader = command.ExecuteReader();
                // Mapped by the shared reader function.
                while (reader.Read())
                    issues.Add(ReadToolIssue(reader));
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка загрузки истории инструмента", ex);
                // Rethrown after logging.
                throw;
            }
            // An empty list means the tool was never issued.
            return issues;
        }
        
        /// <summary>
        /// Returns every 'выдан' row for the tool, newest first, so the first element is the latest
        /// open issue. A list is returned, not a single item, so more than one open row comes back
        /// as it is.
        /// </summary>
        public List<Models.ToolIssue> GetCurrentToolIssue(int toolId)
        {
            var issues = new List<Models.ToolIssue>();
            // Failures are logged and rethrown.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // Same shared SELECT filtered to open issues of one tool.
                using var command = new SqliteCommand(ToolIssueSelect + @"
                    WHERE ti.ToolId = $toolId AND ti.Status = 'выдан'
                    ORDER BY ti.IssueDate DESC", connection);
                // Bound by name.
                command.Parameters.AddWithValue("$toolId", toolId);
                using var reader = command.ExecuteReader();
                // Mapped by the shared reader function.
                while (reader.Read())
                    issues.Add(ReadToolIssue(reader));
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка загрузки текущей выдачи инструмента", ex);
                // Rethrown after logging.
                throw;
            }
            // An empty list means the tool is not out.
            return issues;
        }
        
        /// <summary>
        /// Appends one activity line and then trims the table to the 50 newest rows by CreatedAt.
        /// The insert and the trim are separate autocommit statements, so a failure in the trim
        /// still leaves the new row saved.
        /// </summary>
        public void AddRecentActivity(string actionType, string details, string module)
        {
            // Failures are logged and rethrown.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                
                using var command = new SqliteCommand(@"
                    INSERT INTO recent_activities (ActivityDate, ActionType, Details, Module)
                    VALUES ($date, $type, $details, $module)", connection);
                
                // ActivityDate is local time with seconds and is only for display; ordering uses
                // CreatedAt, which SQLite fills with UTC time.
                command.Parameters.AddWithValue("$date", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                command.Parameters.AddWithValue("$type", actionType);
                command.Parameters.AddWithValue("$details", details);
                command.Parameters.AddWithValue("$module", module);
                // Written before the trim, so the new row counts as one of the 50.
                command.ExecuteNonQuery();
                
                // For example, with 50 rows stored, the 51st insert leaves 51, and this removes
                // the oldest one. CreatedAt has one-second resolution, so among rows created in
                // the same second, which ones are kept at the 50th place is left to SQLite.
                using var cleanupCommand = new SqliteCommand(@"
                    DELETE FROM recent_activities 
                    WHERE Id NOT IN (
                        SELECT Id FROM recent_activities 
                        ORDER BY CreatedAt DESC LIMIT 50)", connection);
                // The number of deleted rows is not checked.
                cleanupCommand.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка записи действия", ex);
                // Rethrown after logging.
                throw;
            }
        }
        
        /// <summary>
        /// Returns up to count activities, newest first by CreatedAt. The table never holds more
        /// than 50 rows after AddRecentActivity, so a larger count still returns at most 50.
        /// </summary>
        public List<Models.RecentActivity> GetRecentActivities(int count = 40)
        {
            var activities = new List<Models.RecentActivity>();
            // Failures are logged and rethrown.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                
                // LIMIT is bound as a parameter, so count is never pasted into the SQL text.
                using var command = new SqliteCommand(@"
                    SELECT ActivityDate, ActionType, Details, Module
                    FROM recent_activities 
                    ORDER BY CreatedAt DESC 
                    LIMIT $count", connection);
                
                // With the default of 40, at most 40 rows come back.
                command.Parameters.AddWithValue("$count", count);
                
                using var reader = command.ExecuteReader();
                // Every column read is NOT NULL in the schema, so there are no NULL checks below.
                while (reader.Read())
                {
                    // Only the display fields are mapped; Id and CreatedAt are not selected.
                    activities.Add(new Models.RecentActivity
                    {
                        ActivityDate = reader.GetString(0),
                        ActionType = reader.GetString(1),
                        Details = reader.GetString(2),
                        Module = reader.GetString(3)
                    });
                }
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка загрузки последних действий", ex);
                // Rethrown after logging.
                throw;
            }
            // Newest first.
            return activities;
        }
        
        // ==================== МЕТОДЫ ДЛЯ ВИДЖЕТОВ СТАТИСТИКИ ====================

        public Dictionary<string, int> GetIssuesByDay(int days = 7)
        {
            // Counts issues per day for the last days days, keyed by "dd.MM" text. Days without
            // issues have no key at all. Keys hold no year, so two dates with the same day and
            // month in different years would share a key.
            var result = new Dictionary<string, int>();
            try
            {
                // Failures are logged and rethrown.
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // Граница периода задаётся параметром.
                using var command = new SqliteCommand(@"
                    SELECT substr(IssueDate, 1, 10) as IssueDay, COUNT(*) as Count
                    FROM tool_issues
                    WHERE IssueDate >= date('now', '-' || $days || ' days')
                    GROUP BY IssueDay
                    ORDER BY IssueDay", connection);
                // The modifier is built in SQL from the number: with days = 7 it becomes '-7
                // days'. The cutoff is the UTC date seven days back, and since >= compares ISO
                // text, issues from that day through today are counted, which is up to eight
                // calendar days.
                command.Parameters.AddWithValue("$days", days);
                // Each row holds the first ten characters of IssueDate, which is the yyyy-MM-dd
                // part, plus its count.
                using var reader = command.ExecuteReader();
                // Rows arrive in date order, and the label keys are added in that order.
                while (reader.Read())
                {
                    // The yyyy-MM-dd text parses under any culture; a row whose day text cannot be
                    // parsed is skipped rather than failing the whole query.
                    if (DateTime.TryParse(reader.GetString(0), out var date))
                        result[date.ToString("dd.MM")] = reader.GetInt32(1);
                }
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка статистики выдач по дням", ex);
                // Rethrown after logging.
                throw;
            }
            // An empty dictionary means no issues in the period.
            return result;
        }
        
        /// <summary>
        /// Ranks individual tools, not groups, by the number of issue rows of any status. Two tools
        /// with the same name and model therefore appear as separate entries with the same label.
        /// The label joins name and model with a space.
        /// </summary>
        public List<(string ToolName, int Count)> GetTopTools(int top = 5)
        {
            // Built before the try, so a failure rethrows instead of returning partial data.
            var result = new List<(string, int)>();
            try
            {
                // Opened for this query alone.
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // Inner JOINs drop issues whose tool, name or model row is missing; LIMIT takes
                // the top count after sorting by count.
                using var command = new SqliteCommand(@"
                    SELECT tn.Name || ' ' || tm.Model as ToolFull, COUNT(*) as Count
                    FROM tool_issues ti
                    JOIN tools t ON ti.ToolId = t.Id
                    JOIN tool_names tn ON t.NameId = tn.Id
                    JOIN tool_models tm ON t.ModelId = tm.Id
                    GROUP BY ti.ToolId
                    ORDER BY Count DESC
                    LIMIT $top", connection);
                // For example, top = 5 returns at most five entries; fewer tools give fewer.
                command.Parameters.AddWithValue("$top", top);
                using var reader = command.ExecuteReader();
                // Each row becomes one (label, count) pair, already sorted.
                while (reader.Read())
                    result.Add((reader.GetString(0), reader.GetInt32(1)));
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка статистики топ инструментов", ex);
                // Rethrown after logging.
                throw;
            }
            // Highest count first.
            return result;
        }
        
        /// <summary>
        /// Counts every employee per workshop, dismissed ones included. Workshop names are UNIQUE,
        /// so no two rows write the same key. Workshops without employees are missing, because the
        /// query starts from employees with an inner join.
        /// </summary>
        public Dictionary<string, int> GetEmployeesByWorkshop()
        {
            // Keyed by workshop name.
            var result = new Dictionary<string, int>();
            try
            {
                // Opened for this query alone.
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // Grouping by WorkshopId with a unique name gives one row per workshop.
                using var command = new SqliteCommand(@"
                    SELECT w.Name, COUNT(*) as Count
                    FROM employees e
                    JOIN workshops w ON e.WorkshopId = w.Id
                    GROUP BY e.WorkshopId
                    ORDER BY Count DESC", connection);
                using var reader = command.ExecuteReader();
                // Each workshop name maps to its head count.
                while (reader.Read())
                    result[reader.GetString(0)] = reader.GetInt32(1);
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка статистики сотрудников по цехам", ex);
                // Rethrown after logging.
                throw;
            }
            // An empty dictionary means no employees.
            return result;
        }
        
        /// <summary>
        /// Counts tools by whatever Status text is stored, so any value outside GetToolStatuses
        /// shows up as its own key, and statuses with no tools are missing.
        /// </summary>
        public Dictionary<string, int> GetToolsByStatus()
        {
            var result = new Dictionary<string, int>();
            // Failures are logged and rethrown.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // Grouped by the stored status text exactly as written.
                using var command = new SqliteCommand(@"
                    SELECT Status, COUNT(*) as Count
                    FROM tools
                    GROUP BY Status
                    ORDER BY Count DESC", connection);
                using var reader = command.ExecuteReader();
                // Each status maps to its number of tools.
                while (reader.Read())
                    result[reader.GetString(0)] = reader.GetInt32(1);
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка статистики инструментов по статусам", ex);
                // Rethrown after logging.
                throw;
            }
            // An empty dictionary means no tools.
            return result;
        }
        
        // ==================== МЕТОДЫ ДЛЯ ОБОРУДОВАНИЯ ====================
        
        public List<Models.Equipment> GetAllEquipment()
        {
            // Leaves out equipment whose Status is 'Списано' (the neuter form, not the tools'
            // 'Списан'). Such rows stay in the table with their history until DeleteEquipment
            // removes them.
            var equipment = new List<Models.Equipment>();
            // Failures are logged and rethrown.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // The LEFT JOIN keeps equipment with no responsible employee or one whose employee
                // row is missing; the name then maps to "".
                using var command = new SqliteCommand(@"
                    SELECT e.Id, e.Name, e.Model, e.InventoryNumber, e.Location,
                           e.ResponsibleEmployeeId, e.CommissioningDate, e.Status,
                           e.CreatedAt, emp.FullName as ResponsibleName
                    FROM equipment e
                    LEFT JOIN employees emp ON e.ResponsibleEmployeeId = emp.Id
                    WHERE e.Status != 'Списано'
                    ORDER BY e.Name", connection);
                // Read by column position, matching the SELECT.
                using var reader = command.ExecuteReader();
                // One Equipment object per row.
                while (reader.Read())
                {
                    // CommissioningDate goes through ParseDateOrNull, so unreadable stored text
                    // becomes null. CreatedAt is SQLite's UTC timestamp text, parsed without a
                    // time zone; text that cannot be parsed falls back to the local current time.
                    equipment.Add(new Models.Equipment
                    {
                        Id = reader.GetInt32(0),
                        Name = reader.GetString(1),
                        Model = reader.GetString(2),
                        InventoryNumber = reader.GetString(3),
                        Location = reader.IsDBNull(4) ? null : reader.GetString(4),
                        ResponsibleEmployeeId = reader.IsDBNull(5) ? null : reader.GetInt32(5),
                        CommissioningDate = ParseDateOrNull(reader.IsDBNull(6) ? null : reader.GetString(6)),
                        Status = reader.GetString(7),
                        CreatedAt = DateTime.TryParse(reader.GetString(8), out var d) ? d : DateTime.Now,
                        ResponsibleEmployeeName = reader.IsDBNull(9) ? "" : reader.GetString(9)
                    });
                }
            }
            catch (System.Exception ex)
            {
                // Rethrown after logging.
                Services.Logger.Error("Ошибка загрузки оборудования", ex);
                throw;
            }
            // Sorted by name.
            return equipment;
        }
        
        /// <summary>
        /// CommissioningDate is written as yyyy-MM-dd, or NULL when it has no value.
        /// InventoryNumber is unique only within equipment; tools have a separate set of numbers. A
        /// ResponsibleEmployeeId must match an existing employee because of the enforced foreign
        /// key.
        /// </summary>
        public void AddEquipment(Models.Equipment equipment)
        {
            // Failures are logged and rethrown.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // Status is written from the model, so the column default is used only by inserts
                // that leave Status out.
                using var command = new SqliteCommand(@"
                    INSERT INTO equipment (Name, Model, InventoryNumber, Location, 
                                           ResponsibleEmployeeId, CommissioningDate, Status)
                    VALUES ($name, $model, $invNumber, $location, $responsibleId, $commissioningDate, $status)", connection);
                command.Parameters.AddWithValue("$name", equipment.Name);
                command.Parameters.AddWithValue("$model", equipment.Model);
                command.Parameters.AddWithValue("$invNumber", equipment.InventoryNumber);
                // Each optional value falls back to DBNull through a cast to object.
                command.Parameters.AddWithValue("$location", equipment.Location ?? (object)System.DBNull.Value);
                command.Parameters.AddWithValue("$responsibleId", equipment.ResponsibleEmployeeId ?? (object)System.DBNull.Value);
                // Formats only the date part, so any time of day in the model is dropped.
                command.Parameters.AddWithValue("$commissioningDate", equipment.CommissioningDate?.ToString("yyyy-MM-dd") ?? (object)System.DBNull.Value);
                command.Parameters.AddWithValue("$status", equipment.Status);
                // The new Id is not returned.
                command.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка добавления оборудования", ex);
                // Rethrown after logging.
                throw;
            }
        }
        
        /// <summary>
        /// Overwrites every field from the model, so null optional values clear what was stored.
        /// The same date format and foreign-key rule as AddEquipment apply.
        /// </summary>
        public void UpdateEquipment(Models.Equipment equipment)
        {
            // Failures are logged and rethrown.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // An unknown Id updates no row and raises no error.
                using var command = new SqliteCommand(@"
                    UPDATE equipment 
                    SET Name = $name, Model = $model, InventoryNumber = $invNumber,
                        Location = $location, ResponsibleEmployeeId = $responsibleId,
                        CommissioningDate = $commissioningDate, Status = $status
                    WHERE Id = $id", connection);
                command.Parameters.AddWithValue("$id", equipment.Id);
                command.Parameters.AddWithValue("$name", equipment.Name);
                command.Parameters.AddWithValue("$model", equipment.Model);
                command.Parameters.AddWithValue("$invNumber", equipment.InventoryNumber);
                command.Parameters.AddWithValue("$location", equipment.Location ?? (object)System.DBNull.Value);
                command.Parameters.AddWithValue("$responsibleId", equipment.ResponsibleEmployeeId ?? (object)System.DBNull.Value);
                // Same yyyy-MM-dd format as AddEquipment.
                command.Parameters.AddWithValue("$commissioningDate", equipment.CommissioningDate?.ToString("yyyy-MM-dd") ?? (object)System.DBNull.Value);
                command.Parameters.AddWithValue("$status", equipment.Status);
                // The number of changed rows is not checked.
                command.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка обновления оборудования", ex);
                // Rethrown after logging.
                throw;
            }
        }
        
        /// <summary>
        /// Deletes plans, then maintenance records, then the equipment, in one transaction. Both
        /// child tables reference equipment with foreign keys enforced, so the equipment row can
        /// only go last.
        /// </summary>
        public void DeleteEquipment(int equipmentId)
        {
            // Any failure rolls back, is logged and rethrown.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // All three deletes commit together or not at all.
                using var transaction = connection.BeginTransaction();
                
                using var deleteScheduleCmd = new SqliteCommand(
                    "DELETE FROM maintenance_schedule WHERE EquipmentId = $id", connection, transaction);
                deleteScheduleCmd.Parameters.AddWithValue("$id", equipmentId);
                // Removes every plan of this equipment.
                deleteScheduleCmd.ExecuteNonQuery();
                
                using var deleteHistoryCmd = new SqliteCommand(
                    "DELETE FROM maintenance WHERE EquipmentId = $id", connection, transaction);
                deleteHistoryCmd.Parameters.AddWithValue("$id", equipmentId);
                // Removes every maintenance record of this equipment.
                deleteHistoryCmd.ExecuteNonQuery();
                
                using var cmd = new SqliteCommand(
                    "DELETE FROM equipment WHERE Id = $id", connection, transaction);
                cmd.Parameters.AddWithValue("$id", equipmentId);
                // By now nothing references the row any more.
                cmd.ExecuteNonQuery();
                
                // All three deletes become visible together.
                transaction.Commit();
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка удаления оборудования", ex);
                // Rethrown after logging.
                throw;
            }
        }
        
        /// <summary>
        /// Same contract as IsInventoryNumberUnique, but counts only the equipment table: excludeId
        /// skips the row being edited, and an error returns false, so the number counts as taken.
        /// </summary>
        public bool IsEquipmentInventoryNumberUnique(string inventoryNumber, int? excludeId = null)
        {
            // The catch below returns false instead of rethrowing.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // The excluded-id condition and its parameter are added under the same test.
                using var command = new SqliteCommand(
                    "SELECT COUNT(*) FROM equipment WHERE InventoryNumber = $invNumber" +
                    (excludeId.HasValue ? " AND Id != $excludeId" : ""), connection);
                command.Parameters.AddWithValue("$invNumber", inventoryNumber);
                if (excludeId.HasValue)
                    command.Parameters.AddWithValue("$excludeId", excludeId.Value);
                // True only for a count of 0.
                return System.Convert.ToInt32(command.ExecuteScalar()) == 0;
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка проверки уникальности номера оборудования", ex);
                // A failure counts as "not unique".
                return false;
            }
        }
        
        /// <summary>
        /// Records are sorted by CreatedAt, the time the row was inserted, not by
        /// LastMaintenanceDate, so a record entered late for past work appears as the newest.
        /// </summary>
        public List<Models.Maintenance> GetMaintenanceHistory(int equipmentId)
        {
            var history = new List<Models.Maintenance>();
            // Failures are logged and rethrown.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // Both joins are LEFT, so a record with no performer, or with a missing equipment
                // row, still shows with "" or "-".
                using var command = new SqliteCommand(@"
                    SELECT m.Id, m.EquipmentId, m.MaintenanceType, m.LastMaintenanceDate,
                           m.NextMaintenanceDate, m.PerformedBy, m.Result, m.Notes,
                           m.CreatedAt, emp.FullName as PerformedByName, e.Name as EquipmentName
                    FROM maintenance m
                    LEFT JOIN employees emp ON m.PerformedBy = emp.Id
                    LEFT JOIN equipment e ON m.EquipmentId = e.Id
                    WHERE m.EquipmentId = $equipmentId
                    ORDER BY m.CreatedAt DESC", connection);
                // Bound by name.
                command.Parameters.AddWithValue("$equipmentId", equipmentId);
                using var reader = command.ExecuteReader();
                // One Maintenance object per row.
                while (reader.Read())
                {
                    // The maintenance dates are returned as the stored text, not parsed; CreatedAt
                    // falls back to the local current time when its text cannot be parsed.
                    history.Add(new Models.Maintenance
                    {
                        Id = reader.GetInt32(0),
                        EquipmentId = reader.GetInt32(1),
                        MaintenanceType = reader.GetString(2),
                        LastMaintenanceDate = reader.IsDBNull(3) ? null : reader.GetString(3),
                        NextMaintenanceDate = reader.IsDBNull(4) ? null : reader.GetString(4),
                        PerformedBy = reader.IsDBNull(5) ? null : reader.GetInt32(5),
                        Result = reader.IsDBNull(6) ? null : reader.GetString(6),
                        Notes = reader.IsDBNull(7) ? null : reader.GetString(7),
                        CreatedAt = DateTime.TryParse(reader.GetString(8), out var d) ? d : DateTime.Now,
                        PerformedByName = reader.IsDBNull(9) ? "" : reader.GetString(9),
                        EquipmentName = reader.IsDBNull(10) ? "-" : reader.GetString(10)
                    });
                }
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка загрузки истории ТО", ex);
                // Rethrown after logging.
                throw;
            }
            // Newest inserted record first.
            return history;
        }
        
        /// <summary>
        /// The dates are stored exactly as the model holds them, without NormalizeDateToIso.
        /// EquipmentId, and PerformedBy when set, must match existing rows because of the enforced
        /// foreign keys.
        /// </summary>
        public void AddMaintenance(Models.Maintenance maintenance)
        {
            // Failures are logged and rethrown.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // CreatedAt comes from its default, and that value later decides the order in
                // GetMaintenanceHistory and GetLastMaintenance.
                using var command = new SqliteCommand(@"
                    INSERT INTO maintenance (EquipmentId, MaintenanceType, LastMaintenanceDate, 
                                             NextMaintenanceDate, PerformedBy, Result, Notes)
                    VALUES ($equipmentId, $type, $lastDate, $nextDate, $performedBy, $result, $notes)", connection);
                command.Parameters.AddWithValue("$equipmentId", maintenance.EquipmentId);
                command.Parameters.AddWithValue("$type", maintenance.MaintenanceType);
                command.Parameters.AddWithValue("$lastDate", maintenance.LastMaintenanceDate ?? (object)System.DBNull.Value);
                command.Parameters.AddWithValue("$nextDate", maintenance.NextMaintenanceDate ?? (object)System.DBNull.Value);
                // A null performer is stored as NULL, which the foreign key allows.
                command.Parameters.AddWithValue("$performedBy", maintenance.PerformedBy ?? (object)System.DBNull.Value);
                command.Parameters.AddWithValue("$result", maintenance.Result ?? (object)System.DBNull.Value);
                command.Parameters.AddWithValue("$notes", maintenance.Notes ?? (object)System.DBNull.Value);
                // The new Id is not returned.
                command.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка добавления записи ТО", ex);
                // Rethrown after logging.
                throw;
            }
        }
        
        /// <summary>
        /// Returns the most recently inserted record for the equipment, by CreatedAt. It returns
        /// null both when there is no record and on a database error.
        /// </summary>
        public Models.Maintenance? GetLastMaintenance(int equipmentId)
        {
            // The catch below returns null instead of rethrowing.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // Unlike GetMaintenanceHistory there are no joins, so PerformedByName and
                // EquipmentName stay at their model defaults.
                using var command = new SqliteCommand(@"
                    SELECT Id, EquipmentId, MaintenanceType, LastMaintenanceDate,
                           NextMaintenanceDate, PerformedBy, Result, Notes, CreatedAt
                    FROM maintenance
                    WHERE EquipmentId = $equipmentId
                    ORDER BY CreatedAt DESC
                    LIMIT 1", connection);
                // Bound by name.
                command.Parameters.AddWithValue("$equipmentId", equipmentId);
                using var reader = command.ExecuteReader();
                // False means there are no records yet for this equipment.
                if (reader.Read())
                {
                    // Maps the same columns as GetMaintenanceHistory, without the joined names.
                    return new Models.Maintenance
                    {
                        Id = reader.GetInt32(0),
                        EquipmentId = reader.GetInt32(1),
                        MaintenanceType = reader.GetString(2),
                        LastMaintenanceDate = reader.IsDBNull(3) ? null : reader.GetString(3),
                        NextMaintenanceDate = reader.IsDBNull(4) ? null : reader.GetString(4),
                        PerformedBy = reader.IsDBNull(5) ? null : reader.GetInt32(5),
                        Result = reader.IsDBNull(6) ? null : reader.GetString(6),
                        Notes = reader.IsDBNull(7) ? null : reader.GetString(7),
                        CreatedAt = DateTime.TryParse(reader.GetString(8), out var d) ? d : DateTime.Now
                    };
                }
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка загрузки последнего ТО", ex);
                // An error looks the same as "no records" to the caller.
                return null;
            }
            // Reached when the query found no row.
            return null;
        }
        
        /// <summary>
        /// Inserts a plan and returns its new Id. IsActive is stored as the inverse of IsCompleted,
        /// so a completed plan is saved as 0. A LastPerformed of DateTime.MinValue is stored as
        /// NULL, while NextDue is always written as a date.
        /// </summary>
        public int SaveMaintenanceSchedule(int equipmentId, ViewModels.MaintenancePlanItem plan)
        {
            // Failures are logged and rethrown.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // The command holds two statements. The INSERT produces no rows, so ExecuteScalar
                // returns the first column of the SELECT that follows it, which is the rowid the
                // insert just created on this connection.
                using var command = new SqliteCommand(@"
                    INSERT INTO maintenance_schedule 
                    (EquipmentId, MaintenanceType, Name, ScheduleType, ScheduleValue, 
                     IntervalDays, LastPerformedDate, NextDueDate, IsActive)
                    VALUES ($equipmentId, $type, $name, $scheduleType, $scheduleValue, 
                            $intervalDays, $lastDate, $nextDate, $isActive);
                    SELECT last_insert_rowid();", connection);
                command.Parameters.AddWithValue("$equipmentId", equipmentId);
                command.Parameters.AddWithValue("$type", plan.Type);
                command.Parameters.AddWithValue("$name", plan.Name);
                command.Parameters.AddWithValue("$scheduleType", plan.ScheduleType);
                command.Parameters.AddWithValue("$scheduleValue", plan.ScheduleValue);
                command.Parameters.AddWithValue("$intervalDays", plan.IntervalDays);
                // DateTime.MinValue is the "never performed" value, and LoadMaintenancePlans turns
                // NULL back into it.
                command.Parameters.AddWithValue("$lastDate", plan.LastPerformed == DateTime.MinValue ? (object)System.DBNull.Value : plan.LastPerformed.ToString("yyyy-MM-dd"));
                // NextDue is written without a MinValue check, so a MinValue date is stored as
                // year 0001. LoadMaintenancePlans reads it back as MinValue and computes a new due
                // date.
                command.Parameters.AddWithValue("$nextDate", plan.NextDue.ToString("yyyy-MM-dd"));
                // For example, IsCompleted true stores 0, and that plan is then left out of
                // GetAllUpcomingMaintenance, which requires IsActive = 1.
                command.Parameters.AddWithValue("$isActive", plan.IsCompleted ? 0 : 1);
                // The rowid comes back as a 64-bit integer and is converted to int.
                return System.Convert.ToInt32(command.ExecuteScalar());
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка сохранения расписания ТО", ex);
                // Rethrown after logging.
                throw;
            }
        }
        
        /// <summary>
        /// Loads an equipment's plans ordered by NextDueDate as text, which is chronological
        /// because Save and Update write yyyy-MM-dd. Dates are read with ParseDateOrNull, and
        /// IsCompleted is true when IsActive is 0.
        /// </summary>
        public List<ViewModels.MaintenancePlanItem> LoadMaintenancePlans(int equipmentId)
        {
            var plans = new List<ViewModels.MaintenancePlanItem>();
            // Failures are logged and rethrown.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // The sort happens in SQL on the stored text, before any due date is computed
                // below, so plans whose date is recomputed keep the position of their stored
                // value.
                using var command = new SqliteCommand(@"
                    SELECT Id, MaintenanceType, Name, ScheduleType, ScheduleValue, IntervalDays, 
                           LastPerformedDate, NextDueDate, IsActive
                    FROM maintenance_schedule
                    WHERE EquipmentId = $equipmentId
                    ORDER BY NextDueDate", connection);
                // Bound by name.
                command.Parameters.AddWithValue("$equipmentId", equipmentId);
                using var reader = command.ExecuteReader();
                // One plan object per row.
                while (reader.Read())
                {
                    // The mapping is the inverse of the parameters in SaveMaintenanceSchedule and
                    // UpdateMaintenanceSchedule.
                    var plan = new ViewModels.MaintenancePlanItem
                    {
                        Id = reader.GetInt32(0),
                        Type = reader.GetString(1),
                        Name = reader.GetString(2),
                        ScheduleType = reader.GetString(3),
                        ScheduleValue = reader.GetString(4),
                        IntervalDays = reader.GetInt32(5),
                        LastPerformed = ParseDateOrNull(reader.IsDBNull(6) ? null : reader.GetString(6)) ?? DateTime.MinValue,
                        NextDue = ParseDateOrNull(reader.IsDBNull(7) ? null : reader.GetString(7)) ?? DateTime.MinValue,
                        IsCompleted = reader.GetInt32(8) == 0
                    };
                    // Missing or unreadable dates load as DateTime.MinValue, the same "never"
                    // value SaveMaintenanceSchedule writes as NULL; a plan without a next date
                    // gets one computed from its interval.
                    if (plan.NextDue == DateTime.MinValue)
                        plan.NextDue = plan.CalculateNextDate();
                    // The plan is added after any due-date fill-in, but that computed date is not
                    // written back to the table here.
                    plans.Add(plan);
                }
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка загрузки планов ТО", ex);
                // Rethrown after logging.
                throw;
            }
            // Returned in stored due-date order.
            return plans;
        }
        
        /// <summary>
        /// Records that a plan was carried out: it writes both dates as yyyy-MM-dd and sets
        /// IsActive to 1. That means a plan marked completed becomes active again; for example,
        /// after this call LoadMaintenancePlans reports IsCompleted false for it.
        /// </summary>
        public void UpdateMaintenanceCompletion(int planId, DateTime lastPerformed, DateTime nextDue)
        {
            // Failures are logged and rethrown.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // Only the dates and the active flag change; type, name and schedule stay as they
                // are.
                using var command = new SqliteCommand(@"
                    UPDATE maintenance_schedule 
                    SET LastPerformedDate = $lastDate, NextDueDate = $nextDate, IsActive = 1
                    WHERE Id = $id", connection);
                command.Parameters.AddWithValue("$id", planId);
                command.Parameters.AddWithValue("$lastDate", lastPerformed.ToString("yyyy-MM-dd"));
                command.Parameters.AddWithValue("$nextDate", nextDue.ToString("yyyy-MM-dd"));
                // An unknown planId changes nothing and raises no error.
                command.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка обновления выполнения ТО", ex);
                // Rethrown after logging.
                throw;
            }
        }
        
        /// <summary>
        /// Lists active plans, on equipment not marked 'Списано', whose due date falls from today's
        /// UTC date through daysAhead days later, both ends included. With the default of 14, a
        /// plan due today or in exactly 14 days is listed, while an overdue plan (a date before
        /// today) is not. A due date that date() cannot read gives NULL and is never listed.
        /// </summary>
        public List<Models.UpcomingMaintenanceInfo> GetAllUpcomingMaintenance(int daysAhead = 14)
        {
            var result = new List<Models.UpcomingMaintenanceInfo>();
            // Failures are logged and rethrown.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // The '+' || $daysAhead || ' days' expression builds the date modifier from the
                // bound number, so no value is pasted into the SQL text.
                using var command = new SqliteCommand(@"
                    SELECT e.Id, e.Name, ms.MaintenanceType, ms.NextDueDate
                    FROM maintenance_schedule ms
                    JOIN equipment e ON ms.EquipmentId = e.Id
                    WHERE date(ms.NextDueDate) BETWEEN date('now') AND date('now', '+' || $daysAhead || ' days')
                      AND ms.IsActive = 1
                      AND e.Status != 'Списано'
                    ORDER BY ms.NextDueDate", connection);
                // Bound as a number and turned into text inside SQL.
                command.Parameters.AddWithValue("$daysAhead", daysAhead);
                using var reader = command.ExecuteReader();
                // One entry per matching plan, so equipment with two due plans appears twice.
                while (reader.Read())
                {
                    // NextDueDate is passed on as the stored text, not parsed.
                    result.Add(new Models.UpcomingMaintenanceInfo
                    {
                        EquipmentId = reader.GetInt32(0),
                        EquipmentName = reader.GetString(1),
                        MaintenanceType = reader.GetString(2),
                        NextDueDate = reader.GetString(3)
                    });
                }
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка загрузки предстоящего ТО", ex);
                // Rethrown after logging.
                throw;
            }
            // Soonest due first.
            return result;
        }

        /// <summary>
        /// Overwrites every column of the plan with the same conversions as
        /// SaveMaintenanceSchedule: MinValue LastPerformed becomes NULL, and IsActive is the
        /// inverse of IsCompleted. EquipmentId is not changed, so a plan stays with its equipment.
        /// </summary>
        public void UpdateMaintenanceSchedule(int planId, ViewModels.MaintenancePlanItem plan)
        {
            // Failures are logged and rethrown.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // An unknown planId updates no row and raises no error.
                using var command = new SqliteCommand(@"
                    UPDATE maintenance_schedule 
                    SET MaintenanceType = $type, Name = $name,
                        ScheduleType = $scheduleType, ScheduleValue = $scheduleValue, 
                        IntervalDays = $intervalDays,
                        LastPerformedDate = $lastDate, NextDueDate = $nextDate,
                        IsActive = $isActive
                    WHERE Id = $id", connection);
                command.Parameters.AddWithValue("$id", planId);
                command.Parameters.AddWithValue("$type", plan.Type);
                command.Parameters.AddWithValue("$name", plan.Name);
                command.Parameters.AddWithValue("$scheduleType", plan.ScheduleType);
                command.Parameters.AddWithValue("$scheduleValue", plan.ScheduleValue);
                command.Parameters.AddWithValue("$intervalDays", plan.IntervalDays);
                // Same "never" handling as SaveMaintenanceSchedule.
                command.Parameters.AddWithValue("$lastDate", plan.LastPerformed == DateTime.MinValue ? (object)System.DBNull.Value : plan.LastPerformed.ToString("yyyy-MM-dd"));
                command.Parameters.AddWithValue("$nextDate", plan.NextDue.ToString("yyyy-MM-dd"));
                // A completed plan is written as inactive and drops out of
                // GetAllUpcomingMaintenance.
                command.Parameters.AddWithValue("$isActive", plan.IsCompleted ? 0 : 1);
                // The number of changed rows is not checked.
                command.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка обновления расписания ТО", ex);
                // Rethrown after logging.
                throw;
            }
        }

        /// <summary>
        /// Deletes one plan; nothing references maintenance_schedule, so no other rows are removed.
        /// </summary>
        public void DeleteMaintenanceSchedule(int planId)
        {
            // Failures are logged and rethrown.
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                // Maintenance history rows are separate and are not touched.
                using var command = new SqliteCommand("DELETE FROM maintenance_schedule WHERE Id = $id", connection);
                command.Parameters.AddWithValue("$id", planId);
                // An unknown planId deletes nothing.
                command.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
                Services.Logger.Error("Ошибка удаления расписания ТО", ex);
                // Rethrown after logging.
                throw;
            }
        }
        
        // Поиск инвентарных номеров, начинающихся с частичной строки (без учёта регистра)
        public List<string> FindInventoryNumbers(string partial)
        {
            // A blank or null prefix returns an empty list without touching the database.
            // Otherwise every tool, scrapped ones included, is loaded through GetAllTools and
            // filtered in memory, so the results keep GetAllTools' name-then-model order, and any
            // error from GetAllTools is rethrown here.
            if (string.IsNullOrWhiteSpace(partial)) return new List<string>();
            // For example, the prefix "ab" matches "AB123" and "abc9", because the comparison
            // ignores case.
            return GetAllTools()
                .Where(t => t.InventoryNumber.StartsWith(partial, StringComparison.OrdinalIgnoreCase))
                .Select(t => t.InventoryNumber)
                .ToList();
        }

        /// <summary>
        /// Picks random eight-digit numbers until one is not used by any tool, checking at most 100
        /// times. Each check opens its own connection, and the number is not reserved, so a save
        /// made between this call and AddTool can still hit the UNIQUE constraint there. Equipment
        /// numbers are not checked.
        /// </summary>
        public string GenerateUniqueInventoryNumber(string? partialNumber = null)
        {
            // Assigned inside the loop before the test, so it always has a value when the method
            // returns.
            string newNumber;
            // Counts tries, including the first, so the limit check throws on what would be the
            // 101st.
            int attempts = 0;
            do
            {
                // A failed uniqueness check reads as a duplicate, so a broken database would
                // otherwise keep this loop going forever.
                if (++attempts > 100)
                    throw new System.InvalidOperationException("Не удалось подобрать свободный инвентарный номер");
                // Случайный восьмизначный номер
                int number = System.Random.Shared.Next(10000000, 99999999);
                // Next's upper bound is exclusive, so the number lies from 10000000 to 99999998
                // and its text is always eight digits long.
                newNumber = number.ToString();
            }
            while (!IsInventoryNumberUnique(newNumber));
            // Returned only after IsInventoryNumberUnique reported a count of 0 for it.
            return newNumber;
        }
    }
}
