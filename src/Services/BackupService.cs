/*
 * Creates and restores zip backups of the SQLite database located by DataStorageService.
 * CreateBackup copies the live database into a temporary snapshot through SQLite's online backup
 * and zips it under the fixed entry name welnovan.db. It then moves the finished archive into
 * place. Restore expects that same entry name, sets the current database aside, and copies the
 * extracted file over it.
 */
using System;
using System.IO;
using System.IO.Compression;
using Microsoft.Data.Sqlite;

namespace AlnoNor.Services
{
    public static class BackupService
    {
        public static string CreateAutomaticBackup()
        {
            DataStorageService.EnsureReady();
            // The name carries local time to the second, so two calls in the same second target
            // one path and the later archive replaces the earlier one.
            var path = Path.Combine(DataStorageService.BackupDirectory, $"welnovan_backup_{DateTime.Now:yyyyMMdd_HHmmss}.zip");
            CreateBackup(path);
            return path;
        }

        public static void CreateBackup(string archivePath)
        {
            DataStorageService.EnsureReady();
            if (!File.Exists(DataStorageService.DatabasePath))
            {
                throw new FileNotFoundException("База данных не найдена.", DataStorageService.DatabasePath);
            }

            var directory = Path.GetDirectoryName(Path.GetFullPath(archivePath));
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // The archive is built under a .tmp name and moved only when complete, so a failure
            // never leaves a partial file at archivePath. A .tmp file left over from an earlier
            // run is deleted first.
            var temporaryArchive = archivePath + ".tmp";
            // The GUID keeps concurrent backups from sharing a snapshot file.
            var snapshotPath = Path.Combine(DataStorageService.DataDirectory, "backup_snapshot_" + Guid.NewGuid().ToString("N") + ".db");
            try
            {
                if (File.Exists(temporaryArchive))
                {
                    File.Delete(temporaryArchive);
                }

                using (var source = new SqliteConnection("Data Source=" + DataStorageService.DatabasePath + ";Mode=ReadOnly"))
                using (var snapshot = new SqliteConnection("Data Source=" + snapshotPath + ";Mode=ReadWriteCreate"))
                {
                    source.Open();
                    snapshot.Open();
                    // Copying through the backup API, rather than copying the file, yields a
                    // consistent database even while other connections write to it.
                    source.BackupDatabase(snapshot);
                }

                // Clearing the pools releases pooled handles on the snapshot, so the file can be
                // zipped and then deleted.
                SqliteConnection.ClearAllPools();
                using (var archive = ZipFile.Open(temporaryArchive, ZipArchiveMode.Create))
                {
                    archive.CreateEntryFromFile(snapshotPath, "welnovan.db", CompressionLevel.Optimal);
                }

                File.Move(temporaryArchive, archivePath, true);
            }
            catch
            {
                // A partial temporary archive is removed before rethrowing. The snapshot is
                // deleted in finally on both success and failure.
                if (File.Exists(temporaryArchive))
                {
                    File.Delete(temporaryArchive);
                }
                throw;
            }
            finally
            {
                if (File.Exists(snapshotPath))
                {
                    File.Delete(snapshotPath);
                }
            }
        }

        /// <summary>
        /// The archive must hold welnovan.db at its root. The current database is copied aside
        /// first; that copy is never overwritten, so a second restore within the same second throws
        /// before anything is replaced.
        /// </summary>
        public static void Restore(string archivePath)
        {
            DataStorageService.EnsureReady();
            // The GUID-named folder keeps leftover files from another restore out of the
            // extraction.
            var temp = Path.Combine(DataStorageService.DataDirectory, "restore_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(temp);
            try
            {
                ZipFile.ExtractToDirectory(archivePath, temp);
                var extractedDatabase = Path.Combine(temp, "welnovan.db");
                if (!File.Exists(extractedDatabase))
                {
                    throw new InvalidDataException("В архиве нет файла welnovan.db.");
                }

                if (File.Exists(DataStorageService.DatabasePath))
                {
                    var safetyCopy = DataStorageService.DatabasePath + ".before_restore_" + DateTime.Now.ToString("yyyyMMdd_HHmmss");
                    File.Copy(DataStorageService.DatabasePath, safetyCopy, false);
                }

                // Pooled connections are cleared before overwriting so that no pooled handle still
                // points at the old database file. The temporary folder is deleted in every case.
                SqliteConnection.ClearAllPools();
                File.Copy(extractedDatabase, DataStorageService.DatabasePath, true);
            }
            finally
            {
                if (Directory.Exists(temp))
                {
                    Directory.Delete(temp, true);
                }
            }
        }
    }
}
