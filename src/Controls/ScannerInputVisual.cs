/*
 * Builds a square, rounded plate that ignores hit testing and holds a scanner icon. The icon has
 * four corner brackets, four rounded barcode bars and an underline, all drawn on a fixed 27×27
 * canvas. A Viewbox scales that canvas to 62% of the plate. Every stroke and fill is a resource
 * reference, so the resources supply all the colours.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace AlnoNor.Controls;

public static class ScannerInputVisual
{
    public static Border CreatePlate(double size)
    {
        // Hit testing is off, so clicks reach whatever lies under the plate.
        var plate = new Border
        {
            Width = size,
            Height = size,
            CornerRadius = new CornerRadius(Math.Max(7, size * 0.24)),
            BorderThickness = new Thickness(1),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            IsHitTestVisible = false
        };
        plate.SetResourceReference(Border.BackgroundProperty, "ScannerPlateBrush");
        plate.SetResourceReference(Border.BorderBrushProperty, "PanelRimBrush");

        var icon = new Canvas { Width = 27, Height = 27 };
        var frame = new Path
        {
            Data = Geometry.Parse("M3,9L3,3 9,3 M18,3L24,3 24,9 M24,18L24,24 18,24 M9,24L3,24 3,18"),
            Fill = Brushes.Transparent,
            StrokeThickness = 2.1,
            StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap = PenLineCap.Round,
            StrokeLineJoin = PenLineJoin.Round
        };
        frame.SetResourceReference(Shape.StrokeProperty, "ScannerAccentBrush");
        icon.Children.Add(frame);
        // The bars span y 8 to 19, which keeps them above the underline drawn at y 20.5.
        icon.Children.Add(BarcodeLine(7, 8, 2.2, 11));
        icon.Children.Add(BarcodeLine(11, 8, 1.5, 11));
        icon.Children.Add(BarcodeLine(14.5, 8, 3.0, 11));
        icon.Children.Add(BarcodeLine(20, 8, 1.6, 11));
        var cursor = new Line { X1 = 6, Y1 = 20.5, X2 = 22, Y2 = 20.5, StrokeThickness = 1.8, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round };
        cursor.SetResourceReference(Shape.StrokeProperty, "ScannerAccentBrush");
        icon.Children.Add(cursor);

        // For size 40 the box is 24.8 px, and Uniform scales the 27-unit icon evenly to fit it.
        var viewbox = new Viewbox
        {
            Width = size * 0.62,
            Height = size * 0.62,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Stretch = Stretch.Uniform,
            Child = icon
        };
        plate.Child = viewbox;
        return plate;
    }

    /// <summary>
    /// Setting both radii to half the width, with a height of 11, gives each bar round ends. The
    /// Canvas position takes effect only inside a Canvas.
    /// </summary>
    private static Rectangle BarcodeLine(double left, double top, double width, double height)
    {
        var line = new Rectangle
        {
            Width = width,
            Height = height,
            RadiusX = width / 2,
            RadiusY = width / 2
        };
        Canvas.SetLeft(line, left);
        Canvas.SetTop(line, top);
        line.SetResourceReference(Shape.FillProperty, "ScannerAccentBrush");
        return line;
    }
}
