/*
 * Keeps a file-backed queue of local product changes (upserts and deletes) that wait to be sent to
 * a shared server, and sends them one at a time. The enqueue methods build a change record and
 * pass it to EnqueueLatest, which keeps only the newest change per local id. FlushAsync takes the
 * oldest record, sends it through SharedPosService and removes it from the file only after the
 * call succeeds. Every read and write of the JSON file goes through ReadUnsafe and WriteUnsafe
 * while FileLock is held; those helpers take no lock themselves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using AlnoNor.Models;

namespace AlnoNor.Services;

public static class OfflineInventoryQueueService
{
    /// <summary>
    /// The lock is not held across the network call in FlushAsync, so enqueues can run while a send
    /// is in progress.
    /// </summary>
    private static readonly object FileLock = new();
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    /// <summary>
    /// This is evaluated on every access, so it follows the current data directory.
    /// </summary>
    private static string QueuePath => Path.Combine(DataStorageService.DataDirectory, "pending-inventory-changes.json");

    public static int PendingCount
    {
        get
        {
            lock (FileLock)
            {
                // A malformed or unreadable file counts as zero pending changes here.
                return ReadUnsafe().Count;
            }
        }
    }

    public static void EnqueueUpsert(Product product)
    {
        if (product == null)
        {
            throw new ArgumentNullException(nameof(product));
        }

        // An id of zero or less means the product has no local row yet, so the change is refused
        // with an exception instead of being queued.
        if (product.Id <= 0)
        {
            throw new InvalidOperationException("Товар ещё не сохранён локально.");
        }

        // Name and barcode are trimmed and null becomes empty, so the stored record always carries
        // strings.
        EnqueueLatest(new PendingInventoryChange
        {
            RequestId = CreateRequestId(product.Id),
            Operation = "Upsert",
            LocalId = product.Id,
            Name = (product.Name ?? string.Empty).Trim(),
            Barcode = (product.Barcode ?? string.Empty).Trim(),
            Price = product.Price,
            Quantity = product.Quantity,
            CreatedAtUtc = DateTime.UtcNow
        });
    }

    public static void EnqueueDelete(int localId)
    {
        // Ids of zero or less are ignored without error, unlike in EnqueueUpsert, which throws.
        if (localId <= 0)
        {
            return;
        }

        EnqueueLatest(new PendingInventoryChange
        {
            RequestId = CreateRequestId(localId),
            Operation = "Delete",
            LocalId = localId,
            CreatedAtUtc = DateTime.UtcNow
        });
    }

    public static async Task<bool> FlushAsync()
    {
        // With sharing off nothing is sent, and the result only reports whether the queue is
        // already empty.
        if (!SharedPosService.IsEnabled)
        {
            return PendingCount == 0;
        }

        while (true)
        {
            PendingInventoryChange? next;
            lock (FileLock)
            {
                // Records go out oldest first by CreatedAtUtc; a replacement from EnqueueLatest
                // gets a new timestamp, so a product changed again moves to the back of the queue.
                next = ReadUnsafe().OrderBy(item => item.CreatedAtUtc).FirstOrDefault();
            }

            if (next == null)
            {
                return true;
            }

            try
            {
                await SharedPosService.ApplyInventoryChangeAsync(
                    next.RequestId,
                    next.Operation,
                    next.LocalId,
                    next.Name,
                    next.Barcode,
                    next.Price,
                    next.Quantity);
            }
            catch
            {
                // The first failure ends the flush with false and leaves this record first in line
                // for the next call; later records are not tried.
                return false;
            }

            lock (FileLock)
            {
                var pending = ReadUnsafe(forWrite: true);
                // Removal is by RequestId, not LocalId: if the same product was enqueued again
                // during the send, the newer record has a fresh id and stays queued.
                pending.RemoveAll(item =>
                    string.Equals(item.RequestId, next.RequestId, StringComparison.OrdinalIgnoreCase));
                WriteUnsafe(pending);
            }
        }
    }

    /// <summary>
    /// Runs against the real queue file: two upserts for id 901 with quantities 4 then 9 must merge
    /// into one upsert with quantity 9, and a following delete must replace it. The existing file
    /// text is saved first and restored in finally, or the file is deleted if none existed.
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

                // Starts from an empty queue so the counts below see only the test records.
                WriteUnsafe(new List<PendingInventoryChange>());
            }

            var product = new Product
            {
                Id = 901,
                Name = "Offline inventory",
                Barcode = "OFFLINE-901",
                Price = 25m,
                Quantity = 4
            };

            EnqueueUpsert(product);
            product.Quantity = 9;
            EnqueueUpsert(product);

            bool upsertMerged;
            lock (FileLock)
            {
                var pending = ReadUnsafe();
                upsertMerged = pending.Count == 1 &&
                               pending[0].Operation == "Upsert" &&
                               pending[0].Quantity == 9;
            }

            EnqueueDelete(product.Id);

            bool deleteReplaced;
            lock (FileLock)
            {
                var pending = ReadUnsafe();
                deleteReplaced = pending.Count == 1 &&
                                 pending[0].Operation == "Delete" &&
                                 pending[0].LocalId == product.Id;
            }

            return upsertMerged && deleteReplaced;
        }
        finally
        {
            lock (FileLock)
            {
                if (originalQueue == null)
                {
                    // Errors while deleting are swallowed so cleanup cannot throw from finally.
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

    private static void EnqueueLatest(PendingInventoryChange change)
    {
        lock (FileLock)
        {
            var pending = ReadUnsafe(forWrite: true);
            // Any earlier record for the same product is dropped, so the queue holds at most one
            // change per LocalId; a delete after an upsert leaves only the delete.
            pending.RemoveAll(item => item.LocalId == change.LocalId);
            pending.Add(change);
            WriteUnsafe(pending);
        }
    }

    private static string CreateRequestId(int localId)
    {
        // Hyphens are removed from the machine code, and a fixed word stands in when it is null;
        // the GUID in N format makes every call unique, even for the same product.
        var machine = (LicenseService.MachineCode ?? "terminal").Replace("-", string.Empty);
        return $"inventory-{machine}-{localId}-{Guid.NewGuid():N}";
    }

    /// <summary>
    /// A missing, unreadable or malformed file reads as an empty list. Before a write, forWrite
    /// lets a read error through, so a briefly locked queue is not replaced by an empty one.
    /// </summary>
    private static List<PendingInventoryChange> ReadUnsafe(bool forWrite = false)
    {
        try
        {
            if (!File.Exists(QueuePath))
            {
                return new List<PendingInventoryChange>();
            }

            return JsonSerializer.Deserialize<List<PendingInventoryChange>>(File.ReadAllText(QueuePath), JsonOptions)
                   ?? new List<PendingInventoryChange>();
        }
        catch (Exception exception) when (!forWrite || exception is JsonException)
        {
            // A JsonException is swallowed even when forWrite is set, so a malformed file reads as
            // empty and is overwritten by the next write.
            return new List<PendingInventoryChange>();
        }
    }

    private static void WriteUnsafe(List<PendingInventoryChange> pending)
    {
        Directory.CreateDirectory(DataStorageService.DataDirectory);
        var temp = $"{QueuePath}.tmp";
        // The whole list is written to a temporary file first and then moved over the queue file,
        // so a write that fails partway leaves the previous queue file in place.
        File.WriteAllText(temp, JsonSerializer.Serialize(pending ?? new List<PendingInventoryChange>(), JsonOptions));
        File.Move(temp, QueuePath, overwrite: true);
    }

    /// <summary>
    /// For a delete, only RequestId, Operation, LocalId and CreatedAtUtc are set; the other
    /// properties keep their defaults.
    /// </summary>
    private sealed class PendingInventoryChange
    {
        public string RequestId { get; set; } = string.Empty;
        public string Operation { get; set; } = "Upsert";
        public int LocalId { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Barcode { get; set; } = string.Empty;
        public decimal Price { get; set; }
        public int Quantity { get; set; }
        public DateTime CreatedAtUtc { get; set; }
    }
}
