/*
 * Builds a dashboard snapshot of sales, stock and customer-debt figures from the SQLite shop
 * database. Load is the only public entry point: it works out today, week and month windows from
 * the given time and fills the snapshot through private query helpers. Each helper opens its own
 * connection and disposes it before returning. Dates go in as formatted text parameters, and money
 * results pass through ParseDecimal. Operation count and average check read completed receipts
 * first and fall back to raw Sales rows when that gives zero.
 */
using Microsoft.Data.Sqlite;
using AlnoNor.Models;
using AlnoNor.Services;
using System.Globalization;

namespace AlnoNor.Database;

public sealed class DashboardRepository
{
    public DashboardRepository()
    {
        _ = new ShopRepository();
    }

    public DashboardSnapshot Load(DateTime now)
    {
        var today = now.Date;
        // Shifts DayOfWeek so that Monday is 0 and Sunday is 6; for example, Wednesday (3) gives
        // (3+6)%7 = 2, so the week starts two days earlier.
        var mondayIndex = ((int)today.DayOfWeek + 6) % 7;
        var weekStart = today.AddDays(-mondayIndex);
        var monthStart = new DateTime(today.Year, today.Month, 1);

        // Every window is half-open, from its start up to but not including its end, so today's
        // end is midnight of the next day.
        var snapshot = new DashboardSnapshot
        {
            TodayRevenue = GetRevenue(today, today.AddDays(1)),
            WeekRevenue = GetRevenue(weekStart, weekStart.AddDays(7)),
            MonthRevenue = GetRevenue(monthStart, monthStart.AddMonths(1)),
            TodayOperations = GetOperations(today, today.AddDays(1)),
            AverageCheck = GetAverageCheck(today, today.AddDays(1)),
            MonthReturns = GetReturnCount(monthStart, monthStart.AddMonths(1)),
            ProductsCount = ScalarInt("SELECT COUNT(*) FROM Products"),
            StockUnits = ScalarInt("SELECT COALESCE(SUM(Quantity),0) FROM Products"),
            LowStockCount = ScalarInt($"SELECT COUNT(*) FROM Products WHERE Quantity <= {AppSettingsService.Current.LowStockThreshold.ToString(CultureInfo.InvariantCulture)}"),
            OutOfStockCount = ScalarInt("SELECT COUNT(*) FROM Products WHERE Quantity <= 0")
        };

        var customerSummary = new CustomerRepository().GetSummary();
        snapshot.CustomersCount = customerSummary.CustomersCount;
        snapshot.OpenDebtsCount = customerSummary.OpenDebtsCount;
        snapshot.TotalOpenDebt = customerSummary.TotalOpenDebt;

        // Runs from six days ago down to offset 0, so DailySales holds seven entries, oldest
        // first, with today last.
        for (var offset = 6; offset >= 0; offset--)
        {
            var day = today.AddDays(-offset);
            snapshot.DailySales.Add(new SalesDayMetric
            {
                Date = day,
                Revenue = GetRevenue(day, day.AddDays(1))
            });
        }

        // The window covers today and the 30 days before it, capped at five products.
        snapshot.TopProducts = GetTopProducts(today.AddDays(-30), today.AddDays(1), 5);
        if (snapshot.TopProducts.Count == 0)
        {
            // Если за последние 30 дней пусто — показываем за всё время, чтобы панель не была пустой
            snapshot.TopProducts = GetAllTimeTopProducts(5);
            // TopProductsAllTime is set only in the fallback branch and only when that branch
            // found rows, so it marks a list that is not limited to 30 days.
            snapshot.TopProductsAllTime = snapshot.TopProducts.Count > 0;
        }

        // The products are sorted by ascending quantity, with ties broken by name, and the first
        // six are kept.
        snapshot.LowStockProducts = new ShopRepository().GetProducts(null, true)
            .OrderBy(value => value.Quantity)
            .ThenBy(value => value.Name)
            .Take(6)
            .ToList();

        return snapshot;
    }

    private static decimal GetRevenue(DateTime from, DateTime to)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        // The cast makes the sum numeric whatever the stored type, and COALESCE turns an empty
        // range into 0 instead of NULL.
        command.CommandText = "SELECT COALESCE(SUM(CAST(TotalPrice AS REAL)),0) FROM Sales WHERE SaleDate >= $from AND SaleDate < $to";
        // SqlDate's fixed-width layout makes text order match time order, so the >= and <
        // comparisons select the half-open range.
        command.Parameters.AddWithValue("$from", SqlDate(from));
        command.Parameters.AddWithValue("$to", SqlDate(to));
        return ParseDecimal(command.ExecuteScalar());
    }

    private static int GetOperations(DateTime from, DateTime to)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT COUNT(*) FROM SaleReceipts WHERE SaleDate >= $from AND SaleDate < $to AND Status='Completed'";
        command.Parameters.AddWithValue("$from", SqlDate(from));
        command.Parameters.AddWithValue("$to", SqlDate(to));
        var receipts = Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture);
        // Completed receipts win when there are any. Otherwise Sales rows with a positive total
        // are counted.
        if (receipts > 0)
        {
            return receipts;
        }

        // The parameters are cleared so the same names can be added again for the second query on
        // the same command.
        command.Parameters.Clear();
        command.CommandText = "SELECT COUNT(*) FROM Sales WHERE SaleDate >= $from AND SaleDate < $to AND CAST(TotalPrice AS REAL) > 0";
        command.Parameters.AddWithValue("$from", SqlDate(from));
        command.Parameters.AddWithValue("$to", SqlDate(to));
        return Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture);
    }

    private static decimal GetAverageCheck(DateTime from, DateTime to)
    {
        using var connection = Open();
        using var receiptCommand = connection.CreateCommand();
        receiptCommand.CommandText = "SELECT COALESCE(AVG(CAST(Total AS REAL)),0) FROM SaleReceipts WHERE SaleDate >= $from AND SaleDate < $to AND Status='Completed'";
        receiptCommand.Parameters.AddWithValue("$from", SqlDate(from));
        receiptCommand.Parameters.AddWithValue("$to", SqlDate(to));
        var receiptAverage = ParseDecimal(receiptCommand.ExecuteScalar());
        // A zero or negative receipt average falls through to the average of positive Sales
        // totals.
        if (receiptAverage > 0m)
        {
            return receiptAverage;
        }

        using var salesCommand = connection.CreateCommand();
        salesCommand.CommandText = "SELECT COALESCE(AVG(CAST(TotalPrice AS REAL)),0) FROM Sales WHERE SaleDate >= $from AND SaleDate < $to AND CAST(TotalPrice AS REAL) > 0";
        salesCommand.Parameters.AddWithValue("$from", SqlDate(from));
        salesCommand.Parameters.AddWithValue("$to", SqlDate(to));
        return ParseDecimal(salesCommand.ExecuteScalar());
    }

    private static int GetReturnCount(DateTime from, DateTime to)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT COUNT(*) FROM SaleReturns WHERE ReturnDate >= $from AND ReturnDate < $to";
        command.Parameters.AddWithValue("$from", SqlDate(from));
        command.Parameters.AddWithValue("$to", SqlDate(to));
        return Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture);
    }

    private static List<TopProductMetric> GetTopProducts(DateTime from, DateTime to, int limit)
    {
        var result = new List<TopProductMetric>();
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT ProductName, SUM(CAST(TotalPrice AS REAL)), COUNT(*)
            FROM Sales
            WHERE SaleDate >= $from AND SaleDate < $to AND CAST(TotalPrice AS REAL)>0 AND ProductName NOT LIKE 'Возврат:%'
            GROUP BY ProductName
            ORDER BY SUM(CAST(TotalPrice AS REAL)) DESC
            LIMIT $limit
            """;
        command.Parameters.AddWithValue("$from", SqlDate(from));
        command.Parameters.AddWithValue("$to", SqlDate(to));
        // The limit is bound as a parameter, not built into the SQL text.
        command.Parameters.AddWithValue("$limit", limit);
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            result.Add(new TopProductMetric
            {
                ProductName = Convert.ToString(reader.GetValue(0), CultureInfo.InvariantCulture),
                Revenue = ParseDecimal(reader.GetValue(1)),
                Operations = Convert.ToInt32(reader.GetValue(2), CultureInfo.InvariantCulture)
            });
        }

        return result;
    }

    /// <summary>
    /// This query has the same shape as GetTopProducts but has no date filter.
    /// </summary>
    private static List<TopProductMetric> GetAllTimeTopProducts(int limit)
    {
        var result = new List<TopProductMetric>();
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT ProductName, SUM(CAST(TotalPrice AS REAL)), COUNT(*)
            FROM Sales
            WHERE CAST(TotalPrice AS REAL)>0 AND ProductName NOT LIKE 'Возврат:%'
            GROUP BY ProductName
            ORDER BY SUM(CAST(TotalPrice AS REAL)) DESC
            LIMIT $limit
            """;
        command.Parameters.AddWithValue("$limit", limit);
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            result.Add(new TopProductMetric
            {
                ProductName = Convert.ToString(reader.GetValue(0), CultureInfo.InvariantCulture),
                Revenue = ParseDecimal(reader.GetValue(1)),
                Operations = Convert.ToInt32(reader.GetValue(2), CultureInfo.InvariantCulture)
            });
        }

        return result;
    }

    private static int ScalarInt(string sql)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        // This is used only for COUNT or COALESCE(SUM) queries, which always return a value, so
        // the conversion never sees NULL.
        return Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture);
    }

    private static SqliteConnection Open()
    {
        // A new connection is opened for every call and the caller owns it; each helper releases
        // it through its using declaration.
        var connection = new SqliteConnection($"Data Source={DataStorageService.DatabasePath};Mode=ReadWriteCreate;Cache=Shared");
        connection.Open();
        return connection;
    }

    private static string SqlDate(DateTime value) => value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

    private static decimal ParseDecimal(object? value)
    {
        // NULL from the database counts as zero.
        if (value == null || value == DBNull.Value)
        {
            return 0m;
        }

        var text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "0";
        // Thousands separators are not allowed on the first try, so a comma cannot be read as
        // grouping. For example, "1,5" fails here instead of becoming 15.
        if (decimal.TryParse(text, NumberStyles.Any & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var invariant))
        {
            return invariant;
        }

        // If the invariant parse fails, the current culture is tried, so "1,5" under a
        // comma-decimal culture gives 1.5. Text that parses under neither culture gives 0.
        return decimal.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out var current) ? current : 0m;
    }
}
