/*
 * Holds six WPF colours for the brand: an accent, a dark accent, a secondary colour, a tint, and
 * the header's start and end colours.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace AlnoNor.Services;

public sealed class BrandPalette
{
    public Color Accent { get; set; }
    public Color AccentDark { get; set; }
    public Color Secondary { get; set; }
    public Color Tint { get; set; }
    public Color HeaderStart { get; set; }
    public Color HeaderEnd { get; set; }
}
