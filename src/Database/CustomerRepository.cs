/*
 * Stores customers, their debts and the payments against those debts in an SQLite database, and
 * reads them back with computed totals. Database work goes through Open, which hands out a new
 * connection that the caller disposes. Multi-step deletes and payment recording run in one
 * transaction that is rolled back and rethrown on any failure. Money is written as invariant
 * strings by SqlDecimal and dates as fixed-format text by SqlDate, then read back through
 * ParseDecimal and ParseDate. GetDebt and GetDebts share one query shape that ReadDebt maps, and
 * the methods that change or remove data check balances through them before writing.
 */
using Microsoft.Data.Sqlite;
using AlnoNor.Models;
using AlnoNor.Services;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace AlnoNor.Database;

/// <summary>
/// The class holds no fields, so instances keep no state between calls and each method reads
/// current database contents.
/// </summary>
public sealed class CustomerRepository
{
    public CustomerRepository()
    {
        _ = new ShopRepository();
    }

    /// <summary>
    /// Returns non-archived customers, filtered by search, with their open-debt count and total
    /// filled in.
    /// </summary>
    public List<Customer> GetCustomers(string? search)
    {
        var customers = new List<Customer>();
        using var connection = Open();
        using var command = connection.CreateCommand();
        // When the trimmed search is empty, $search='' is true and every non-archived row passes;
        // otherwise Name or Phone must contain the text. Names sort case-insensitively.
        command.CommandText = "SELECT Id, Name, Phone, Note, CreatedAt FROM Customers WHERE IsArchived=0 AND ($search='' OR Name LIKE $like OR Phone LIKE $like) ORDER BY Name COLLATE NOCASE";
        command.Parameters.AddWithValue("$search", (search ?? string.Empty).Trim());
        // The pattern wraps the trimmed search in wildcards: a search of " 555 " becomes $search
        // "555" and $like "%555%".
        command.Parameters.AddWithValue("$like", "%" + (search ?? string.Empty).Trim() + "%");
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            customers.Add(new Customer
            {
                Id = Convert.ToInt64(reader.GetValue(0), CultureInfo.InvariantCulture),
                Name = Convert.ToString(reader.GetValue(1), CultureInfo.InvariantCulture) ?? string.Empty,
                Phone = reader.IsDBNull(2) ? string.Empty : Convert.ToString(reader.GetValue(2), CultureInfo.InvariantCulture) ?? string.Empty,
                Note = reader.IsDBNull(3) ? string.Empty : Convert.ToString(reader.GetValue(3), CultureInfo.InvariantCulture) ?? string.Empty,
                CreatedAt = ParseDate(reader.GetValue(4))
            });
        }

        // Each customer triggers its own GetDebts call, which opens its own connection and query,
        // so cost grows with the number of customers listed.
        foreach (var customer in customers)
        {
            // GetDebts with includePaid false keeps only debts whose Balance is above zero, so
            // both the count and the sum cover open debts only.
            var debts = GetDebts(customer.Id, includePaid: false);
            customer.OpenDebtsCount = debts.Count;
            foreach (var debt in debts)
            {
                customer.OpenDebt += debt.Balance;
            }
        }
        return customers;
    }

    /// <summary>
    /// Inserts when Id is 0 and updates otherwise; either way the customer's Id is set from the
    /// command's scalar result and the same object is returned.
    /// </summary>
    public Customer SaveCustomer(Customer customer)
    {
        if (customer == null) throw new ArgumentNullException(nameof(customer));
        // An empty or whitespace-only name is rejected before any connection is opened.
        if (string.IsNullOrWhiteSpace(customer.Name)) throw new InvalidOperationException("Введите имя клиента.");

        using var connection = Open();
        using var command = connection.CreateCommand();
        if (customer.Id == 0)
        {
            // The scalar result is the new row id from last_insert_rowid(); new customers start
            // unarchived with the current local time as CreatedAt.
            command.CommandText = "INSERT INTO Customers (Name, Phone, Note, CreatedAt, IsArchived, LegacyId) VALUES ($name, $phone, $note, $date, 0, NULL); SELECT last_insert_rowid();";
            command.Parameters.AddWithValue("$date", SqlDate(DateTime.Now));
        }
        else
        {
            // SELECT $id echoes the given id back, so ExecuteScalar yields it even if no row
            // matched. CreatedAt is not touched on update.
            command.CommandText = "UPDATE Customers SET Name=$name, Phone=$phone, Note=$note WHERE Id=$id; SELECT $id;";
            command.Parameters.AddWithValue("$id", customer.Id);
        }
        command.Parameters.AddWithValue("$name", customer.Name.Trim());
        command.Parameters.AddWithValue("$phone", (customer.Phone ?? string.Empty).Trim());
        command.Parameters.AddWithValue("$note", (customer.Note ?? string.Empty).Trim());
        customer.Id = Convert.ToInt64(command.ExecuteScalar(), CultureInfo.InvariantCulture);
        return customer;
    }

    /// <summary>
    /// Archiving is refused while any open debt has a positive balance. Archived customers drop out
    /// of GetCustomers and GetSummary.
    /// </summary>
    public void ArchiveCustomer(long customerId)
    {
        var openDebts = GetDebts(customerId, includePaid: false);
        foreach (var debt in openDebts)
        {
            if (debt.Balance > 0M) throw new InvalidOperationException("Сначала погасите открытые долги клиента.");
        }

        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "UPDATE Customers SET IsArchived=1 WHERE Id=$id";
        command.Parameters.AddWithValue("$id", customerId);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Removes the customer together with all their debts and payments, but only when no open debt
    /// has a positive balance.
    /// </summary>
    public void DeleteCustomer(long customerId)
    {
        var debts = GetDebts(customerId, includePaid: false);
        foreach (var debt in debts)
        {
            if (debt.Balance > 0M) throw new InvalidOperationException("Нельзя удалить клиента с действующим долгом.");
        }

        using var connection = Open();
        using var transaction = connection.BeginTransaction();
        try
        {
            // Payments go first because they are found through a subquery on CustomerDebts; once
            // the debts were gone, that subquery would match nothing and their payments would stay
            // behind.
            using (var paymentsCommand = connection.CreateCommand())
            {
                paymentsCommand.Transaction = transaction;
                paymentsCommand.CommandText = "DELETE FROM DebtPayments WHERE DebtId IN (SELECT Id FROM CustomerDebts WHERE CustomerId=$id)";
                paymentsCommand.Parameters.AddWithValue("$id", customerId);
                paymentsCommand.ExecuteNonQuery();
            }

            using (var debtsCommand = connection.CreateCommand())
            {
                debtsCommand.Transaction = transaction;
                debtsCommand.CommandText = "DELETE FROM CustomerDebts WHERE CustomerId=$id";
                debtsCommand.Parameters.AddWithValue("$id", customerId);
                debtsCommand.ExecuteNonQuery();
            }

            using (var customerCommand = connection.CreateCommand())
            {
                customerCommand.Transaction = transaction;
                customerCommand.CommandText = "DELETE FROM Customers WHERE Id=$id";
                customerCommand.Parameters.AddWithValue("$id", customerId);
                customerCommand.ExecuteNonQuery();
            }

            transaction.Commit();
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Creates a debt for an existing customer and returns it as re-read by GetDebt, so the
    /// returned object carries the computed payment columns.
    /// </summary>
    public CustomerDebt AddDebt(long customerId, string description, decimal amount, string note, DateTime createdAt)
    {
        if (customerId <= 0) throw new InvalidOperationException("Выберите клиента.");
        if (string.IsNullOrWhiteSpace(description)) throw new InvalidOperationException("Введите описание долга.");
        if (amount <= 0M) throw new InvalidOperationException("Сумма долга должна быть больше нуля.");

        using var connection = Open();
        using var command = connection.CreateCommand();
        // Имя клиента сохраняется как снимок: переименование карточки не меняет историю старых документов.
        command.CommandText = "INSERT INTO CustomerDebts (CustomerId, CustomerName, Description, Amount, CreatedAt, PaidAt, Note, LegacyId) SELECT Id, Name, $description, $amount, $date, NULL, $note, NULL FROM Customers WHERE Id=$customer; SELECT last_insert_rowid();";
        command.Parameters.AddWithValue("$customer", customerId);
        command.Parameters.AddWithValue("$description", description.Trim());
        command.Parameters.AddWithValue("$amount", SqlDecimal(amount));
        command.Parameters.AddWithValue("$date", SqlDate(createdAt));
        command.Parameters.AddWithValue("$note", (note ?? string.Empty).Trim());
        var debtId = Convert.ToInt64(command.ExecuteScalar(), CultureInfo.InvariantCulture);
        if (debtId <= 0) throw new InvalidOperationException("Клиент не найден.");
        return GetDebt(debtId)!;
    }

    /// <summary>
    /// Records one payment against a debt and closes the debt when the payment covers what is left.
    /// </summary>
    public void AddPayment(long debtId, decimal amount, string? paymentMethod, string note, DateTime paidAt)
    {
        var debt = GetDebt(debtId) ?? throw new InvalidOperationException("Долг не найден.");
        if (amount <= 0M) throw new InvalidOperationException("Сумма платежа должна быть больше нуля.");
        // Overpayment is rejected here, so the debt's balance can never be pushed below zero by
        // this method.
        if (amount > debt.Balance) throw new InvalidOperationException("Платёж больше остатка долга.");
        // Method is normalised to one of two values: "card" or "CARD" becomes "Card", while null,
        // empty or any other text such as "Transfer" becomes "Cash".
        var method = string.Equals(paymentMethod, "Card", StringComparison.OrdinalIgnoreCase) ? "Card" : "Cash";

        using var connection = Open();
        using var transaction = connection.BeginTransaction();
        try
        {
            using (var paymentCommand = connection.CreateCommand())
            {
                paymentCommand.Transaction = transaction;
                paymentCommand.CommandText = "INSERT INTO DebtPayments (DebtId, Amount, PaidAt, PaymentMethod, Note, LegacyDebtId) VALUES ($debt, $amount, $date, $method, $note, NULL)";
                paymentCommand.Parameters.AddWithValue("$debt", debtId);
                paymentCommand.Parameters.AddWithValue("$amount", SqlDecimal(amount));
                paymentCommand.Parameters.AddWithValue("$date", SqlDate(paidAt));
                paymentCommand.Parameters.AddWithValue("$method", method);
                paymentCommand.Parameters.AddWithValue("$note", (note ?? string.Empty).Trim());
                paymentCommand.ExecuteNonQuery();
            }

            // Since amounts above the balance were rejected earlier, this branch runs only when
            // the payment equals the remaining balance exactly; PaidAt then gets the payment's own
            // date.
            if (amount >= debt.Balance)
            {
                using var closeCommand = connection.CreateCommand();
                closeCommand.Transaction = transaction;
                closeCommand.CommandText = "UPDATE CustomerDebts SET PaidAt=$date WHERE Id=$id";
                closeCommand.Parameters.AddWithValue("$date", SqlDate(paidAt));
                closeCommand.Parameters.AddWithValue("$id", debtId);
                closeCommand.ExecuteNonQuery();
            }
            transaction.Commit();
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Only debts with a positive balance can be cancelled; the row is kept and just flagged with
    /// IsCancelled.
    /// </summary>
    public void CancelDebt(long debtId)
    {
        var debt = GetDebt(debtId) ?? throw new InvalidOperationException("Долг не найден.");
        if (debt.Balance <= 0M) throw new InvalidOperationException("Этот долг уже закрыт.");
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "UPDATE CustomerDebts SET IsCancelled=1 WHERE Id=$id";
        command.Parameters.AddWithValue("$id", debtId);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Deleting is allowed only once Balance is zero or less; payments are removed before their
    /// debt, inside one transaction.
    /// </summary>
    public void DeleteClosedDebt(long debtId)
    {
        var debt = GetDebt(debtId) ?? throw new InvalidOperationException("Долг не найден.");
        if (debt.Balance > 0M) throw new InvalidOperationException("Сначала погасите или отмените долг.");
        using var connection = Open();
        using var transaction = connection.BeginTransaction();
        try
        {
            using (var paymentsCommand = connection.CreateCommand())
            {
                paymentsCommand.Transaction = transaction;
                paymentsCommand.CommandText = "DELETE FROM DebtPayments WHERE DebtId=$id";
                paymentsCommand.Parameters.AddWithValue("$id", debtId);
                paymentsCommand.ExecuteNonQuery();
            }
            using (var debtCommand = connection.CreateCommand())
            {
                debtCommand.Transaction = transaction;
                debtCommand.CommandText = "DELETE FROM CustomerDebts WHERE Id=$id";
                debtCommand.Parameters.AddWithValue("$id", debtId);
                debtCommand.ExecuteNonQuery();
            }
            transaction.Commit();
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Loads every debt of the customer, newest first, and filters in memory: includePaid true
    /// returns all of them, false keeps those with Balance above zero.
    /// </summary>
    public List<CustomerDebt> GetDebts(long customerId, bool includePaid)
    {
        var debts = new List<CustomerDebt>();
        using var connection = Open();
        using var command = connection.CreateCommand();
        // Columns 9 to 11 are computed per debt: the payment total (0 when there are no payments),
        // the method of the latest payment ('' when none) and its date (NULL when none). Latest
        // means highest PaidAt, with Id breaking ties; PaidAt text written by SqlDate sorts in
        // time order.
        command.CommandText = "SELECT d.Id, d.CustomerId, d.CustomerName, d.Description, d.Amount, d.CreatedAt, d.PaidAt, d.Note, d.IsCancelled, COALESCE((SELECT SUM(CAST(p.Amount AS REAL)) FROM DebtPayments p WHERE p.DebtId=d.Id),0), COALESCE((SELECT p.PaymentMethod FROM DebtPayments p WHERE p.DebtId=d.Id ORDER BY p.PaidAt DESC,p.Id DESC LIMIT 1),''), (SELECT p.PaidAt FROM DebtPayments p WHERE p.DebtId=d.Id ORDER BY p.PaidAt DESC,p.Id DESC LIMIT 1) FROM CustomerDebts d WHERE d.CustomerId=$customer ORDER BY d.CreatedAt DESC, d.Id DESC";
        command.Parameters.AddWithValue("$customer", customerId);
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            var debt = ReadDebt(reader);
            if (includePaid || debt.Balance > 0M) debts.Add(debt);
        }
        return debts;
    }

    /// <summary>
    /// Same columns as GetDebts but for one debt id; returns null when no such row exists.
    /// </summary>
    public CustomerDebt? GetDebt(long debtId)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT d.Id, d.CustomerId, d.CustomerName, d.Description, d.Amount, d.CreatedAt, d.PaidAt, d.Note, d.IsCancelled, COALESCE((SELECT SUM(CAST(p.Amount AS REAL)) FROM DebtPayments p WHERE p.DebtId=d.Id),0), COALESCE((SELECT p.PaymentMethod FROM DebtPayments p WHERE p.DebtId=d.Id ORDER BY p.PaidAt DESC,p.Id DESC LIMIT 1),''), (SELECT p.PaidAt FROM DebtPayments p WHERE p.DebtId=d.Id ORDER BY p.PaidAt DESC,p.Id DESC LIMIT 1) FROM CustomerDebts d WHERE d.Id=$id";
        command.Parameters.AddWithValue("$id", debtId);
        using var reader = command.ExecuteReader();
        return reader.Read() ? ReadDebt(reader) : null;
    }

    /// <summary>
    /// Lists a debt's payments newest first, using the same PaidAt-then-Id order as the
    /// latest-payment columns in the debt query.
    /// </summary>
    public List<DebtPayment> GetPayments(long debtId)
    {
        var payments = new List<DebtPayment>();
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT Id, DebtId, Amount, PaidAt, PaymentMethod, Note FROM DebtPayments WHERE DebtId=$id ORDER BY PaidAt DESC, Id DESC";
        command.Parameters.AddWithValue("$id", debtId);
        using var reader = command.ExecuteReader();
        while (reader.Read())
            payments.Add(new DebtPayment
            {
                Id = Convert.ToInt64(reader.GetValue(0), CultureInfo.InvariantCulture),
                DebtId = Convert.ToInt64(reader.GetValue(1), CultureInfo.InvariantCulture),
                Amount = ParseDecimal(reader.GetValue(2)),
                PaidAt = ParseDate(reader.GetValue(3)),
                PaymentMethod = reader.IsDBNull(4) ? "Cash" : Convert.ToString(reader.GetValue(4), CultureInfo.InvariantCulture) ?? "Cash",
                Note = reader.IsDBNull(5) ? string.Empty : Convert.ToString(reader.GetValue(5), CultureInfo.InvariantCulture) ?? string.Empty
            });
        return payments;
    }

    /// <summary>
    /// Totals come from GetCustomers(null), so archived customers and fully paid debts are left out
    /// of all three figures.
    /// </summary>
    public CustomerSummary GetSummary()
    {
        var summary = new CustomerSummary();
        var customers = GetCustomers(null);
        summary.CustomersCount = customers.Count;
        foreach (var customer in customers)
        {
            summary.OpenDebtsCount += customer.OpenDebtsCount;
            summary.TotalOpenDebt += customer.OpenDebt;
        }
        return summary;
    }

    /// <summary>
    /// Maps the twelve columns of the shared debt query by position, so the SELECT text in GetDebts
    /// and GetDebt must keep this column order.
    /// </summary>
    private static CustomerDebt ReadDebt(SqliteDataReader reader)
    {
        return new CustomerDebt
        {
            Id = Convert.ToInt64(reader.GetValue(0), CultureInfo.InvariantCulture),
            CustomerId = reader.IsDBNull(1) ? 0L : Convert.ToInt64(reader.GetValue(1), CultureInfo.InvariantCulture),
            CustomerName = reader.IsDBNull(2) ? string.Empty : Convert.ToString(reader.GetValue(2), CultureInfo.InvariantCulture) ?? string.Empty,
            Description = Convert.ToString(reader.GetValue(3), CultureInfo.InvariantCulture) ?? string.Empty,
            Amount = ParseDecimal(reader.GetValue(4)),
            CreatedAt = ParseDate(reader.GetValue(5)),
            PaidAt = reader.IsDBNull(6) ? null : ParseDate(reader.GetValue(6)),
            Note = reader.IsDBNull(7) ? string.Empty : Convert.ToString(reader.GetValue(7), CultureInfo.InvariantCulture) ?? string.Empty,
            IsCancelled = !reader.IsDBNull(8) && Convert.ToInt32(reader.GetValue(8), CultureInfo.InvariantCulture) != 0,
            PaidAmount = reader.GetValue(9) is double paidSum ? Convert.ToDecimal(paidSum) : ParseDecimal(reader.GetValue(9)),
            LastPaymentMethod = reader.IsDBNull(10) ? string.Empty : Convert.ToString(reader.GetValue(10), CultureInfo.InvariantCulture) ?? string.Empty,
            LastPaymentAt = reader.IsDBNull(11) ? null : ParseDate(reader.GetValue(11))
        };
    }

    /// <summary>
    /// Every call opens its own connection, and callers dispose it. Mode=ReadWriteCreate creates
    /// the database file if it is absent. Pooling=False keeps each connection fresh, so AddDebt's
    /// last_insert_rowid() is never an earlier use's.
    /// </summary>
    private static SqliteConnection Open()
    {
        var connection = new SqliteConnection($"Data Source={DataStorageService.DatabasePath};Mode=ReadWriteCreate;Cache=Shared;Pooling=False");
        connection.Open();
        using (var command = connection.CreateCommand())
        {
            // busy_timeout makes SQLite wait up to 5000 ms for a lock held by another connection
            // before failing the statement as busy.
            command.CommandText = "PRAGMA busy_timeout=5000;";
            command.ExecuteNonQuery();
        }
        return connection;
    }

    /// <summary>
    /// Reads a stored amount, returning 0 for null, DBNull or text that neither attempt can parse.
    /// </summary>
    private static decimal ParseDecimal(object? value)
    {
        if (value == null || value == DBNull.Value) return 0M;
        var raw = Convert.ToString(value, CultureInfo.InvariantCulture);
        // Thousands separators are disallowed for the invariant attempt so "1,5" is not read as
        // 15; it fails here and falls through to the current culture, where a comma-decimal
        // culture reads it as 1.5.
        if (decimal.TryParse(raw, NumberStyles.Any & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var invariant)) return invariant;
        if (decimal.TryParse(raw, NumberStyles.Any, CultureInfo.CurrentCulture, out var localized)) return localized;
        return 0M;
    }

    /// <summary>
    /// Null and DBNull both become an empty string here, which fails both parses and yields
    /// DateTime.MinValue.
    /// </summary>
    private static DateTime ParseDate(object? value)
    {
        var raw = Convert.ToString(value, CultureInfo.InvariantCulture);
        // The invariant attempt reads the text that SqlDate writes; the parameterless TryParse
        // that follows uses the current culture for other layouts.
        if (DateTime.TryParse(raw, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var invariant)) return invariant;
        if (DateTime.TryParse(raw, out var local)) return local;
        return DateTime.MinValue;
    }

    private static string SqlDecimal(decimal value) => value.ToString(CultureInfo.InvariantCulture);
    /// <summary>
    /// The fixed width with seven fractional digits keeps full DateTime precision and makes text
    /// comparison in SQL ORDER BY agree with time order.
    /// </summary>
    private static string SqlDate(DateTime value) => value.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture);
}
