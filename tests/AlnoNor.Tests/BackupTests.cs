/*
 * Checks the backup service against the live test database. A restore must undo a product added
 * after the backup, keep a copy of the replaced file and leave no snapshot files behind. An
 * archive without the database entry must be refused with nothing changed. An automatic backup
 * must land in the backup folder holding only the database. Each test builds its barcodes and
 * archive names from a fresh Guid, so rows and files left by earlier runs don't collide.
 */
using System.IO.Compression;
using AlnoNor.Database;
using AlnoNor.Models;
using AlnoNor.Services;

namespace AlnoNor.Tests;

/// <summary>
/// A restore copies a file over the live database, so these tests run apart from every other
/// test: nothing else writes between the backup and the restore, and no connection is open
/// while the file is replaced.
/// </summary>
[CollectionDefinition("Backup", DisableParallelization = true)]
public sealed class BackupCollection
{
}

[Collection("Backup")]
public class BackupTests
{
    [Fact]
    public void RestoreBringsBackTheDatabaseAsBackedUp()
    {
        var repository = new ShopRepository();
        string archive = Path.Combine(TestEnvironment.Root, "backup-" + Guid.NewGuid().ToString("N") + ".zip");
        // The count is taken before the backup, so the later checks hold however many products
        // other tests left in the shared database.
        int before = repository.CountProducts();

        BackupService.CreateBackup(archive);
        string barcode = "BACKUP-RESTORE-" + Guid.NewGuid().ToString("N");
        repository.SaveProduct(new Product { Name = "Backup restore test", Barcode = barcode, Price = 1m, Quantity = 1 });
        Assert.Equal(before + 1, repository.CountProducts());

        BackupService.Restore(archive);

        // The same repository object is used after the restore, so the test expects it to read the
        // restored file with no new connection set up by the test.
        Assert.Equal(before, repository.CountProducts());
        Assert.Null(repository.GetProductByBarcode(barcode));
        Assert.Contains(Directory.GetFiles(DataStorageService.DataDirectory), path => Path.GetFileName(path).StartsWith("welnovan.db.before_restore_", StringComparison.Ordinal));
        Assert.Empty(Directory.GetFiles(DataStorageService.DataDirectory, "backup_snapshot_*"));
    }

    [Fact]
    public void ArchiveWithoutDatabaseIsRefusedAndChangesNothing()
    {
        var repository = new ShopRepository();
        string barcode = "BACKUP-KEEP-" + Guid.NewGuid().ToString("N");
        repository.SaveProduct(new Product { Name = "Backup keep test", Barcode = barcode, Price = 1m, Quantity = 1 });
        string archive = Path.Combine(TestEnvironment.Root, "foreign-" + Guid.NewGuid().ToString("N") + ".zip");
        // The zip's only entry is named other.db rather than the database's file name, so Restore
        // must refuse it before touching the live file, and the product saved above must still be
        // there.
        using (var zip = ZipFile.Open(archive, ZipArchiveMode.Create)) zip.CreateEntry("other.db");

        Assert.Throws<InvalidDataException>(() => BackupService.Restore(archive));

        Assert.NotNull(repository.GetProductByBarcode(barcode));
    }

    [Fact]
    public void AutomaticBackupHoldsTheDatabase()
    {
        // The repository is made only for what its constructor does to the database; the object
        // itself is discarded before the backup.
        _ = new ShopRepository();

        string archive = BackupService.CreateAutomaticBackup();

        Assert.Equal(DataStorageService.BackupDirectory, Path.GetDirectoryName(archive));
        using var zip = ZipFile.OpenRead(archive);
        Assert.Equal("welnovan.db", Assert.Single(zip.Entries).FullName);
    }
}
