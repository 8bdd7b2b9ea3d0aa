/*
 * Lists the installed printers, selects the saved receipt printer in a WPF PrintDialog, and works
 * out the width in device-independent pixels to lay out a receipt. The saved printer name and
 * paper width come from the app settings on each call. Lookup failures are reported through an out
 * error message or swallowed, never thrown, except for a null dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Windows.Controls;

namespace AlnoNor.Services;

public static class PrinterConfigurationService
{
    /// <summary>
    /// WPF works in units of 1/96 inch and an inch is 25.4 mm, so one millimeter is about 3.7795
    /// DIPs.
    /// </summary>
    private const double DipsPerMillimeter = 96.0 / 25.4;

    public static List<string> GetInstalledPrinterNames()
    {
        var names = new List<string>();
        // Any failure while querying the print server is swallowed, so the caller gets whatever
        // names were collected before the failure, possibly none.
        try
        {
            using var server = new LocalPrintServer();
            foreach (PrintQueue queue in server.GetPrintQueues(
                new[]
                {
                    EnumeratedPrintQueueTypes.Local,
                    EnumeratedPrintQueueTypes.Connections
                }))
            {
                // The full name is preferred so that network connections stay distinguishable by
                // server. The saved-printer lookup compares against both Name and FullName, so
                // either form can be stored.
                string name = string.IsNullOrWhiteSpace(queue.FullName)
                    ? queue.Name
                    : queue.FullName;
                if (!string.IsNullOrWhiteSpace(name))
                {
                    names.Add(name.Trim());
                }
            }
        }
        catch
        {
        }

        // Removes case-insensitive duplicates and sorts them for display.
        return names
            .Distinct(StringComparer.CurrentCultureIgnoreCase)
            .OrderBy(value => value, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
    }

    public static bool TryApplySavedPrinter(
        PrintDialog dialog,
        out string error)
    {
        if (dialog is null)
        {
            throw new ArgumentNullException(nameof(dialog));
        }

        error = string.Empty;
        string savedName = AppSettingsService.Current.ReceiptPrinterName;
        // With no saved printer the dialog keeps its default queue, and the call still counts as
        // success.
        if (string.IsNullOrWhiteSpace(savedName))
        {
            return true;
        }

        try
        {
            using var server = new LocalPrintServer();
            foreach (PrintQueue queue in server.GetPrintQueues(
                new[]
                {
                    EnumeratedPrintQueueTypes.Local,
                    EnumeratedPrintQueueTypes.Connections
                }))
            {
                if (string.Equals(queue.Name, savedName,
                    StringComparison.CurrentCultureIgnoreCase)
                    || string.Equals(queue.FullName, savedName,
                        StringComparison.CurrentCultureIgnoreCase))
                {
                    dialog.PrintQueue = queue;
                    return true;
                }
            }

            // The localized message takes the saved name in place of "{0}".
            error = UiLocalizationService.T("PrinterNotFound")
                .Replace("{0}", savedName);
        }
        catch (Exception exception)
        {
            error = UiLocalizationService.T("PrinterUnavailable")
                + Environment.NewLine + exception.Message;
        }

        return false;
    }

    public static double ResolveReceiptWidth(double driverPrintableWidth) =>
        ResolveReceiptWidth(
            driverPrintableWidth,
            AppSettingsService.Current.ReceiptPaperWidthMm);

    /// <summary>
    /// For the supported paper sizes of 58, 80 and 210 mm, the configured width is used but capped
    /// by the driver's printable width when that is a positive finite number. For 80 mm, 80 ×
    /// 3.7795 ≈ 302.4 DIPs, so a driver width of 190 yields 190. Any other size defers to the
    /// driver width, or to 280 DIPs when the driver reports nothing usable.
    /// </summary>
    internal static double ResolveReceiptWidth(
        double driverPrintableWidth,
        int configuredMillimeters)
    {
        bool driverWidthValid = !double.IsNaN(driverPrintableWidth)
            && !double.IsInfinity(driverPrintableWidth)
            && driverPrintableWidth > 0;
        switch (configuredMillimeters)
        {
            case 58:
            case 80:
            case 210:
                double configured = configuredMillimeters * DipsPerMillimeter;
                return driverWidthValid
                    ? Math.Min(driverPrintableWidth, configured)
                    : configured;
            default:
                return driverWidthValid ? driverPrintableWidth : 280;
        }
    }

    /// <summary>
    /// Checks four cases: a roomy driver with 58 mm and 80 mm paper, a narrow driver width that
    /// caps 80 mm, and an unsupported size of 0 mm that falls back to the driver width.
    /// </summary>
    internal static bool ValidateForTest()
    {
        double narrow = ResolveReceiptWidth(900, 58);
        double standard = ResolveReceiptWidth(900, 80);
        double driverLimited = ResolveReceiptWidth(190, 80);
        double driverFallback = ResolveReceiptWidth(321, 0);
        return Math.Abs(narrow - (58 * DipsPerMillimeter)) < .01
            && Math.Abs(standard - (80 * DipsPerMillimeter)) < .01
            && Math.Abs(driverLimited - 190) < .01
            && Math.Abs(driverFallback - 321) < .01;
    }
}
