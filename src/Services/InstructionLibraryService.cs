using System;
using System.IO;
using System.Linq;

namespace AlnoNor.Services;

/// <summary>
/// Keeps the user manuals (PDF) and videos (MP4) in one folder, "Instructions - Инструкции", beside
/// the program folder, with one subfolder per language. The older separate folders "Instructions"
/// (English) and "Инструкции" (Russian) in the same place are merged into it: their subfolders
/// move across as language folders, and files lying directly in them go to the "English" or
/// "Русский" language folder. Nothing that is already in the combined folder is overwritten.
/// </summary>
public static class InstructionLibraryService
{
    public const string CombinedFolderName = "Instructions - Инструкции";

    private static readonly (string Folder, string Language)[] SeparateFolders =
    {
        ("Instructions", "English"),
        ("Инструкции", "Русский")
    };

    /// <summary>
    /// Runs at start-up for the folder that holds the program folder. File errors are swallowed,
    /// because a read-only install must still start.
    /// </summary>
    public static void EnsureCombinedLayout()
    {
        try
        {
            var program = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            EnsureCombinedLayoutAt(program.Parent?.FullName ?? program.FullName);
        }
        catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
        {
        }
    }

    /// <summary>
    /// Builds the combined folder under <paramref name="root"/> and returns true when it holds at
    /// least one language folder and every language folder has both a manual and a video.
    /// </summary>
    public static bool EnsureCombinedLayoutAt(string root)
    {
        string combined = Path.Combine(root, CombinedFolderName);
        Directory.CreateDirectory(combined);
        foreach ((string folder, string language) in SeparateFolders)
        {
            string source = Path.Combine(root, folder);
            if (!Directory.Exists(source))
            {
                continue;
            }

            foreach (string directory in Directory.GetDirectories(source))
            {
                MergeDirectory(directory, Path.Combine(combined, Path.GetFileName(directory)));
            }

            foreach (string file in Directory.GetFiles(source))
            {
                MoveFile(file, Path.Combine(combined, language, Path.GetFileName(file)));
            }

            // The old folder goes only once it is empty; whatever could not move stays in it.
            if (!Directory.EnumerateFileSystemEntries(source).Any())
            {
                Directory.Delete(source);
            }
        }

        string[] languages = Directory.GetDirectories(combined);
        return languages.Length > 0 && languages.All(language =>
            Directory.EnumerateFiles(language, "*.pdf", SearchOption.AllDirectories).Any() &&
            Directory.EnumerateFiles(language, "*.mp4", SearchOption.AllDirectories).Any());
    }

    private static void MergeDirectory(string source, string target)
    {
        foreach (string directory in Directory.GetDirectories(source))
        {
            MergeDirectory(directory, Path.Combine(target, Path.GetFileName(directory)));
        }

        foreach (string file in Directory.GetFiles(source))
        {
            MoveFile(file, Path.Combine(target, Path.GetFileName(file)));
        }

        if (!Directory.EnumerateFileSystemEntries(source).Any())
        {
            Directory.Delete(source);
        }
    }

    /// <summary>
    /// A file whose name is already taken in the combined folder is left where it is.
    /// </summary>
    private static void MoveFile(string source, string target)
    {
        if (File.Exists(target))
        {
            return;
        }

        Directory.CreateDirectory(Path.GetDirectoryName(target)!);
        File.Move(source, target);
    }
}
