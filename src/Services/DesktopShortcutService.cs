using System;
using System.IO;
using System.Linq;
using System.Text;

namespace AlnoNor.Services;

/// <summary>
/// Puts the "ALNONOR.lnk" shortcut to the program on the desktop, with the program icon beside
/// the data. The shortcut is written in the Shell Link binary format ([MS-SHLLINK]) directly, so
/// no Shell COM object is needed. The name is fixed: self-tests persist other program names.
/// </summary>
public static class DesktopShortcutService
{
    private const string ShortcutName = "ALNONOR.lnk";
    private const int IconSize = 48;

    /// <summary>
    /// Writes the icon and the shortcut when they are missing or differ, and returns the icon
    /// path, or an empty string when the icon could not be written. A null desktop means the
    /// user's desktop; a folder that does not exist yet is created. File errors are swallowed,
    /// because start-up must go on without a shortcut.
    /// </summary>
    public static string Ensure(string? desktopPath)
    {
        string iconPath = Path.Combine(DataStorageService.DataDirectory, "alnonor.ico");
        try
        {
            DataStorageService.EnsureReady();
            WriteIfChanged(iconPath, CreateIcon());

            string desktop = desktopPath ?? Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            string target = Environment.ProcessPath ?? Path.Combine(AppContext.BaseDirectory, "AlnoNor.exe");
            if (!string.IsNullOrWhiteSpace(desktop))
            {
                Directory.CreateDirectory(desktop);
                WriteIfChanged(Path.Combine(desktop, ShortcutName), CreateShortcut(target, iconPath));
            }
        }
        catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
        {
        }

        return File.Exists(iconPath) ? iconPath : string.Empty;
    }

    private static void WriteIfChanged(string path, byte[] content)
    {
        if (!File.Exists(path) || !File.ReadAllBytes(path).SequenceEqual(content))
        {
            File.WriteAllBytes(path, content);
        }
    }

    /// <summary>
    /// A shell link with a LinkInfo that holds the local target path (ANSI and Unicode), then the
    /// description, working folder and icon location as Unicode strings.
    /// </summary>
    private static byte[] CreateShortcut(string target, string iconPath)
    {
        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream);

        // ShellLinkHeader, 76 bytes. Flags: HasLinkInfo, HasName, HasWorkingDir,
        // HasIconLocation, IsUnicode. Times, size and hot key stay zero; ShowCommand is
        // SW_SHOWNORMAL.
        writer.Write(0x4C);
        writer.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
        writer.Write(0x02 | 0x04 | 0x10 | 0x40 | 0x80);
        writer.Write(0);
        writer.Write(new byte[24]);
        writer.Write(0);
        writer.Write(0);
        writer.Write(1);
        writer.Write((short)0);
        writer.Write(new byte[10]);

        // LinkInfo with a 0x24 header, so the Unicode path offsets are present. The VolumeID is a
        // fixed drive with no serial number and an empty label.
        byte[] ansiPath = Encoding.ASCII.GetBytes(target + "\0");
        byte[] unicodePath = Encoding.Unicode.GetBytes(target + "\0");
        const int headerSize = 0x24;
        const int volumeIdSize = 0x11;
        int localBasePath = headerSize + volumeIdSize;
        int commonPathSuffix = localBasePath + ansiPath.Length;
        int localBasePathUnicode = commonPathSuffix + 1;
        int commonPathSuffixUnicode = localBasePathUnicode + unicodePath.Length;
        writer.Write(commonPathSuffixUnicode + 2);
        writer.Write(headerSize);
        writer.Write(1);
        writer.Write(headerSize);
        writer.Write(localBasePath);
        writer.Write(0);
        writer.Write(commonPathSuffix);
        writer.Write(localBasePathUnicode);
        writer.Write(commonPathSuffixUnicode);
        writer.Write(volumeIdSize);
        writer.Write(3);
        writer.Write(0);
        writer.Write(0x10);
        writer.Write((byte)0);
        writer.Write(ansiPath);
        writer.Write((byte)0);
        writer.Write(unicodePath);
        writer.Write((short)0);

        // StringData in flag order: NAME_STRING, WORKING_DIR, ICON_LOCATION.
        WriteString(writer, "ALNONOR");
        WriteString(writer, Path.GetDirectoryName(target) ?? string.Empty);
        WriteString(writer, iconPath);

        // The TerminalBlock ends the (empty) ExtraData.
        writer.Write(0);
        writer.Flush();
        return stream.ToArray();
    }

    private static void WriteString(BinaryWriter writer, string value)
    {
        writer.Write((ushort)value.Length);
        writer.Write(Encoding.Unicode.GetBytes(value));
    }

    /// <summary>
    /// One 48×48 32-bit image: a brand-green rounded square with white barcode bars. The BMP in an
    /// icon has double height for the AND mask, which stays zero because alpha decides.
    /// </summary>
    private static byte[] CreateIcon()
    {
        const string bars = "110100110101100110100101";
        int pixelBytes = IconSize * IconSize * 4;
        int maskBytes = IconSize * ((IconSize + 31) / 32 * 4);
        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream);

        // ICONDIR and its single ICONDIRENTRY (the image starts at byte 22).
        writer.Write((short)0);
        writer.Write((short)1);
        writer.Write((short)1);
        writer.Write((byte)IconSize);
        writer.Write((byte)IconSize);
        writer.Write((short)0);
        writer.Write((short)1);
        writer.Write((short)32);
        writer.Write(40 + pixelBytes + maskBytes);
        writer.Write(22);

        // BITMAPINFOHEADER.
        writer.Write(40);
        writer.Write(IconSize);
        writer.Write(IconSize * 2);
        writer.Write((short)1);
        writer.Write((short)32);
        writer.Write(new byte[24]);

        // Rows run bottom-up, pixels as BGRA.
        for (int row = IconSize - 1; row >= 0; row--)
        {
            for (int column = 0; column < IconSize; column++)
            {
                bool inside = InsideRoundedSquare(column, row, 10);
                bool bar = row >= 14 && row < 34 && column >= 12 && column < 36 && bars[column - 12] == '1';
                if (!inside)
                    writer.Write(0);
                else if (bar)
                    writer.Write(new byte[] { 255, 255, 255, 255 });
                else
                    writer.Write(new byte[] { 77, 123, 22, 255 });
            }
        }

        writer.Write(new byte[maskBytes]);
        writer.Flush();
        return stream.ToArray();
    }

    private static bool InsideRoundedSquare(int x, int y, int radius)
    {
        // Distance from the nearest inner corner centre; inside the straight edges it is zero.
        double dx = Math.Max(0, Math.Max(radius - x - 0.5, x + 0.5 - (IconSize - radius)));
        double dy = Math.Max(0, Math.Max(radius - y - 0.5, y + 0.5 - (IconSize - radius)));
        return dx * dx + dy * dy <= radius * radius;
    }
}
