/*
 * Checks two startup services against files written to throwaway folders. The shortcut test reads
 * the written .lnk and its returned .ico as raw bytes and inspects them. The instruction tests
 * build folder trees on disk and then check what EnsureCombinedLayoutAt returns and how the
 * folders end up on disk.
 */
using System.Text;
using AlnoNor.Services;

namespace AlnoNor.Tests;

public class StartupServicesTests
{
    /// <summary>
    /// Each call gives a new path under TestEnvironment.Root, so tests never share files; the path
    /// is only built here, not created.
    /// </summary>
    private static string NewFolder() => Path.Combine(TestEnvironment.Root, "startup-" + Guid.NewGuid().ToString("N"));

    [Fact]
    public void DesktopShortcutIsCreatedWithIcon()
    {
        string desktop = Path.Combine(NewFolder(), "Desktop");

        string icon = DesktopShortcutService.Ensure(desktop);

        byte[] link = File.ReadAllBytes(Path.Combine(desktop, "ALNONOR.lnk"));
        // These two checks match the Shell Link header: its 4-byte header size 0x4C, followed by
        // the 16-byte link class identifier.
        Assert.Equal(0x4C, BitConverter.ToInt32(link, 0));
        Assert.Equal(new Guid("00021401-0000-0000-C000-000000000046"), new Guid(link.AsSpan(4, 16)));
        Assert.EndsWith(".ico", icon);
        // The link points at the icon it returns, and the icon is an ICO (reserved 0, type 1).
        Assert.True(link.AsSpan().IndexOf(Encoding.Unicode.GetBytes(icon)) > 0);
        Assert.Equal(new byte[] { 0, 0, 1, 0 }, File.ReadAllBytes(icon)[..4]);
    }

    [Fact]
    public void SeparateInstructionFoldersAreCombinedAndPaired()
    {
        string root = NewFolder();
        Directory.CreateDirectory(Path.Combine(root, "Instructions", "Uzbek"));
        File.WriteAllText(Path.Combine(root, "Instructions", "Uzbek", "guide.pdf"), "pdf");
        File.WriteAllText(Path.Combine(root, "Instructions", "Uzbek", "guide.mp4"), "mp4");
        Directory.CreateDirectory(Path.Combine(root, "Инструкции"));
        File.WriteAllText(Path.Combine(root, "Инструкции", "руководство.pdf"), "pdf");
        File.WriteAllText(Path.Combine(root, "Инструкции", "видео.mp4"), "mp4");

        // The call returns true here because each language folder holds both a PDF and an MP4.
        Assert.True(InstructionLibraryService.EnsureCombinedLayoutAt(root));

        string combined = Path.Combine(root, "Instructions - Инструкции");
        Assert.True(File.Exists(Path.Combine(combined, "Uzbek", "guide.mp4")));
        // Files from the Cyrillic-named folder are expected under a "Русский" language folder
        // inside the combined one.
        Assert.True(File.Exists(Path.Combine(combined, "Русский", "руководство.pdf")));
        Assert.False(Directory.Exists(Path.Combine(root, "Instructions")));
        Assert.False(Directory.Exists(Path.Combine(root, "Инструкции")));
    }

    [Fact]
    public void LanguageWithoutVideoIsNotPaired()
    {
        string root = NewFolder();
        string english = Path.Combine(root, "Instructions - Инструкции", "English");
        Directory.CreateDirectory(english);
        File.WriteAllText(Path.Combine(english, "manual.pdf"), "pdf");

        // With only a PDF and no video for English, the call returns false even though the
        // combined folder already exists.
        Assert.False(InstructionLibraryService.EnsureCombinedLayoutAt(root));
    }
}
