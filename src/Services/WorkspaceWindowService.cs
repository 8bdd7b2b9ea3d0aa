using System;
using System.Windows;

namespace AlnoNor.Services;

/// <summary>
/// Gives every main window the same workspace: maximized on the work area, so all of them end up
/// the same size (--window-size-self-test). Apply runs once in the constructor and hooks no
/// events, so previews can still set WindowState, Width and Height after construction.
/// </summary>
public static class WorkspaceWindowService
{
    public static void Apply(Window window)
    {
        if (window is null)
        {
            return;
        }

        // Minimums larger than the work area (ShiftsWindow asks for 1040×700, DashboardWindow
        // for 1080) would make a maximized window on a small screen bigger than the others.
        Rect area = SystemParameters.WorkArea;
        window.MinWidth = Math.Min(window.MinWidth, area.Width);
        window.MinHeight = Math.Min(window.MinHeight, area.Height);
        window.SizeToContent = SizeToContent.Manual;
        window.WindowState = WindowState.Maximized;
    }

    /// <summary>
    /// True for a maximized window that covers the work area. A maximized window's actual size
    /// includes its resize frame, so it is at least the work area.
    /// </summary>
    public static bool IsStandardSize(Window window)
    {
        if (window is null || window.WindowState != WindowState.Maximized)
        {
            return false;
        }

        Rect area = SystemParameters.WorkArea;
        return window.ActualWidth >= area.Width - 1 && window.ActualHeight >= area.Height - 1;
    }
}
