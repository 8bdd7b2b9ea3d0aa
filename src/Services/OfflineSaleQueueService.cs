/*
 * Keeps a file-backed queue of sales made offline and later replays them to the shared server
 * through SharedPosService. Enqueue stores a copy of the sale under a request id built from the
 * machine code and the local receipt id. FlushAsync sends the earliest sale by SaleDate and
 * removes it from the file only once the call returns without error. All file access goes through
 * ReadUnsafe and WriteUnsafe while FileLock is held.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using AlnoNor.Models;

namespace AlnoNor.Services;

public static class OfflineSaleQueueService
{
    private static readonly object FileLock = new();
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private static string QueuePath => Path.Combine(DataStorageService.DataDirectory, "pending-cloud-sales.json");

    public static int PendingCount
    {
        get
        {
            lock (FileLock)
            {
                // A malformed or unreadable file counts as zero pending sales here.
                return ReadUnsafe().Count;
            }
        }
    }

    public static string Enqueue(long localReceiptId, IList<SaleLine> lines, string paymentType, DateTime saleDate)
    {
        // Null or empty lines are rejected before anything is written.
        if (lines == null || lines.Count == 0)
        {
            throw new InvalidOperationException("Корзина пуста.");
        }

        var machine = (LicenseService.MachineCode ?? "terminal").Replace("-", string.Empty);
        // The id depends only on machine and receipt, so queuing the same receipt again matches
        // the existing entry; for example, machine code AB-12 and receipt 42 give offline-AB12-42.
        var requestId = $"offline-{machine}-{localReceiptId}";

        lock (FileLock)
        {
            var pending = ReadUnsafe(forWrite: true);
            // A duplicate id (compared case-insensitively) is skipped and nothing is written, but
            // the id is still returned to the caller.
            if (!pending.Any(item => string.Equals(item.RequestId, requestId, StringComparison.OrdinalIgnoreCase)))
            {
                // Lines are copied with CloneLine so later edits to the caller's objects do not
                // change the queued sale; a blank payment type is stored as Cash.
                pending.Add(new PendingSale
                {
                    RequestId = requestId,
                    LocalReceiptId = localReceiptId,
                    PaymentType = string.IsNullOrWhiteSpace(paymentType) ? "Cash" : paymentType,
                    SaleDate = saleDate,
                    Lines = lines.Select(CloneLine).ToList()
                });
                WriteUnsafe(pending);
            }
        }

        return requestId;
    }

    public static async Task<bool> FlushAsync()
    {
        if (!SharedPosService.IsEnabled)
        {
            return PendingCount == 0;
        }

        while (true)
        {
            PendingSale? next;
            lock (FileLock)
            {
                // Sales are sent in SaleDate order, not in the order they were queued.
                next = ReadUnsafe().OrderBy(item => item.SaleDate).FirstOrDefault();
            }

            if (next == null)
            {
                return true;
            }

            try
            {
                // The stored RequestId goes with every attempt, so a retried sale carries the same
                // id each time.
                await SharedPosService.CompleteSaleAsync(
                    next.Lines,
                    next.PaymentType,
                    next.SaleDate,
                    next.RequestId);
            }
            catch
            {
                // The first failure ends the flush with false; the failed sale stays at the front
                // and later sales wait.
                return false;
            }

            lock (FileLock)
            {
                var pending = ReadUnsafe(forWrite: true);
                // Only the sent record is removed; records added while the send was running stay
                // queued.
                pending.RemoveAll(item =>
                    string.Equals(item.RequestId, next.RequestId, StringComparison.OrdinalIgnoreCase));
                WriteUnsafe(pending);
            }
        }
    }

    /// <summary>
    /// Checks against the real queue file that Enqueue writes one record whose id ends with the
    /// receipt number and whose single line keeps quantity 2. Afterwards the previous file text is
    /// restored, or the file is deleted if none existed.
    /// </summary>
    public static bool ValidateStorageForTest()
    {
        string? originalQueue = null;
        try
        {
            lock (FileLock)
            {
                if (File.Exists(QueuePath))
                {
                    originalQueue = File.ReadAllText(QueuePath);
                }

                WriteUnsafe(new List<PendingSale>());
            }

            var requestId = Enqueue(
                42,
                new List<SaleLine>
                {
                    new()
                    {
                        ProductId = 7,
                        ProductName = "Offline test",
                        Quantity = 2,
                        UnitPrice = 5m,
                        TotalPrice = 10m
                    }
                },
                "Cash",
                new DateTime(2026, 9, 19, 10, 0, 0));

            // With receipt 42 the returned id must end in -42.
            var ok = PendingCount == 1 && requestId.EndsWith("-42", StringComparison.Ordinal);

            lock (FileLock)
            {
                var pending = ReadUnsafe();
                ok &= pending.Count == 1 &&
                      pending[0].Lines.Count == 1 &&
                      pending[0].Lines[0].Quantity == 2;
            }

            return ok;
        }
        finally
        {
            lock (FileLock)
            {
                if (originalQueue == null)
                {
                    try
                    {
                        if (File.Exists(QueuePath))
                        {
                            File.Delete(QueuePath);
                        }
                    }
                    catch
                    {
                    }
                }
                else
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(QueuePath)!);
                    File.WriteAllText(QueuePath, originalQueue);
                }
            }
        }
    }

    /// <summary>
    /// Builds a new line object with the same values, turning a null ProductName into an empty
    /// string.
    /// </summary>
    private static SaleLine CloneLine(SaleLine line) => new()
    {
        ProductId = line.ProductId,
        ProductName = line.ProductName ?? string.Empty,
        Quantity = line.Quantity,
        UnitPrice = line.UnitPrice,
        TotalPrice = line.TotalPrice
    };

    /// <summary>
    /// A missing, unreadable or malformed file reads as an empty list. Before a write, forWrite
    /// lets a read error through, so a briefly locked queue is not replaced by an empty one.
    /// </summary>
    private static List<PendingSale> ReadUnsafe(bool forWrite = false)
    {
        try
        {
            if (!File.Exists(QueuePath))
            {
                return new List<PendingSale>();
            }

            return JsonSerializer.Deserialize<List<PendingSale>>(File.ReadAllText(QueuePath), JsonOptions)
                   ?? new List<PendingSale>();
        }
        catch (Exception exception) when (!forWrite || exception is JsonException)
        {
            // A JsonException is swallowed even when forWrite is set, so a malformed queue reads
            // as empty and is replaced on the next write.
            return new List<PendingSale>();
        }
    }

    private static void WriteUnsafe(List<PendingSale> pending)
    {
        Directory.CreateDirectory(DataStorageService.DataDirectory);
        var temp = $"{QueuePath}.tmp";
        // Writing to a temporary file and then moving it means a write that fails partway leaves
        // the previous queue file in place.
        File.WriteAllText(temp, JsonSerializer.Serialize(pending ?? new List<PendingSale>(), JsonOptions));
        File.Move(temp, QueuePath, overwrite: true);
    }

    private sealed class PendingSale
    {
        public string RequestId { get; set; } = string.Empty;
        public long LocalReceiptId { get; set; }
        public string PaymentType { get; set; } = "Cash";
        public DateTime SaleDate { get; set; }
        public List<SaleLine> Lines { get; set; } = new();
    }
}
