/*
 * Keeps cash-register shifts and the cash deposits and withdrawals made during them in SQLite, and
 * builds per-shift totals from sale receipts and returns. Every method opens its own short-lived
 * connection through Open, so no connection state is shared between calls. The methods that change
 * a shift first check that GetOpenShift returns that same id, and their UPDATE statements also
 * filter on Status='Open'. GetSnapshot combines three queries: receipts and returns whose dates
 * fall inside the shift's time window, and movements linked by ShiftId. Amounts and dates are
 * stored as invariant-culture text and parsed back by ParseDecimal and ParseDate.
 */
using System.Globalization;
using Microsoft.Data.Sqlite;
using AlnoNor.Models;
using AlnoNor.Services;

namespace AlnoNor.Database;

public sealed class ShiftRepository
{
    /// <summary>
    /// Order matters: storage must be ready before any connection opens, and a ShopRepository is
    /// constructed and discarded before this class creates or extends its own tables.
    /// </summary>
    public ShiftRepository()
    {
        DataStorageService.EnsureReady();
        _ = new ShopRepository();
        InitializeDatabase();
    }

    /// <summary>
    /// Takes the open row with the highest Id, or null when none is open; the partial unique index
    /// allows at most one such row anyway.
    /// </summary>
    public CashShift? GetOpenShift()
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT Id, OpenedAt, ClosedAt, OpeningCash, ClosingCash, Note, Status, SellerFirstName, SellerLastName FROM CashShifts WHERE Status='Open' ORDER BY Id DESC LIMIT 1";
        using var reader = command.ExecuteReader();
        return reader.Read() ? ReadShift(reader) : null;
    }

    /// <summary>
    /// Validation runs before any write, and opening is refused while another shift is open. The
    /// unique index on open rows also rejects a second 'Open' row at the database level. A null
    /// note is stored as an empty string, and the returned shift is re-read from the table.
    /// </summary>
    public CashShift OpenShift(decimal openingCash, string? note, DateTime openedAt, string? sellerFirstName, string? sellerLastName)
    {
        if (openingCash < 0)
            throw new InvalidOperationException("Начальная сумма не может быть отрицательной.");
        if (string.IsNullOrWhiteSpace(sellerFirstName))
            throw new InvalidOperationException("Введите имя продавца.");
        if (string.IsNullOrWhiteSpace(sellerLastName))
            throw new InvalidOperationException("Введите фамилию продавца.");
        if (GetOpenShift() is not null)
            throw new InvalidOperationException("Кассовая смена уже открыта.");

        using var connection = Open();
        using var command = connection.CreateCommand();
        // The trailing SELECT in the same command supplies the new row id that ExecuteScalar
        // returns.
        command.CommandText = "INSERT INTO CashShifts (OpenedAt, OpeningCash, Note, Status, SellerFirstName, SellerLastName) VALUES ($date, $cash, $note, 'Open', $firstName, $lastName); SELECT last_insert_rowid();";
        command.Parameters.AddWithValue("$date", SqlDate(openedAt));
        command.Parameters.AddWithValue("$cash", SqlDecimal(openingCash));
        command.Parameters.AddWithValue("$note", (note ?? string.Empty).Trim());
        command.Parameters.AddWithValue("$firstName", sellerFirstName.Trim());
        command.Parameters.AddWithValue("$lastName", sellerLastName.Trim());
        long id = Convert.ToInt64(command.ExecuteScalar(), CultureInfo.InvariantCulture);
        return GetShift(id)!;
    }

    /// <summary>
    /// Only the currently open shift can be changed. Names are trimmed before storage, and the
    /// Status filter makes the update affect zero rows if the shift closed after the check, which
    /// then throws.
    /// </summary>
    public CashShift AssignSeller(long shiftId, string? sellerFirstName, string? sellerLastName)
    {
        if (string.IsNullOrWhiteSpace(sellerFirstName))
            throw new InvalidOperationException("Введите имя продавца.");
        if (string.IsNullOrWhiteSpace(sellerLastName))
            throw new InvalidOperationException("Введите фамилию продавца.");
        CashShift? shift = GetOpenShift();
        if (shift is null || shift.Id != shiftId)
            throw new InvalidOperationException("Открытая смена не найдена.");

        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "UPDATE CashShifts SET SellerFirstName=$firstName, SellerLastName=$lastName WHERE Id=$id AND Status='Open'";
        command.Parameters.AddWithValue("$firstName", sellerFirstName.Trim());
        command.Parameters.AddWithValue("$lastName", sellerLastName.Trim());
        command.Parameters.AddWithValue("$id", shiftId);
        if (command.ExecuteNonQuery() != 1)
            throw new InvalidOperationException("Не удалось записать продавца смены.");
        return GetShift(shiftId)!;
    }

    /// <summary>
    /// The type must be exactly "Deposit" or "Withdrawal" (case-sensitive) and the amount must be
    /// above zero, so the direction comes only from the type. Movements are accepted only for the
    /// shift that is currently open.
    /// </summary>
    public CashMovement AddMovement(long shiftId, string type, decimal amount, string? note, DateTime createdAt)
    {
        if (amount <= 0)
            throw new InvalidOperationException("Введите сумму больше нуля.");
        if (type != "Deposit" && type != "Withdrawal")
            throw new InvalidOperationException("Неизвестный тип операции.");
        CashShift? shift = GetOpenShift();
        if (shift is null || shift.Id != shiftId)
            throw new InvalidOperationException("Сначала откройте кассовую смену.");

        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "INSERT INTO CashMovements (ShiftId, Type, Amount, Note, CreatedAt) VALUES ($shift, $type, $amount, $note, $date); SELECT last_insert_rowid();";
        command.Parameters.AddWithValue("$shift", shiftId);
        command.Parameters.AddWithValue("$type", type);
        command.Parameters.AddWithValue("$amount", SqlDecimal(amount));
        // A blank note is replaced by a default text chosen by type; otherwise the trimmed note is
        // kept.
        command.Parameters.AddWithValue("$note", string.IsNullOrWhiteSpace(note) ? type == "Deposit" ? "Внесение наличных" : "Изъятие наличных" : note.Trim());
        command.Parameters.AddWithValue("$date", SqlDate(createdAt));
        long id = Convert.ToInt64(command.ExecuteScalar(), CultureInfo.InvariantCulture);
        // Re-reads every movement of the shift and picks out the new id to return the stored
        // values.
        return GetMovements(shiftId).FirstOrDefault(item => item.Id == id)!;
    }

    /// <summary>
    /// A closing amount of zero is allowed; only negative amounts are refused.
    /// </summary>
    public CashShiftSnapshot CloseShift(long shiftId, decimal actualCash, string? note, DateTime closedAt)
    {
        if (actualCash < 0) throw new InvalidOperationException("Фактическая сумма не может быть отрицательной.");
        CashShift? shift = GetOpenShift();
        if (shift is null || shift.Id != shiftId) throw new InvalidOperationException("Открытая смена не найдена.");

        using var connection = Open();
        using var command = connection.CreateCommand();
        // An empty note keeps the existing note. For example, a shift opened with note "morning"
        // and closed with "  " trims to '' and stays "morning"; a non-empty closing note replaces
        // it.
        command.CommandText = "UPDATE CashShifts SET ClosedAt=$date, ClosingCash=$cash, Note=CASE WHEN $note='' THEN Note ELSE $note END, Status='Closed' WHERE Id=$id AND Status='Open'";
        command.Parameters.AddWithValue("$date", SqlDate(closedAt));
        command.Parameters.AddWithValue("$cash", SqlDecimal(actualCash));
        command.Parameters.AddWithValue("$note", (note ?? string.Empty).Trim());
        command.Parameters.AddWithValue("$id", shiftId);
        if (command.ExecuteNonQuery() != 1) throw new InvalidOperationException("Не удалось закрыть смену.");
        // The snapshot is built after ClosedAt is set, so its time window ends at the closing
        // moment.
        return GetSnapshot(GetShift(shiftId)!)!;
    }

    /// <summary>
    /// Newest first; rows with equal CreatedAt text are ordered by Id. A shift with no movements
    /// yields an empty list.
    /// </summary>
    public List<CashMovement> GetMovements(long shiftId)
    {
        var result = new List<CashMovement>();
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT Id, ShiftId, Type, Amount, Note, CreatedAt FROM CashMovements WHERE ShiftId=$shift ORDER BY CreatedAt DESC, Id DESC";
        command.Parameters.AddWithValue("$shift", shiftId);
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            result.Add(new CashMovement
            {
                Id = Convert.ToInt64(reader.GetValue(0), CultureInfo.InvariantCulture),
                ShiftId = Convert.ToInt64(reader.GetValue(1), CultureInfo.InvariantCulture),
                Type = Convert.ToString(reader.GetValue(2), CultureInfo.InvariantCulture) ?? string.Empty,
                Amount = ParseDecimal(reader.GetValue(3)),
                Note = Convert.ToString(reader.GetValue(4), CultureInfo.InvariantCulture) ?? string.Empty,
                CreatedAt = ParseDate(reader.GetValue(5))
            });
        }
        return result;
    }

    /// <summary>
    /// A null shift returns null. Sales and returns are matched by date range, not by shift id, so
    /// a receipt is counted in every shift whose window contains its date.
    /// </summary>
    public CashShiftSnapshot? GetSnapshot(CashShift? shift)
    {
        if (shift is null) return null;
        var result = new CashShiftSnapshot { Shift = shift };
        // An open shift uses the current time as its end, so its totals change between calls.
        DateTime end = shift.ClosedAt ?? DateTime.Now;

        using var connection = Open();
        using (var command = connection.CreateCommand())
        {
            // Both bounds are inclusive and are formatted by SqlDate, then compared as text by
            // SQLite.
            command.CommandText = "SELECT PaymentType, Total FROM SaleReceipts WHERE SaleDate >= $from AND SaleDate <= $to";
            command.Parameters.AddWithValue("$from", SqlDate(shift.OpenedAt));
            command.Parameters.AddWithValue("$to", SqlDate(end));
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                decimal total = ParseDecimal(reader.GetValue(1));

                // Split divides each receipt total into cash and card parts from its payment type
                // text; each receipt adds one to Operations.
                PaymentTypeService.Split(
                    Convert.ToString(reader.GetValue(0), CultureInfo.InvariantCulture) ?? string.Empty,
                    total,
                    out decimal cash,
                    out decimal card);

                result.CashSales += cash;
                result.CardSales += card;
                result.Operations++;
            }
        }

        using (var command = connection.CreateCommand())
        {
            // Returns are subtracted but still count as operations. For example, a 100 cash
            // receipt plus a 30 cash return gives CashSales 70 and Operations 2.
            command.CommandText = "SELECT PaymentType, Amount FROM SaleReturns WHERE ReturnDate >= $from AND ReturnDate <= $to";
            command.Parameters.AddWithValue("$from", SqlDate(shift.OpenedAt));
            command.Parameters.AddWithValue("$to", SqlDate(end));
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                decimal amount = ParseDecimal(reader.GetValue(1));

                PaymentTypeService.Split(
                    Convert.ToString(reader.GetValue(0), CultureInfo.InvariantCulture) ?? string.Empty,
                    amount,
                    out decimal cash,
                    out decimal card);

                result.CashSales -= cash;
                result.CardSales -= card;
                result.Operations++;
            }
        }

        using (var command = connection.CreateCommand())
        {
            // Movements are matched by ShiftId, not by time; any type other than "Deposit" is
            // added to Withdrawals.
            command.CommandText = "SELECT Type, Amount FROM CashMovements WHERE ShiftId=$shift";
            command.Parameters.AddWithValue("$shift", shift.Id);
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                decimal amount = ParseDecimal(reader.GetValue(1));
                if (Convert.ToString(reader.GetValue(0), CultureInfo.InvariantCulture) == "Deposit") result.Deposits += amount;
                else result.Withdrawals += amount;
            }
        }
        return result;
    }

    /// <summary>
    /// The limit is raised to at least 1, so 0 or a negative value returns the single most recently
    /// opened shift.
    /// </summary>
    public List<CashShiftSnapshot> GetHistory(int limit)
    {
        var shifts = new List<CashShift>();
        using (var connection = Open())
        using (var command = connection.CreateCommand())
        {
            command.CommandText = "SELECT Id, OpenedAt, ClosedAt, OpeningCash, ClosingCash, Note, Status, SellerFirstName, SellerLastName FROM CashShifts ORDER BY OpenedAt DESC LIMIT $limit";
            command.Parameters.AddWithValue("$limit", Math.Max(1, limit));
            using var reader = command.ExecuteReader();
            while (reader.Read()) shifts.Add(ReadShift(reader));
        }
        // The shift reader and its connection are closed before this loop, and each GetSnapshot
        // call opens its own connection and runs three queries per shift.
        var result = new List<CashShiftSnapshot>();
        foreach (CashShift shift in shifts) result.Add(GetSnapshot(shift)!);
        return result;
    }

    /// <summary>
    /// Returns null when no row has the id; callers use it right after their own insert or update
    /// and treat the result as non-null.
    /// </summary>
    private CashShift? GetShift(long id)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT Id, OpenedAt, ClosedAt, OpeningCash, ClosingCash, Note, Status, SellerFirstName, SellerLastName FROM CashShifts WHERE Id=$id";
        command.Parameters.AddWithValue("$id", id);
        using var reader = command.ExecuteReader();
        return reader.Read() ? ReadShift(reader) : null;
    }

    private void InitializeDatabase()
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        // IF NOT EXISTS makes this safe to run on every construction. The partial unique index on
        // Status allows only one row with Status 'Open'.
        command.CommandText = @"
CREATE TABLE IF NOT EXISTS CashShifts (Id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, OpenedAt TEXT NOT NULL, ClosedAt TEXT NULL, OpeningCash TEXT NOT NULL, ClosingCash TEXT NULL, Note TEXT NULL, Status TEXT NOT NULL);
CREATE UNIQUE INDEX IF NOT EXISTS IX_CashShifts_OneOpen ON CashShifts(Status) WHERE Status='Open';
CREATE INDEX IF NOT EXISTS IX_CashShifts_OpenedAt ON CashShifts(OpenedAt);
CREATE TABLE IF NOT EXISTS CashMovements (Id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ShiftId INTEGER NOT NULL, Type TEXT NOT NULL, Amount TEXT NOT NULL, Note TEXT NULL, CreatedAt TEXT NOT NULL);
CREATE INDEX IF NOT EXISTS IX_CashMovements_ShiftId ON CashMovements(ShiftId);";
        command.ExecuteNonQuery();
        // The seller columns are added separately so that tables created without them are
        // extended; existing rows get empty names from the default.
        EnsureColumn(connection, "CashShifts", "SellerFirstName", "TEXT NOT NULL DEFAULT ''");
        EnsureColumn(connection, "CashShifts", "SellerLastName", "TEXT NOT NULL DEFAULT ''");
    }

    /// <summary>
    /// The column order must match the SELECT lists in GetOpenShift, GetHistory and GetShift. NULL
    /// dates and amounts become null, and NULL texts become empty strings.
    /// </summary>
    private static CashShift ReadShift(SqliteDataReader reader) => new()
    {
        Id = Convert.ToInt64(reader.GetValue(0), CultureInfo.InvariantCulture),
        OpenedAt = ParseDate(reader.GetValue(1)),
        ClosedAt = reader.IsDBNull(2) ? null : ParseDate(reader.GetValue(2)),
        OpeningCash = ParseDecimal(reader.GetValue(3)),
        ClosingCash = reader.IsDBNull(4) ? null : ParseDecimal(reader.GetValue(4)),
        Note = reader.IsDBNull(5) ? string.Empty : Convert.ToString(reader.GetValue(5), CultureInfo.InvariantCulture) ?? string.Empty,
        Status = Convert.ToString(reader.GetValue(6), CultureInfo.InvariantCulture) ?? string.Empty,
        SellerFirstName = reader.IsDBNull(7) ? string.Empty : Convert.ToString(reader.GetValue(7), CultureInfo.InvariantCulture) ?? string.Empty,
        SellerLastName = reader.IsDBNull(8) ? string.Empty : Convert.ToString(reader.GetValue(8), CultureInfo.InvariantCulture) ?? string.Empty
    };

    private static void EnsureColumn(SqliteConnection connection, string table, string column, string definition)
    {
        bool exists = false;
        using (var command = connection.CreateCommand())
        {
            command.CommandText = "PRAGMA table_info(" + table + ")";
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                if (string.Equals(Convert.ToString(reader.GetValue(1), CultureInfo.InvariantCulture), column, StringComparison.OrdinalIgnoreCase))
                {
                    exists = true;
                    break;
                }
            }
        }

        if (exists)
            return;

        using var alter = connection.CreateCommand();
        alter.CommandText = "ALTER TABLE " + table + " ADD COLUMN " + column + " " + definition;
        alter.ExecuteNonQuery();
    }

    /// <summary>
    /// The caller owns and must dispose the returned connection. busy_timeout makes a locked
    /// database wait up to 5000 ms instead of failing at once, and foreign_keys is set on every
    /// open because SQLite applies it per connection.
    /// </summary>
    private static SqliteConnection Open()
    {
        var connection = new SqliteConnection("Data Source=" + DataStorageService.DatabasePath + ";Mode=ReadWriteCreate;Cache=Shared");
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = "PRAGMA busy_timeout=5000; PRAGMA foreign_keys=ON;";
        command.ExecuteNonQuery();
        return connection;
    }

    /// <summary>
    /// Invariant parsing runs first and disallows thousands separators, so "12.50" reads as 12.50
    /// while "1,5" fails there and is retried with the current culture. Text that neither attempt
    /// accepts, including empty text, yields 0.
    /// </summary>
    private static decimal ParseDecimal(object? value)
    {
        string text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "0";
        if (decimal.TryParse(text, NumberStyles.Any & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out decimal invariant)) return invariant;
        if (decimal.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out decimal current)) return current;
        return 0m;
    }

    /// <summary>
    /// Tries the invariant culture first, treating the value as local time, then the current
    /// culture. Unparsable text yields DateTime.MinValue instead of throwing.
    /// </summary>
    private static DateTime ParseDate(object? value)
    {
        string text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTime invariant)) return invariant;
        if (DateTime.TryParse(text, out DateTime current)) return current;
        return DateTime.MinValue;
    }

    /// <summary>
    /// Invariant formatting always writes '.' as the decimal separator, which ParseDecimal's first
    /// attempt reads back.
    /// </summary>
    private static string SqlDecimal(decimal value) => value.ToString(CultureInfo.InvariantCulture);
    /// <summary>
    /// The fixed-width format with seven fractional digits makes text order match time order for
    /// SQL comparisons and sorting. For example, 9:05 is written as "09:05:00.0000000", and
    /// ParseDate reads it back.
    /// </summary>
    private static string SqlDate(DateTime value) => value.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture);
}
