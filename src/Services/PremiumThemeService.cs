/*
 * Builds the app's WPF brush set for a light or dark theme and pushes it into the application's
 * resource dictionary, then re-applies control styles, refreshes open windows and notifies
 * registered windows. The theme setting is read again on each Apply call and by the parameterless
 * GetPalette, so both follow the current setting rather than a cached one. Named brand palettes,
 * and a custom palette derived from one hex accent, come from GetPalette(scheme, customHex).
 * Windows that draw theme-dependent content themselves subscribe through RegisterThemeRefresh and
 * are unsubscribed when they close. All brushes are frozen before they are stored.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace AlnoNor.Services;

public static class PremiumThemeService
{
    public static void Apply(Application application)
    {
        // A null application is ignored rather than thrown on, so callers can invoke this early
        // without a guard.
        if (application is null)
        {
            return;
        }

        ResourceDictionary resources = application.Resources;
        BrandPalette palette = GetPalette();
        // Only the value "Dark", in any letter case, selects the dark branch; null, empty or any
        // other text gives the light theme.
        bool darkTheme = string.Equals(
            AppSettingsService.Current.Theme,
            "Dark",
            StringComparison.OrdinalIgnoreCase);

        // Each Set replaces the resource under a fixed key, so DynamicResource references to these
        // keys pick up the new brush without reloading any XAML.
        Set(resources, "AppBackgroundBrush",
            darkTheme ? Solid(14, 21, 29)
                : Solid(244, 247, 245));
        Set(resources, "BrandBrush",
            Solid(darkTheme
                ? Color.FromRgb(82, 201, 139)
                : Color.FromRgb(22, 123, 77)));
        Set(resources, "BrandButtonBrush",
            VerticalGradient(
                darkTheme ? Color.FromRgb(53, 178, 117)
                    : Color.FromRgb(38, 151, 96),
                darkTheme ? Color.FromRgb(29, 128, 84)
                    : Color.FromRgb(20, 112, 70)));
        Set(resources, "HeaderGradientBrush",
            darkTheme
                ? VerticalGradient(
                    Color.FromRgb(25, 49, 44),
                    Color.FromRgb(15, 31, 29))
                : VerticalGradient(
                    Color.FromRgb(30, 91, 69),
                    Color.FromRgb(17, 63, 49)));
        // Header text stays white in both themes because both header gradients are dark greens.
        Set(resources, "HeaderTextBrush", Solid(255, 255, 255));
        Set(resources, "HeaderMutedBrush", Solid(220, 252, 231));
        Set(resources, "StatusSurfaceBrush",
            darkTheme ? Solid(30, 42, 54)
                : Solid(246, 250, 248));
        Set(resources, "StatusBorderBrush",
            darkTheme ? Solid(66, 82, 99)
                : Solid(204, 218, 211));
        Set(resources, "InkBrush",
            darkTheme ? Solid(248, 250, 252)
                : Solid(17, 24, 39));
        Set(resources, "MutedBrush",
            darkTheme ? Solid(193, 204, 218)
                : Solid(96, 108, 121));
        Set(resources, "PanelBrush",
            darkTheme ? Solid(23, 32, 43)
                : Solid(255, 255, 255));
        Set(resources, "PanelGradientBrush",
            darkTheme ? Solid(23, 32, 43)
                : Solid(255, 255, 255));
        Set(resources, "PanelRimBrush",
            darkTheme ? Solid(64, 79, 97)
                : Solid(205, 216, 211));
        Set(resources, "InputBrush",
            darkTheme ? Solid(31, 43, 56)
                : Solid(248, 250, 249));
        Set(resources, "LineBrush",
            darkTheme ? Solid(64, 79, 97)
                : Solid(200, 212, 206));
        Set(resources, "GlassBrush",
            darkTheme ? Solid(23, 32, 43)
                : Solid(255, 255, 255));
        Set(resources, "ScannerPlateBrush",
            darkTheme ? Solid(28, 62, 49)
                : Solid(233, 246, 239));
        Set(resources, "ScannerAccentBrush",
            Solid(darkTheme
                ? Color.FromRgb(100, 215, 154)
                : Color.FromRgb(22, 139, 86)));
        Set(resources, "SelectionBrush",
            darkTheme ? Solid(31, 66, 52)
                : Solid(232, 244, 238));
        Set(resources, "SuccessBrush",
            Solid(darkTheme
                ? Color.FromRgb(48, 209, 88)
                : Color.FromRgb(52, 199, 89)));
        Set(resources, "WarningBrush",
            Solid(darkTheme
                ? Color.FromRgb(255, 159, 10)
                : Color.FromRgb(255, 149, 0)));
        Set(resources, "DangerBrush",
            Solid(darkTheme
                ? Color.FromRgb(255, 69, 58)
                : Color.FromRgb(255, 59, 48)));
        Set(resources, "SuccessButtonBrush",
            VerticalGradient(
                darkTheme ? Color.FromRgb(53, 178, 117)
                    : Color.FromRgb(38, 151, 96),
                darkTheme ? Color.FromRgb(29, 128, 84)
                    : Color.FromRgb(20, 112, 70)));
        Set(resources, "WarningButtonBrush",
            Solid(darkTheme
                ? Color.FromRgb(255, 159, 10)
                : Color.FromRgb(255, 149, 0)));
        Set(resources, "DangerButtonBrush",
            VerticalGradient(
                darkTheme ? Color.FromRgb(248, 113, 113)
                    : Color.FromRgb(255, 99, 105),
                darkTheme ? Color.FromRgb(220, 38, 38)
                    : Color.FromRgb(239, 68, 68)));
        Set(resources, "SlateButtonBrush",
            darkTheme
                ? VerticalGradient(
                    Color.FromRgb(52, 67, 84),
                    Color.FromRgb(38, 51, 65))
                : VerticalGradient(
                    Color.FromRgb(255, 255, 255),
                    Color.FromRgb(239, 245, 242)));
        Set(resources, "SlateButtonTextBrush",
            darkTheme ? Solid(248, 250, 252)
                : Solid(17, 24, 39));
        Set(resources, "VioletButtonBrush",
            VerticalGradient(
                darkTheme ? Color.FromRgb(96, 165, 250)
                    : Color.FromRgb(79, 141, 247),
                darkTheme ? Color.FromRgb(37, 99, 235)
                    : Color.FromRgb(37, 99, 235)));
        // The order matters: brushes are stored first, so the control styles, the open-window pass
        // and the event handlers all see the new values.
        ModernControlStyleService.Apply(resources, darkTheme);
        UiConsistencyService.ApplyOpenWindows();
        ThemeChanged?.Invoke();
    }

    /// <summary>
    /// Private, so windows can only join through RegisterThemeRefresh, which also arranges their
    /// removal.
    /// </summary>
    private static event Action? ThemeChanged;

    /// <summary>
    /// Adds a window's refresh callback to the theme-change event and removes it when the window
    /// closes, so the static event does not keep a closed window alive. Registering the same
    /// callback twice makes it run twice per change; each close removes one copy.
    /// </summary>
    public static void RegisterThemeRefresh(Window window, Action refresh)
    {
        if (window is null || refresh is null)
        {
            return;
        }

        ThemeChanged += refresh;
        window.Closed += (_, _) => ThemeChanged -= refresh;
    }

    /// <summary>
    /// Returns the brand palette matching the current Theme setting, using the same
    /// case-insensitive "Dark" test as Apply.
    /// </summary>
    public static BrandPalette GetPalette()
    {
        if (string.Equals(AppSettingsService.Current.Theme, "Dark",
            StringComparison.OrdinalIgnoreCase))
        {
            return Palette(82, 201, 139, 29, 128, 84,
                85, 102, 118, 31, 66, 52, 14, 21, 29, 23, 32, 43);
        }

        return Palette(
            22, 123, 77,
            17, 92, 57,
            66, 83, 97,
            232, 244, 238,
            255, 255, 255,
            255, 255, 255);
    }

    /// <summary>
    /// Maps a scheme name to a palette with case-insensitive matching. Null or whitespace becomes
    /// "ClassicBlue", which matches none of the named branches and, like any unknown name, falls
    /// through to the final green palette.
    /// </summary>
    public static BrandPalette GetPalette(string scheme, string customHex)
    {
        string normalized = string.IsNullOrWhiteSpace(scheme)
            ? "ClassicBlue"
            : scheme;
        if (string.Equals(normalized, "Emerald",
            StringComparison.OrdinalIgnoreCase))
        {
            return Palette(16, 185, 129, 4, 120, 87,
                13, 148, 136, 219, 245, 232, 7, 18, 14, 16, 44, 33);
        }

        if (string.Equals(normalized, "GraphiteGold",
            StringComparison.OrdinalIgnoreCase))
        {
            return Palette(202, 138, 4, 146, 64, 14,
                180, 83, 9, 254, 243, 199, 20, 18, 14, 48, 38, 20);
        }

        if (string.Equals(normalized, "Burgundy",
            StringComparison.OrdinalIgnoreCase))
        {
            return Palette(190, 24, 93, 136, 19, 55,
                225, 29, 72, 252, 231, 243, 30, 10, 19, 63, 17, 38);
        }

        // The custom palette derives every color from one accent by blending. With the fallback
        // accent (37, 99, 235), AccentDark mixes 28% black: 37 × 0.72 = 26.64 → 27, 99 × 0.72 =
        // 71.28 → 71, 235 × 0.72 = 169.2 → 169, giving (27, 71, 169).
        if (string.Equals(normalized, "Custom",
            StringComparison.OrdinalIgnoreCase))
        {
            // A missing or malformed hex value does not fail the call; it silently falls back to
            // the fixed blue accent.
            if (!TryParseHex(customHex, out Color accent))
            {
                accent = Color.FromRgb(37, 99, 235);
            }

            return new BrandPalette
            {
                Accent = accent,
                AccentDark = Mix(accent, Colors.Black, 0.28),
                Secondary = Mix(accent, Color.FromRgb(124, 58, 237), 0.22),
                Tint = Mix(accent, Colors.White, 0.86),
                HeaderStart = Mix(accent, Colors.Black, 0.88),
                HeaderEnd = Mix(accent, Colors.Black, 0.72)
            };
        }

        return Palette(22, 163, 74, 21, 128, 61,
            51, 65, 85, 236, 253, 245, 255, 255, 255, 255, 255, 255);
    }

    /// <summary>
    /// Lets callers check user input with exactly the same parsing rules the Custom scheme uses.
    /// </summary>
    public static bool IsValidHex(string? value) =>
        TryParseHex(value, out _);

    /// <summary>
    /// Writes two uppercase hex digits per channel and drops alpha, so the result round-trips
    /// through TryParseHex. For example, (22, 123, 77) becomes "#167B4D".
    /// </summary>
    public static string ToHex(Color color) =>
        "#" + color.R.ToString("X2") + color.G.ToString("X2")
            + color.B.ToString("X2");

    /// <summary>
    /// Packs eighteen channel bytes into a palette in fixed triplets: accent, dark accent,
    /// secondary, tint, then the two header gradient stops.
    /// </summary>
    private static BrandPalette Palette(
        byte ar, byte ag, byte ab,
        byte dr, byte dg, byte db,
        byte sr, byte sg, byte sb,
        byte tr, byte tg, byte tb,
        byte h1r, byte h1g, byte h1b,
        byte h2r, byte h2g, byte h2b)
    {
        return new BrandPalette
        {
            Accent = Color.FromRgb(ar, ag, ab),
            AccentDark = Color.FromRgb(dr, dg, db),
            Secondary = Color.FromRgb(sr, sg, sb),
            Tint = Color.FromRgb(tr, tg, tb),
            HeaderStart = Color.FromRgb(h1r, h1g, h1b),
            HeaderEnd = Color.FromRgb(h2r, h2g, h2b)
        };
    }

    /// <summary>
    /// Accepts exactly six hex digits with an optional leading "#" after trimming, so "#1A2B3C"
    /// gives (26, 43, 60). Three-digit shorthand and eight-digit values with alpha are rejected. On
    /// failure the out color is Transparent.
    /// </summary>
    private static bool TryParseHex(string? value, out Color color)
    {
        color = Colors.Transparent;
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        string text = value.Trim();
        if (text.StartsWith("#", StringComparison.Ordinal))
        {
            text = text.Substring(1);
        }

        if (text.Length != 6
            || !byte.TryParse(text.Substring(0, 2),
                System.Globalization.NumberStyles.HexNumber,
                null, out byte red)
            || !byte.TryParse(text.Substring(2, 2),
                System.Globalization.NumberStyles.HexNumber,
                null, out byte green)
            || !byte.TryParse(text.Substring(4, 2),
                System.Globalization.NumberStyles.HexNumber,
                null, out byte blue))
        {
            return false;
        }

        color = Color.FromRgb(red, green, blue);
        return true;
    }

    /// <summary>
    /// Blends two colors channel by channel. The weight is clamped to 0..1 before use, so the
    /// weighted sum stays within 0..255 and the byte cast cannot overflow. Math.Round uses its
    /// default round-half-to-even.
    /// </summary>
    private static Color Mix(
        Color first,
        Color second,
        double secondWeight)
    {
        double weight = Math.Max(0, Math.Min(1, secondWeight));
        return Color.FromRgb(
            (byte)Math.Round(first.R * (1 - weight)
                + second.R * weight),
            (byte)Math.Round(first.G * (1 - weight)
                + second.G * weight),
            (byte)Math.Round(first.B * (1 - weight)
                + second.B * weight));
    }

    /// <summary>
    /// ResourceDictionary.Add throws on a duplicate key, so an existing key is overwritten through
    /// the indexer and only a new key is added.
    /// </summary>
    private static void Set(
        ResourceDictionary resources,
        string key,
        object value)
    {
        if (resources.Contains(key))
        {
            resources[key] = value;
        }
        else
        {
            resources.Add(key, value);
        }
    }

    private static SolidColorBrush Solid(
        byte red, byte green, byte blue) =>
        Solid(Color.FromRgb(red, green, blue));

    /// <summary>
    /// Frozen brushes are immutable, so they can be shared across windows and threads and need no
    /// change tracking.
    /// </summary>
    private static SolidColorBrush Solid(Color color)
    {
        var brush = new SolidColorBrush(color);
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// Runs left to right across the middle of the target area.
    /// </summary>
    private static LinearGradientBrush Gradient(
        Color first, Color second)
    {
        var brush = new LinearGradientBrush(
            first,
            second,
            new Point(0, 0.5),
            new Point(1, 0.5));
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// Runs top to bottom, with the first color at the top edge.
    /// </summary>
    private static LinearGradientBrush VerticalGradient(
        Color first, Color second)
    {
        var brush = new LinearGradientBrush(
            first,
            second,
            new Point(0.5, 0),
            new Point(0.5, 1));
        brush.Freeze();
        return brush;
    }
}
