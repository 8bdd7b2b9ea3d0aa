/*
 * Stores and reads a shop's data in a local SQLite file: products, receipts with their items, a
 * per-line Sales ledger, suspended carts, returns, mirror updates of products and sales, and a
 * customer and debt import from legacy tables. Each public method opens its own connection through
 * Open and disposes it before returning. Every multi-step write runs in one transaction that rolls
 * back and rethrows on any exception, so a failed sale, return, cart save or mirror update leaves
 * no partial rows. Amounts and dates are stored as invariant TEXT through SqlDecimal and SqlDate
 * and read back through ParseDecimal and ParseDate. SaveSale writes both the receipt tables and
 * the Sales ledger, and ReturnReceipt reverses both, so reports over Sales see sales and returns
 * together.
 */
using Microsoft.Data.Sqlite;
using AlnoNor.Models;
using AlnoNor.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace AlnoNor.Database;

/// <summary>
/// Holds no instance state, so any number of instances can share the database file. Construction
/// may run the schema script and the legacy import each time, which makes creating an instance a
/// costly step.
/// </summary>
public sealed class ShopRepository
{
    /// <summary>
    /// Shared by all instances so that two constructors running at once on different threads cannot
    /// both run the backup check.
    /// </summary>
    private static readonly object MigrationLock = new();
    /// <summary>
    /// Set before the check runs, so the check happens at most once per process even if it throws;
    /// a later instance does not retry it.
    /// </summary>
    private static bool migrationBackupChecked;

    /// <summary>
    /// The order matters. Storage must be ready before DatabasePath is used. The backup check must
    /// run before InitializeDatabase, because that call creates SaleReceipts and Customers, after
    /// which an old database would no longer look old and no backup would be made.
    /// </summary>
    public ShopRepository()
    {
        DataStorageService.EnsureReady();
        CreateMigrationBackupIfNeeded();
        InitializeDatabase();
    }

    /// <summary>
    /// Returns products sorted by name, optionally filtered by a substring of name or barcode and
    /// by low stock. The filter parts are joined with AND. For example, a search of " cola " with
    /// lowStockOnly gives WHERE (Name LIKE '%cola%' OR Barcode LIKE '%cola%') AND Quantity &lt;=
    /// threshold. A blank search and false flag return every product.
    /// </summary>
    public List<Product> GetProducts(string search, bool lowStockOnly)
    {
        var result = new List<Product>();
        using var connection = Open();
        using var command = connection.CreateCommand();
        string where = "";

        // The same $search parameter serves both columns, so one value is bound for both LIKE
        // tests.
        if (!string.IsNullOrWhiteSpace(search))
            where = " WHERE (Name LIKE $search OR Barcode LIKE $search)";
        // Picks WHERE or AND depending on whether the search clause was already added. The
        // threshold test is inclusive, so a quantity equal to LowStockThreshold counts as low.
        if (lowStockOnly)
            where += where.Length == 0 ? " WHERE Quantity <= $low" : " AND Quantity <= $low";

        command.CommandText = "SELECT Id, Name, Barcode, Price, Quantity FROM Products" + where + " ORDER BY Name COLLATE NOCASE";
        // Parameters are added only when their clause is present, matching the text built above;
        // the threshold is read from current settings on each call.
        if (!string.IsNullOrWhiteSpace(search)) command.Parameters.AddWithValue("$search", "%" + search.Trim() + "%");
        if (lowStockOnly) command.Parameters.AddWithValue("$low", AppSettingsService.Current.LowStockThreshold);

        using var reader = command.ExecuteReader();
        while (reader.Read()) result.Add(ReadProduct(reader));
        return result;
    }

    /// <summary>
    /// Looks up one product by its trimmed barcode with an exact match. Returns null for a blank
    /// barcode without touching the database, and null when nothing matches. The unique barcode
    /// index allows at most one row.
    /// </summary>
    public Product? GetProductByBarcode(string barcode)
    {
        if (string.IsNullOrWhiteSpace(barcode)) return null;
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT Id, Name, Barcode, Price, Quantity FROM Products WHERE Barcode = $barcode LIMIT 1";
        command.Parameters.AddWithValue("$barcode", barcode.Trim());
        using var reader = command.ExecuteReader();
        return reader.Read() ? ReadProduct(reader) : null;
    }

    /// <summary>
    /// Ids of zero or less return null without a query, since AUTOINCREMENT ids start at 1.
    /// </summary>
    public Product? GetProductById(int id)
    {
        if (id <= 0) return null;
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT Id, Name, Barcode, Price, Quantity FROM Products WHERE Id = $id LIMIT 1";
        command.Parameters.AddWithValue("$id", id);
        using var reader = command.ExecuteReader();
        return reader.Read() ? ReadProduct(reader) : null;
    }

    /// <summary>
    /// Inserts when Id is 0 and updates otherwise, then writes the row id back into product.Id.
    /// Blank name or barcode, or a negative price or quantity, throws InvalidOperationException
    /// before any database work. Name and barcode are saved trimmed.
    /// </summary>
    public void SaveProduct(Product product)
    {
        if (product == null) throw new ArgumentNullException(nameof(product));
        if (string.IsNullOrWhiteSpace(product.Name)) throw new InvalidOperationException("Введите название товара.");
        if (string.IsNullOrWhiteSpace(product.Barcode)) throw new InvalidOperationException("Введите штрихкод.");
        if (product.Price < 0 || product.Quantity < 0) throw new InvalidOperationException("Цена и количество не могут быть отрицательными.");

        using var connection = Open();

        using (var check = connection.CreateCommand())
        {
            // Looks for another product holding the same trimmed barcode. For a new product Id is
            // 0, so every existing row is compared. The check and the write are separate
            // statements with no transaction, and the unique index on Barcode still rejects a
            // duplicate at write time.
            check.CommandText = "SELECT Id FROM Products WHERE Barcode = $barcode AND Id <> $id LIMIT 1";
            check.Parameters.AddWithValue("$barcode", product.Barcode.Trim());
            check.Parameters.AddWithValue("$id", product.Id);
            if (check.ExecuteScalar() != null)
                throw new InvalidOperationException("Товар с таким штрихкодом уже существует.");
        }

        using var command = connection.CreateCommand();
        if (product.Id == 0)
        {
            // Both statements run in one command; ExecuteScalar returns the result of the trailing
            // SELECT, here the new row id.
            command.CommandText = "INSERT INTO Products (Name, Barcode, Price, Quantity) VALUES ($name, $barcode, $price, $quantity); SELECT last_insert_rowid();";
        }
        else
        {
            // The trailing SELECT echoes the given id, so an update of an Id that no longer exists
            // changes no rows, raises no error and leaves product.Id as it was.
            command.CommandText = "UPDATE Products SET Name=$name, Barcode=$barcode, Price=$price, Quantity=$quantity WHERE Id=$id; SELECT $id;";
            command.Parameters.AddWithValue("$id", product.Id);
        }

        command.Parameters.AddWithValue("$name", product.Name.Trim());
        command.Parameters.AddWithValue("$barcode", product.Barcode.Trim());
        // Price is stored as invariant text, for example 12.50m as '12.50'.
        command.Parameters.AddWithValue("$price", SqlDecimal(product.Price));
        command.Parameters.AddWithValue("$quantity", product.Quantity);
        product.Id = Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Removes a product row; an unknown id deletes nothing and raises no error. Receipt items and
    /// suspended cart items keep their ProductId and ProductName values.
    /// </summary>
    public void DeleteProduct(int id)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "DELETE FROM Products WHERE Id=$id";
        command.Parameters.AddWithValue("$id", id);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Stores a cart header and its items in one transaction and returns the new cart id. An empty
    /// or null list throws before any write. Negative discounts are clamped to 0 and a null note is
    /// stored as an empty string. Items that are null or have zero or negative quantity are
    /// skipped; if all are skipped, the header is still committed with no items.
    /// </summary>
    public long SaveSuspendedCart(IList<SuspendedCartItem> items, decimal discountAmount, string? note)
    {
        if (items == null || items.Count == 0) throw new InvalidOperationException(UiLocalizationService.T("CartIsEmpty"));
        using var connection = Open();
        using var transaction = connection.BeginTransaction();
        try
        {
            long cartId;
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                // DiscountPercent is written as '0', so carts saved here carry their discount only
                // as an amount; GetSuspendedCarts falls back to the percent only when the amount
                // is 0.
                command.CommandText = "INSERT INTO SuspendedCarts (CreatedAt, DiscountPercent, DiscountAmount, Note) VALUES ($date, '0', $discount, $note); SELECT last_insert_rowid();";
                command.Parameters.AddWithValue("$date", SqlDate(DateTime.Now));
                command.Parameters.AddWithValue("$discount", SqlDecimal(Math.Max(0, discountAmount)));
                command.Parameters.AddWithValue("$note", (note ?? string.Empty).Trim());
                // The new cart id links the item rows inserted below through CartId.
                cartId = Convert.ToInt64(command.ExecuteScalar(), CultureInfo.InvariantCulture);
            }
            foreach (var item in items)
            {
                if (item == null || item.Quantity <= 0) continue;
                using var itemCommand = connection.CreateCommand();
                itemCommand.Transaction = transaction;
                itemCommand.CommandText = "INSERT INTO SuspendedCartItems (CartId, ProductId, ProductName, Barcode, UnitPrice, Quantity) VALUES ($cart, $product, $name, $barcode, $price, $quantity)";
                itemCommand.Parameters.AddWithValue("$cart", cartId);
                itemCommand.Parameters.AddWithValue("$product", item.ProductId);
                itemCommand.Parameters.AddWithValue("$name", item.ProductName ?? string.Empty);
                itemCommand.Parameters.AddWithValue("$barcode", item.Barcode ?? string.Empty);
                itemCommand.Parameters.AddWithValue("$price", SqlDecimal(item.UnitPrice));
                itemCommand.Parameters.AddWithValue("$quantity", item.Quantity);
                itemCommand.ExecuteNonQuery();
            }
            transaction.Commit();
            return cartId;
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Lists carts newest first, with ties on CreatedAt ordered by Id, and fills in items and
    /// totals. Items are loaded with one extra query and connection per cart after the header
    /// reader is done.
    /// </summary>
    public List<SuspendedCart> GetSuspendedCarts()
    {
        var result = new List<SuspendedCart>();
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT Id, CreatedAt, DiscountPercent, DiscountAmount, Note FROM SuspendedCarts ORDER BY CreatedAt DESC, Id DESC";
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            result.Add(new SuspendedCart
            {
                Id = Convert.ToInt64(reader.GetValue(0), CultureInfo.InvariantCulture),
                CreatedAt = ParseDate(reader.GetValue(1)),
                DiscountPercent = ParseDecimal(reader.GetValue(2)),
                DiscountAmount = reader.IsDBNull(3) ? 0 : ParseDecimal(reader.GetValue(3)),
                Note = reader.IsDBNull(4) ? string.Empty : Convert.ToString(reader.GetValue(4), CultureInfo.InvariantCulture) ?? string.Empty
            });
        }
        foreach (var cart in result)
        {
            cart.Items = GetSuspendedCartItems(cart.Id);
            cart.ItemsCount = cart.Items.Count;
            // UnitsCount sums quantities, while ItemsCount counts rows; two units of one product
            // give 1 and 2.
            cart.UnitsCount = cart.Items.Sum(value => value.Quantity);
            decimal subtotal = cart.Items.Sum(value => value.Total);
            // A positive amount wins and is capped at the subtotal: amount 2000 on subtotal 1500
            // gives discount 1500 and total 0. Otherwise the percent is rounded to whole units
            // away from zero: 10 percent of 1005 is 100.5, which rounds to 101 and gives total
            // 904.
            var discount = cart.DiscountAmount > 0
                ? Math.Min(subtotal, cart.DiscountAmount)
                : Math.Round(subtotal * cart.DiscountPercent / 100m, 0, MidpointRounding.AwayFromZero);
            cart.Total = subtotal - discount;
        }
        return result;
    }

    /// <summary>
    /// Returns a cart's items in insertion order; an unknown cart id returns an empty list.
    /// </summary>
    public List<SuspendedCartItem> GetSuspendedCartItems(long cartId)
    {
        var result = new List<SuspendedCartItem>();
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT Id, CartId, ProductId, ProductName, Barcode, UnitPrice, Quantity FROM SuspendedCartItems WHERE CartId=$cart ORDER BY Id";
        command.Parameters.AddWithValue("$cart", cartId);
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            result.Add(new SuspendedCartItem
            {
                Id = Convert.ToInt64(reader.GetValue(0), CultureInfo.InvariantCulture),
                CartId = Convert.ToInt64(reader.GetValue(1), CultureInfo.InvariantCulture),
                ProductId = Convert.ToInt32(reader.GetValue(2), CultureInfo.InvariantCulture),
                ProductName = Convert.ToString(reader.GetValue(3), CultureInfo.InvariantCulture) ?? string.Empty,
                Barcode = Convert.ToString(reader.GetValue(4), CultureInfo.InvariantCulture) ?? string.Empty,
                UnitPrice = ParseDecimal(reader.GetValue(5)),
                Quantity = Convert.ToInt32(reader.GetValue(6), CultureInfo.InvariantCulture)
            });
        }
        return result;
    }

    /// <summary>
    /// Deletes the items before the header, both in one transaction, so a failure cannot leave
    /// items without their cart or a cart with half its items. An unknown id deletes nothing.
    /// </summary>
    public void DeleteSuspendedCart(long cartId)
    {
        using var connection = Open();
        using var transaction = connection.BeginTransaction();
        try
        {
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = "DELETE FROM SuspendedCartItems WHERE CartId=$id";
                command.Parameters.AddWithValue("$id", cartId);
                command.ExecuteNonQuery();
            }
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = "DELETE FROM SuspendedCarts WHERE Id=$id";
                command.Parameters.AddWithValue("$id", cartId);
                command.ExecuteNonQuery();
            }
            transaction.Commit();
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
    }

    public int CountSuspendedCarts() => ExecuteCount("SELECT COUNT(*) FROM SuspendedCarts");


    /// <summary>
    /// Treats the sale as having no discount: subtotal and total both equal the sum of line
    /// TotalPrice values. Null lines give subtotal 0 and reach the other overload, which throws on
    /// them.
    /// </summary>
    public SaleReceipt SaveSale(IList<SaleLine> lines, string paymentType, DateTime saleDate)
    {
        decimal subtotal = 0;
        if (lines != null)
            foreach (var item in lines) subtotal += item.TotalPrice;
        return SaveSale(lines, paymentType, saleDate, subtotal, 0, subtotal);
    }

    /// <summary>
    /// Records a completed sale: receipt header, receipt number, stock decrements, receipt items
    /// and Sales ledger rows, all in one transaction. Subtotal, discount and total are stored as
    /// given and not recomputed from the lines. Null or empty lines throw before any database work.
    /// Any failure, including insufficient stock on a later line, rolls back every earlier step.
    /// </summary>
    public SaleReceipt SaveSale(IList<SaleLine> lines, string paymentType, DateTime saleDate, decimal subtotal, decimal discount, decimal total)
    {
        if (lines == null || lines.Count == 0) throw new InvalidOperationException("Корзина пуста.");
        using var connection = Open();
        using var transaction = connection.BeginTransaction();
        try
        {
            long receiptId;
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                // The number is first written as an empty string because it is built from the row
                // id, which exists only after this insert. The UPDATE below replaces it inside the
                // same transaction.
                command.CommandText = "INSERT INTO SaleReceipts (ReceiptNumber, Subtotal, Discount, Total, PaymentType, SaleDate, Status) VALUES ('', $subtotal, $discount, $total, $payment, $date, 'Completed'); SELECT last_insert_rowid();";
                command.Parameters.AddWithValue("$subtotal", SqlDecimal(subtotal));
                command.Parameters.AddWithValue("$discount", SqlDecimal(discount));
                command.Parameters.AddWithValue("$total", SqlDecimal(total));
                command.Parameters.AddWithValue("$payment", paymentType);
                command.Parameters.AddWithValue("$date", SqlDate(saleDate));
                receiptId = Convert.ToInt64(command.ExecuteScalar(), CultureInfo.InvariantCulture);
            }

            // Combines the sale time with the id padded to six digits, so a receipt with Id 42
            // gets S-<yyyyMMdd>-<HHmmss>-000042. The id part keeps numbers distinct even when two
            // sales share the same second.
            string receiptNumber = "S-" + saleDate.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture) + "-" + receiptId.ToString("D6", CultureInfo.InvariantCulture);
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = "UPDATE SaleReceipts SET ReceiptNumber=$number WHERE Id=$id";
                command.Parameters.AddWithValue("$number", receiptNumber);
                command.Parameters.AddWithValue("$id", receiptId);
                command.ExecuteNonQuery();
            }

            foreach (SaleLine line in lines)
            {
                using (var update = connection.CreateCommand())
                {
                    update.Transaction = transaction;
                    // Decrements only when enough stock remains, so stock never goes below zero
                    // here. If the product is missing or short, no row changes and the count check
                    // throws. A zero quantity line still changes one row when the product exists,
                    // leaving its stock as it was.
                    update.CommandText = "UPDATE Products SET Quantity = Quantity - $quantity WHERE Id=$id AND Quantity >= $quantity";
                    update.Parameters.AddWithValue("$quantity", line.Quantity);
                    update.Parameters.AddWithValue("$id", line.ProductId);
                    if (update.ExecuteNonQuery() != 1) throw new InvalidOperationException("Недостаточно товара: " + line.ProductName);
                }

                // Falls back to total divided by quantity when no positive unit price is given:
                // total 300 over quantity 4 gives 75. A zero quantity gives 0 instead of dividing
                // by zero.
                decimal unitPrice = line.UnitPrice > 0 ? line.UnitPrice : (line.Quantity == 0 ? 0 : line.TotalPrice / line.Quantity);
                using (var itemCommand = connection.CreateCommand())
                {
                    itemCommand.Transaction = transaction;
                    itemCommand.CommandText = "INSERT INTO SaleReceiptItems (ReceiptId, ProductId, ProductName, UnitPrice, Quantity, LineTotal) VALUES ($receipt, $product, $name, $price, $quantity, $total)";
                    itemCommand.Parameters.AddWithValue("$receipt", receiptId);
                    itemCommand.Parameters.AddWithValue("$product", line.ProductId);
                    itemCommand.Parameters.AddWithValue("$name", line.ProductName);
                    itemCommand.Parameters.AddWithValue("$price", SqlDecimal(unitPrice));
                    itemCommand.Parameters.AddWithValue("$quantity", line.Quantity);
                    itemCommand.Parameters.AddWithValue("$total", SqlDecimal(line.TotalPrice));
                    itemCommand.ExecuteNonQuery();
                }

                // Each line also becomes one Sales row carrying its own TotalPrice, with the
                // receipt's payment type and date. A receipt-level discount is not spread onto
                // these rows, so their sum equals the subtotal, not the total.
                InsertLegacySale(connection, transaction, line.ProductName, line.TotalPrice, paymentType, saleDate);
            }
            transaction.Commit();
            // Echoes the stored values; ItemsCount is the number of lines passed in.
            return new SaleReceipt
            {
                Id = receiptId,
                ReceiptNumber = receiptNumber,
                Subtotal = subtotal,
                Discount = discount,
                Total = total,
                PaymentType = paymentType,
                SaleDate = saleDate,
                Status = "Completed",
                ItemsCount = lines.Count
            };
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Lists receipts in a whole-day range, newest first, with the number of items on each. The
    /// range runs from the start of from's day to the start of the day after to, so from and to on
    /// the same day cover that full day. Comparisons are plain text, which works because SqlDate
    /// writes a fixed-width, year-first format.
    /// </summary>
    public List<SaleReceipt> GetReceipts(DateTime from, DateTime to, string search)
    {
        var result = new List<SaleReceipt>();
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = @"
SELECT r.Id, r.ReceiptNumber, r.Subtotal, r.Discount, r.Total, r.PaymentType, r.SaleDate, r.Status, r.ReturnedAt,
       COUNT(i.Id)
FROM SaleReceipts r
LEFT JOIN SaleReceiptItems i ON i.ReceiptId=r.Id
WHERE r.SaleDate >= $from AND r.SaleDate < $to
  AND ($search='' OR r.ReceiptNumber LIKE $like OR EXISTS (SELECT 1 FROM SaleReceiptItems x WHERE x.ReceiptId=r.Id AND x.ProductName LIKE $like))
GROUP BY r.Id
ORDER BY r.SaleDate DESC";
        command.Parameters.AddWithValue("$from", SqlDate(from.Date));
        // A null search is treated as empty; both parameters use the same trimmed text.
        command.Parameters.AddWithValue("$to", SqlDate(to.Date.AddDays(1)));
        command.Parameters.AddWithValue("$search", (search ?? string.Empty).Trim());
        command.Parameters.AddWithValue("$like", "%" + (search ?? string.Empty).Trim() + "%");
        using var reader = command.ExecuteReader();
        while (reader.Read()) result.Add(ReadReceipt(reader));
        return result;
    }


    /// <summary>
    /// Returns the day of the latest receipt, or null when the table is empty and MAX gives NULL.
    /// MAX compares text, which matches time order for values written by SqlDate.
    /// </summary>
    public DateTime? GetLatestReceiptDate()
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT MAX(SaleDate) FROM SaleReceipts";
        object? value = command.ExecuteScalar();
        return value == null || value == DBNull.Value || string.IsNullOrWhiteSpace(Convert.ToString(value, CultureInfo.InvariantCulture))
            ? null
            : ParseDate(value).Date;
    }

    /// <summary>
    /// Returns a receipt's items in insertion order; an unknown receipt id gives an empty list.
    /// </summary>
    public List<SaleReceiptItem> GetReceiptItems(long receiptId)
    {
        var result = new List<SaleReceiptItem>();
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT Id, ReceiptId, ProductId, ProductName, UnitPrice, Quantity, LineTotal FROM SaleReceiptItems WHERE ReceiptId=$id ORDER BY Id";
        command.Parameters.AddWithValue("$id", receiptId);
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            result.Add(new SaleReceiptItem
            {
                Id = Convert.ToInt64(reader.GetValue(0), CultureInfo.InvariantCulture),
                ReceiptId = Convert.ToInt64(reader.GetValue(1), CultureInfo.InvariantCulture),
                ProductId = Convert.ToInt32(reader.GetValue(2), CultureInfo.InvariantCulture),
                ProductName = Convert.ToString(reader.GetValue(3), CultureInfo.InvariantCulture) ?? string.Empty,
                UnitPrice = ParseDecimal(reader.GetValue(4)),
                Quantity = Convert.ToInt32(reader.GetValue(5), CultureInfo.InvariantCulture),
                LineTotal = ParseDecimal(reader.GetValue(6))
            });
        }
        return result;
    }

    /// <summary>
    /// Reverses a whole receipt in one transaction. It restocks every item, adds a negative Sales
    /// row per item dated returnDate, marks the receipt Returned and writes one SaleReturns row. A
    /// missing receipt, a receipt already returned or one without items throws before any change. A
    /// product that no longer exists makes the restock throw and undoes the entire return.
    /// </summary>
    public void ReturnReceipt(long receiptId, DateTime returnDate)
    {
        using var connection = Open();
        using var transaction = connection.BeginTransaction();
        try
        {
            SaleReceipt? receipt = null;
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                // The trailing constant 0 fills the tenth column that ReadReceipt expects for the
                // item count; the real items are loaded below.
                command.CommandText = "SELECT Id, ReceiptNumber, Subtotal, Discount, Total, PaymentType, SaleDate, Status, ReturnedAt, 0 FROM SaleReceipts WHERE Id=$id";
                command.Parameters.AddWithValue("$id", receiptId);
                using var reader = command.ExecuteReader();
                if (reader.Read()) receipt = ReadReceipt(reader);
            }

            if (receipt == null) throw new InvalidOperationException("Чек не найден.");
            // The comparison is exact and case-sensitive against the value written by this class.
            if (receipt.Status == "Returned") throw new InvalidOperationException("Этот чек уже возвращён.");

            var items = new List<SaleReceiptItem>();
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = "SELECT Id, ReceiptId, ProductId, ProductName, UnitPrice, Quantity, LineTotal FROM SaleReceiptItems WHERE ReceiptId=$id";
                command.Parameters.AddWithValue("$id", receiptId);
                using var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    items.Add(new SaleReceiptItem
                    {
                        Id = Convert.ToInt64(reader.GetValue(0), CultureInfo.InvariantCulture),
                        ReceiptId = receiptId,
                        ProductId = Convert.ToInt32(reader.GetValue(2), CultureInfo.InvariantCulture),
                        ProductName = Convert.ToString(reader.GetValue(3), CultureInfo.InvariantCulture) ?? string.Empty,
                        UnitPrice = ParseDecimal(reader.GetValue(4)),
                        Quantity = Convert.ToInt32(reader.GetValue(5), CultureInfo.InvariantCulture),
                        LineTotal = ParseDecimal(reader.GetValue(6))
                    });
                }
            }
            if (items.Count == 0) throw new InvalidOperationException("В чеке нет товаров.");

            foreach (var item in items)
            {
                using (var command = connection.CreateCommand())
                {
                    command.Transaction = transaction;
                    command.CommandText = "UPDATE Products SET Quantity=Quantity+$quantity WHERE Id=$id";
                    command.Parameters.AddWithValue("$quantity", item.Quantity);
                    command.Parameters.AddWithValue("$id", item.ProductId);
                    // Restocking has no upper limit; the count check only confirms the product row
                    // still exists.
                    if (command.ExecuteNonQuery() != 1) throw new InvalidOperationException("Не найден товар для возврата: " + item.ProductName);
                }

                // The negative LineTotal cancels the sale's ledger row in Sales-based reports on
                // the return date. The text prefix marks the row as a return.
                InsertLegacySale(connection, transaction, "Возврат: " + item.ProductName, -item.LineTotal, receipt.PaymentType, returnDate);
            }

            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = "UPDATE SaleReceipts SET Status='Returned', ReturnedAt=$date WHERE Id=$id";
                command.Parameters.AddWithValue("$date", SqlDate(returnDate));
                command.Parameters.AddWithValue("$id", receiptId);
                command.ExecuteNonQuery();
            }
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                // The refund is recorded once for the whole receipt using its stored Total, which
                // includes any receipt discount, with the original payment type.
                command.CommandText = "INSERT INTO SaleReturns (ReceiptId, ReturnDate, Amount, PaymentType) VALUES ($receipt, $date, $amount, $payment)";
                command.Parameters.AddWithValue("$receipt", receiptId);
                command.Parameters.AddWithValue("$date", SqlDate(returnDate));
                command.Parameters.AddWithValue("$amount", SqlDecimal(receipt.Total));
                command.Parameters.AddWithValue("$payment", receipt.PaymentType);
                command.ExecuteNonQuery();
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
    /// Returns the Sales rows of a single day.
    /// </summary>
    public List<Sale> GetSales(DateTime date)
    {
        return GetSales(date, date);
    }

    /// <summary>
    /// Returns Sales rows from the start of from's day up to the start of the day after to, newest
    /// first. When to falls before from, the range shrinks to from's day alone: from on the 10th
    /// and to on the 8th give end on the 9th, which is not after the start, so end becomes the
    /// 11th.
    /// </summary>
    public List<Sale> GetSales(DateTime from, DateTime to)
    {
        DateTime start = from.Date;
        DateTime end = to.Date.AddDays(1);
        if (end <= start) end = start.AddDays(1);
        var result = new List<Sale>();
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT Id, ProductName, TotalPrice, PaymentType, SaleDate FROM Sales WHERE SaleDate >= $start AND SaleDate < $end ORDER BY SaleDate DESC";
        command.Parameters.AddWithValue("$start", SqlDate(start));
        command.Parameters.AddWithValue("$end", SqlDate(end));
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            result.Add(new Sale
            {
                Id = Convert.ToInt32(reader.GetValue(0), CultureInfo.InvariantCulture),
                ProductName = Convert.ToString(reader.GetValue(1), CultureInfo.InvariantCulture) ?? string.Empty,
                TotalPrice = ParseDecimal(reader.GetValue(2)),
                PaymentType = Convert.ToString(reader.GetValue(3), CultureInfo.InvariantCulture) ?? string.Empty,
                SaleDate = ParseDate(reader.GetValue(4))
            });
        }
        return result;
    }

    /// <summary>
    /// Totals the day's Sales rows by payment type. PaymentTypeService.Split gives each row's cash
    /// part and card part, which are added separately. Count counts ledger rows, so a receipt with
    /// three lines adds 3, and each returned item adds its own row.
    /// </summary>
    public SalesSummary GetSummary(DateTime date)
    {
        var summary = new SalesSummary();
        foreach (Sale sale in GetSales(date))
        {
            PaymentTypeService.Split(sale.PaymentType, sale.TotalPrice, out decimal cash, out decimal card);
            summary.Cash += cash;
            summary.Card += card;
            summary.Count++;
        }
        return summary;
    }

    /// <summary>
    /// Returns the day of the latest Sales row, or null on an empty table, in the same way as
    /// GetLatestReceiptDate.
    /// </summary>
    public DateTime? GetLatestSaleDate()
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT MAX(SaleDate) FROM Sales";
        object? value = command.ExecuteScalar();
        return value == null || value == DBNull.Value || string.IsNullOrWhiteSpace(Convert.ToString(value, CultureInfo.InvariantCulture))
            ? null
            : ParseDate(value).Date;
    }

    /// <summary>
    /// Sums Sales rows for the Monday-to-Sunday week containing day. Sunday has DayOfWeek 0, so (0
    /// + 6) % 7 = 6 steps back to Monday; Monday gives 0. Negative return rows reduce the total.
    /// The sum is built with ParseDecimal in decimal arithmetic rather than with SQL SUM, which
    /// would treat these TEXT values as floating point.
    /// </summary>
    public decimal GetWeeklyTotal(DateTime day)
    {
        int fromMonday = ((int)day.DayOfWeek + 6) % 7;
        DateTime start = day.Date.AddDays(-fromMonday);
        DateTime end = start.AddDays(7);
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT TotalPrice FROM Sales WHERE SaleDate >= $start AND SaleDate < $end";
        command.Parameters.AddWithValue("$start", SqlDate(start));
        command.Parameters.AddWithValue("$end", SqlDate(end));
        decimal total = 0;
        using var reader = command.ExecuteReader();
        while (reader.Read()) total += ParseDecimal(reader.GetValue(0));
        return total;
    }

    /// <summary>
    /// Replaces all local products and sales with the given lists in one transaction, keeping their
    /// ids. Receipts, carts and customer data are left untouched. Null lists count as empty, so
    /// passing both null clears both tables. Products without a positive id or a name are skipped,
    /// and negative quantities are stored as 0. A repeated id or barcode in the input violates a
    /// key or unique index and rolls back the whole snapshot.
    /// </summary>
    public void ReplaceMirrorSnapshot(IList<Product> products, IList<Sale> sales)
    {
        products = products ?? new List<Product>();
        sales = sales ?? new List<Sale>();
        using var connection = Open();
        using var transaction = connection.BeginTransaction();
        try
        {
            using (var clear = connection.CreateCommand())
            {
                clear.Transaction = transaction;
                // Deleting sales and products first frees their ids, so the explicit-id inserts
                // below cannot collide with existing rows.
                clear.CommandText = "DELETE FROM Sales; DELETE FROM Products;";
                clear.ExecuteNonQuery();
            }

            foreach (var product in products.OrderBy(value => value.Id))
            {
                if (product == null || product.Id <= 0 || string.IsNullOrWhiteSpace(product.Name)) continue;
                using var command = connection.CreateCommand();
                command.Transaction = transaction;
                command.CommandText = "INSERT INTO Products (Id, Name, Barcode, Price, Quantity) VALUES ($id, $name, $barcode, $price, $quantity)";
                command.Parameters.AddWithValue("$id", product.Id);
                command.Parameters.AddWithValue("$name", product.Name.Trim());
                command.Parameters.AddWithValue("$barcode", (product.Barcode ?? string.Empty).Trim());
                command.Parameters.AddWithValue("$price", SqlDecimal(product.Price));
                command.Parameters.AddWithValue("$quantity", Math.Max(0, product.Quantity));
                command.ExecuteNonQuery();
            }

            foreach (var sale in sales.OrderBy(value => value.Id))
            {
                if (sale == null || sale.Id <= 0) continue;
                using var command = connection.CreateCommand();
                command.Transaction = transaction;
                command.CommandText = "INSERT INTO Sales (Id, ProductName, TotalPrice, PaymentType, SaleDate) VALUES ($id, $name, $total, $payment, $date)";
                command.Parameters.AddWithValue("$id", sale.Id);
                command.Parameters.AddWithValue("$name", sale.ProductName ?? string.Empty);
                command.Parameters.AddWithValue("$total", SqlDecimal(sale.TotalPrice));
                // A blank payment type is stored as Cash, because PaymentType is NOT NULL.
                command.Parameters.AddWithValue("$payment", string.IsNullOrWhiteSpace(sale.PaymentType) ? "Cash" : sale.PaymentType);
                command.Parameters.AddWithValue("$date", SqlDate(sale.SaleDate));
                command.ExecuteNonQuery();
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
    /// Always replaces the whole product table, like ReplaceMirrorSnapshot. Sales are either
    /// cleared and rewritten when replaceSales is true, or merged by id when it is false. In the
    /// merge case, local Sales rows whose ids are absent from the delta remain.
    /// </summary>
    public void ApplyMirrorDelta(IList<Product> products, IList<Sale> sales, bool replaceSales)
    {
        products = products ?? new List<Product>();
        sales = sales ?? new List<Sale>();

        using var connection = Open();
        using var transaction = connection.BeginTransaction();
        try
        {
            using (var clear = connection.CreateCommand())
            {
                clear.Transaction = transaction;
                // Products are cleared in both cases; only the Sales delete depends on
                // replaceSales.
                clear.CommandText = replaceSales
                    ? "DELETE FROM Sales; DELETE FROM Products;"
                    : "DELETE FROM Products;";
                clear.ExecuteNonQuery();
            }

            foreach (var product in products.OrderBy(value => value.Id))
            {
                if (product == null || product.Id <= 0 || string.IsNullOrWhiteSpace(product.Name)) continue;
                using var command = connection.CreateCommand();
                command.Transaction = transaction;
                command.CommandText = "INSERT INTO Products (Id, Name, Barcode, Price, Quantity) VALUES ($id, $name, $barcode, $price, $quantity)";
                command.Parameters.AddWithValue("$id", product.Id);
                command.Parameters.AddWithValue("$name", product.Name.Trim());
                command.Parameters.AddWithValue("$barcode", (product.Barcode ?? string.Empty).Trim());
                command.Parameters.AddWithValue("$price", SqlDecimal(product.Price));
                command.Parameters.AddWithValue("$quantity", Math.Max(0, product.Quantity));
                command.ExecuteNonQuery();
            }

            // Sale IDs are stable in the append-only Sales table. INSERT OR REPLACE
            // keeps the action idempotent when the same file is received repeatedly.
            foreach (var sale in sales.OrderBy(value => value.Id))
            {
                if (sale == null || sale.Id <= 0) continue;
                using var command = connection.CreateCommand();
                command.Transaction = transaction;
                command.CommandText = "INSERT OR REPLACE INTO Sales (Id, ProductName, TotalPrice, PaymentType, SaleDate) VALUES ($id, $name, $total, $payment, $date)";
                command.Parameters.AddWithValue("$id", sale.Id);
                command.Parameters.AddWithValue("$name", sale.ProductName ?? string.Empty);
                command.Parameters.AddWithValue("$total", SqlDecimal(sale.TotalPrice));
                command.Parameters.AddWithValue("$payment", string.IsNullOrWhiteSpace(sale.PaymentType) ? "Cash" : sale.PaymentType);
                command.Parameters.AddWithValue("$date", SqlDate(sale.SaleDate));
                command.ExecuteNonQuery();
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
    /// These counts each open their own connection through ExecuteCount.
    /// </summary>
    public int CountProducts() => ExecuteCount("SELECT COUNT(*) FROM Products");
    public int CountSales() => ExecuteCount("SELECT COUNT(*) FROM Sales");
    public int CountReceipts() => ExecuteCount("SELECT COUNT(*) FROM SaleReceipts");

    /// <summary>
    /// Runs a single-value query and converts the result to int; intended for COUNT queries, which
    /// always return one row.
    /// </summary>
    private int ExecuteCount(string sql)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        return Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Brings the schema up to date on every construction. Each CREATE uses IF NOT EXISTS, so
    /// running it again changes nothing. Because CREATE TABLE IF NOT EXISTS never alters a table
    /// that already exists, columns added later are handled afterwards by EnsureColumn.
    /// </summary>
    private void InitializeDatabase()
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        // The import statements run on every start. They stay repeatable through INSERT OR IGNORE
        // on the unique LegacyId and LegacyDebtId indexes, which SQLite lets hold many NULLs. The
        // order matters: customers first, because debts look up customer Ids; then debts, because
        // payments join on CustomerDebts.LegacyId. Name-only customers get LegacyId NULL, so only
        // the NOT EXISTS name check and the GROUP BY on the name prevent duplicates, and such a
        // customer is dated by the earliest of its debts. A debt's Amount is Price times Quantity,
        // with a non-positive quantity counted as 1. For example, price '2.5' and quantity 4 store
        // '10.0'. Each paid legacy debt gets one DebtPayments row for its full amount.
        command.CommandText = @"
CREATE TABLE IF NOT EXISTS Products (
    Id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL,
    Barcode TEXT NOT NULL,
    Price TEXT NOT NULL,
    Quantity INTEGER NOT NULL);
CREATE UNIQUE INDEX IF NOT EXISTS IX_Products_Barcode ON Products(Barcode);
CREATE TABLE IF NOT EXISTS Sales (
    Id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    ProductName TEXT NOT NULL,
    TotalPrice TEXT NOT NULL,
    PaymentType TEXT NOT NULL,
    SaleDate TEXT NOT NULL);
CREATE INDEX IF NOT EXISTS IX_Sales_SaleDate ON Sales(SaleDate);

CREATE TABLE IF NOT EXISTS SaleReceipts (
    Id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    ReceiptNumber TEXT NOT NULL UNIQUE,
    Subtotal TEXT NOT NULL,
    Discount TEXT NOT NULL,
    Total TEXT NOT NULL,
    PaymentType TEXT NOT NULL,
    SaleDate TEXT NOT NULL,
    Status TEXT NOT NULL,
    ReturnedAt TEXT NULL);
CREATE INDEX IF NOT EXISTS IX_SaleReceipts_SaleDate ON SaleReceipts(SaleDate);
CREATE TABLE IF NOT EXISTS SaleReceiptItems (
    Id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    ReceiptId INTEGER NOT NULL,
    ProductId INTEGER NOT NULL,
    ProductName TEXT NOT NULL,
    UnitPrice TEXT NOT NULL,
    Quantity INTEGER NOT NULL,
    LineTotal TEXT NOT NULL);
CREATE INDEX IF NOT EXISTS IX_SaleReceiptItems_ReceiptId ON SaleReceiptItems(ReceiptId);
CREATE TABLE IF NOT EXISTS SaleReturns (
    Id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    ReceiptId INTEGER NOT NULL,
    ReturnDate TEXT NOT NULL,
    Amount TEXT NOT NULL,
    PaymentType TEXT NOT NULL);

CREATE TABLE IF NOT EXISTS SuspendedCarts (
    Id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    CreatedAt TEXT NOT NULL,
    DiscountPercent TEXT NOT NULL,
    DiscountAmount TEXT NULL,
    Note TEXT NULL);
CREATE TABLE IF NOT EXISTS SuspendedCartItems (
    Id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    CartId INTEGER NOT NULL,
    ProductId INTEGER NOT NULL,
    ProductName TEXT NOT NULL,
    Barcode TEXT NULL,
    UnitPrice TEXT NOT NULL,
    Quantity INTEGER NOT NULL);
CREATE INDEX IF NOT EXISTS IX_SuspendedCartItems_CartId ON SuspendedCartItems(CartId);

CREATE TABLE IF NOT EXISTS LegacyCustomers (
    Id INTEGER NOT NULL PRIMARY KEY,
    Name TEXT NOT NULL,
    RegisteredAt TEXT NULL);
CREATE TABLE IF NOT EXISTS LegacyDebts (
    Id INTEGER NOT NULL PRIMARY KEY,
    CustomerId INTEGER NULL,
    CustomerName TEXT NULL,
    Barcode TEXT NULL,
    ProductName TEXT NULL,
    Quantity INTEGER NOT NULL,
    Price TEXT NOT NULL,
    CreatedAt TEXT NULL,
    IsPaid INTEGER NOT NULL,
    PaidAt TEXT NULL);

CREATE TABLE IF NOT EXISTS Customers (
    Id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL,
    Phone TEXT NULL,
    Note TEXT NULL,
    CreatedAt TEXT NOT NULL,
    IsArchived INTEGER NOT NULL DEFAULT 0,
    LegacyId INTEGER NULL);
CREATE UNIQUE INDEX IF NOT EXISTS IX_Customers_LegacyId ON Customers(LegacyId);
CREATE INDEX IF NOT EXISTS IX_Customers_Name ON Customers(Name);

CREATE TABLE IF NOT EXISTS CustomerDebts (
    Id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    CustomerId INTEGER NULL,
    CustomerName TEXT NULL,
    Description TEXT NOT NULL,
    Amount TEXT NOT NULL,
    CreatedAt TEXT NOT NULL,
    PaidAt TEXT NULL,
    Note TEXT NULL,
    LegacyId INTEGER NULL,
    IsCancelled INTEGER NOT NULL DEFAULT 0);
CREATE UNIQUE INDEX IF NOT EXISTS IX_CustomerDebts_LegacyId ON CustomerDebts(LegacyId);
CREATE INDEX IF NOT EXISTS IX_CustomerDebts_CustomerId ON CustomerDebts(CustomerId);

CREATE TABLE IF NOT EXISTS DebtPayments (
    Id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    DebtId INTEGER NOT NULL,
    Amount TEXT NOT NULL,
    PaidAt TEXT NOT NULL,
    PaymentMethod TEXT NOT NULL DEFAULT 'Cash',
    Note TEXT NULL,
    LegacyDebtId INTEGER NULL);
CREATE UNIQUE INDEX IF NOT EXISTS IX_DebtPayments_LegacyDebtId ON DebtPayments(LegacyDebtId);

INSERT OR IGNORE INTO Customers (Id, Name, Phone, Note, CreatedAt, IsArchived, LegacyId)
SELECT Id, Name, '', 'Импортирован из старой версии', COALESCE(RegisteredAt, datetime('now')), 0, Id FROM LegacyCustomers;
INSERT INTO Customers (Name, Phone, Note, CreatedAt, IsArchived, LegacyId)
SELECT d.CustomerName, '', 'Импортирован из старого долга', COALESCE(MIN(d.CreatedAt), datetime('now')), 0, NULL
FROM LegacyDebts d
WHERE d.CustomerId IS NULL AND COALESCE(d.CustomerName,'')<>'' AND NOT EXISTS (SELECT 1 FROM Customers c WHERE c.Name=d.CustomerName)
GROUP BY d.CustomerName;
INSERT OR IGNORE INTO CustomerDebts (CustomerId, CustomerName, Description, Amount, CreatedAt, PaidAt, Note, LegacyId)
SELECT COALESCE((SELECT c.Id FROM Customers c WHERE c.LegacyId=d.CustomerId LIMIT 1),
                (SELECT c.Id FROM Customers c WHERE c.Name=d.CustomerName LIMIT 1)),
       COALESCE(d.CustomerName,(SELECT c.Name FROM Customers c WHERE c.LegacyId=d.CustomerId LIMIT 1),'Старый клиент'),
       COALESCE(NULLIF(d.ProductName,''),NULLIF(d.Barcode,''),'Старый долг'),
       CAST(CAST(COALESCE(d.Price,'0') AS REAL) * CASE WHEN d.Quantity>0 THEN d.Quantity ELSE 1 END AS TEXT),
       COALESCE(d.CreatedAt,datetime('now')), CASE WHEN d.IsPaid=1 THEN COALESCE(d.PaidAt,datetime('now')) ELSE NULL END,
       'Импортирован из старой версии', d.Id
FROM LegacyDebts d;
INSERT OR IGNORE INTO DebtPayments (DebtId, Amount, PaidAt, Note, LegacyDebtId)
SELECT cd.Id, cd.Amount, COALESCE(d.PaidAt,datetime('now')), 'Погашено в старой версии', d.Id
FROM LegacyDebts d JOIN CustomerDebts cd ON cd.LegacyId=d.Id WHERE d.IsPaid=1;
";
        // The whole script, with its many statements, runs through this one call.
        command.ExecuteNonQuery();
        // These run after the script. The import statements name neither PaymentMethod nor
        // IsCancelled, so the script works on older tables that still lack them. SaveSuspendedCart
        // writes DiscountAmount, so that column must exist before any cart is saved.
        EnsureColumn(connection, "DebtPayments", "PaymentMethod", "TEXT NOT NULL DEFAULT 'Cash'");
        EnsureColumn(connection, "CustomerDebts", "IsCancelled", "INTEGER NOT NULL DEFAULT 0");
        EnsureColumn(connection, "SuspendedCarts", "DiscountAmount", "TEXT NULL");
    }


    private static void EnsureColumn(SqliteConnection connection, string table, string column, string definition)
    {
        bool exists = false;
        using (var check = connection.CreateCommand())
        {
            check.CommandText = "PRAGMA table_info(" + table + ")";
            using var reader = check.ExecuteReader();
            while (reader.Read()) if (string.Equals(Convert.ToString(reader.GetValue(1), CultureInfo.InvariantCulture), column, StringComparison.OrdinalIgnoreCase)) { exists = true; break; }
        }
        if (exists) return;
        using var alter = connection.CreateCommand();
        alter.CommandText = "ALTER TABLE " + table + " ADD COLUMN " + column + " " + definition;
        alter.ExecuteNonQuery();
    }

    /// <summary>
    /// Makes an automatic backup before the schema is upgraded, at most once per process. A missing
    /// or zero-length file is skipped because there is nothing to keep. A backup is made only when
    /// Sales exists but SaleReceipts or Customers is missing. For example, Sales and SaleReceipts
    /// present without Customers leads to a backup, while a database with none of the three does
    /// not.
    /// </summary>
    private static void CreateMigrationBackupIfNeeded()
    {
        lock (MigrationLock)
        {
            if (migrationBackupChecked) return;
            migrationBackupChecked = true;
            if (!System.IO.File.Exists(DataStorageService.DatabasePath) || new System.IO.FileInfo(DataStorageService.DatabasePath).Length == 0) return;
            bool needsBackup;
            using (var connection = Open())
            {
                using var command = connection.CreateCommand();
                // The one command is reused by changing its text between the three scalar queries.
                command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='Sales'";
                bool hasSales = Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture) > 0;
                command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='SaleReceipts'";
                bool hasReceipts = Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture) > 0;
                command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='Customers'";
                bool hasCustomers = Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture) > 0;
                needsBackup = hasSales && (!hasReceipts || !hasCustomers);
            }
            if (needsBackup) BackupService.CreateAutomaticBackup();
        }
    }

    /// <summary>
    /// Writes one Sales ledger row inside the caller's transaction, so it commits or rolls back
    /// together with the receipt or return. The transaction must belong to the given connection.
    /// </summary>
    private static void InsertLegacySale(SqliteConnection connection, SqliteTransaction transaction, string name, decimal total, string payment, DateTime date)
    {
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = "INSERT INTO Sales (ProductName, TotalPrice, PaymentType, SaleDate) VALUES ($name, $total, $payment, $date)";
        command.Parameters.AddWithValue("$name", name);
        command.Parameters.AddWithValue("$total", SqlDecimal(total));
        command.Parameters.AddWithValue("$payment", payment);
        command.Parameters.AddWithValue("$date", SqlDate(date));
        command.ExecuteNonQuery();
    }

    private static SqliteConnection Open()
    {
        var connection = new SqliteConnection("Data Source=" + DataStorageService.DatabasePath + ";Mode=ReadWriteCreate;Cache=Shared");
        connection.Open();
        using var pragma = connection.CreateCommand();
        pragma.CommandText = "PRAGMA busy_timeout=5000; PRAGMA foreign_keys=ON;";
        pragma.ExecuteNonQuery();
        return connection;
    }

    /// <summary>
    /// Expects the columns in the order Id, Name, Barcode, Price, Quantity, which every product
    /// SELECT here keeps.
    /// </summary>
    private static Product ReadProduct(SqliteDataReader reader)
    {
        return new Product
        {
            Id = Convert.ToInt32(reader.GetValue(0), CultureInfo.InvariantCulture),
            Name = Convert.ToString(reader.GetValue(1), CultureInfo.InvariantCulture) ?? string.Empty,
            Barcode = Convert.ToString(reader.GetValue(2), CultureInfo.InvariantCulture) ?? string.Empty,
            Price = ParseDecimal(reader.GetValue(3)),
            Quantity = Convert.ToInt32(reader.GetValue(4), CultureInfo.InvariantCulture)
        };
    }

    /// <summary>
    /// Expects ten columns in SaleReceipts order, with the item count as the tenth; the callers
    /// supply it either from a COUNT or as a constant 0.
    /// </summary>
    private static SaleReceipt ReadReceipt(SqliteDataReader reader)
    {
        return new SaleReceipt
        {
            Id = Convert.ToInt64(reader.GetValue(0), CultureInfo.InvariantCulture),
            ReceiptNumber = Convert.ToString(reader.GetValue(1), CultureInfo.InvariantCulture) ?? string.Empty,
            Subtotal = ParseDecimal(reader.GetValue(2)),
            Discount = ParseDecimal(reader.GetValue(3)),
            Total = ParseDecimal(reader.GetValue(4)),
            PaymentType = Convert.ToString(reader.GetValue(5), CultureInfo.InvariantCulture) ?? string.Empty,
            SaleDate = ParseDate(reader.GetValue(6)),
            Status = Convert.ToString(reader.GetValue(7), CultureInfo.InvariantCulture) ?? string.Empty,
            ReturnedAt = reader.IsDBNull(8) ? null : ParseDate(reader.GetValue(8)),
            ItemsCount = Convert.ToInt32(reader.GetValue(9), CultureInfo.InvariantCulture)
        };
    }

    /// <summary>
    /// Returns 0 for NULL or unreadable text. It tries invariant culture without thousands
    /// separators first, so '1.5' reads as 1.5, and '1,5' is not misread as 15. That text then
    /// fails and is tried in the current culture, where a comma-decimal culture reads it as 1.5.
    /// </summary>
    private static decimal ParseDecimal(object? value)
    {
        if (value == null || value == DBNull.Value) return 0;
        string text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        if (decimal.TryParse(text, NumberStyles.Any & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out decimal parsed)) return parsed;
        if (decimal.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out parsed)) return parsed;
        return 0;
    }

    /// <summary>
    /// A null value becomes an empty string, which fails both parses and gives DateTime.MinValue.
    /// Text without an offset is read as local time, matching SqlDate, which writes local times
    /// without a zone.
    /// </summary>
    private static DateTime ParseDate(object? value)
    {
        string text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTime parsed)) return parsed;
        if (DateTime.TryParse(text, out parsed)) return parsed;
        return DateTime.MinValue;
    }

    /// <summary>
    /// Uses invariant text, so the stored separator is always a dot whatever the machine's culture.
    /// </summary>
    private static string SqlDecimal(decimal value) => value.ToString(CultureInfo.InvariantCulture);
    /// <summary>
    /// The fixed-width, year-first format with seven fractional digits keeps the full DateTime tick
    /// precision. It sorts as text in time order, which the range filters and MAX queries rely on.
    /// </summary>
    private static string SqlDate(DateTime value) => value.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture);
}
