/*
 * Holds the application's settings as plain mutable properties, and its constructor fills in the
 * default values. The settings cover language and theme, receipt printing, stock and discount
 * limits, store branding, cloud synchronisation and mirror credentials, the workstation mode and a
 * list of favourite product ids.
 */
using System.Collections.Generic;

namespace AlnoNor.Services;

public sealed class AppSettingsState
{
    public string Language { get; set; }
    public string Theme { get; set; }
    public string Currency { get; set; }
    public bool ShowReceiptAfterSale { get; set; }
    public bool UseChangeCalculator { get; set; }
    public bool AutoBackupEnabled { get; set; }
    public bool ScannerAutoFocus { get; set; }
    public string ReceiptPrinterName { get; set; }
    public int ReceiptPaperWidthMm { get; set; }
    public int LowStockThreshold { get; set; }
    public int MaxDiscountPercent { get; set; }
    public string StoreName { get; set; }
    public string StoreAddress { get; set; }
    public string ProgramName { get; set; }
    public string BrandTagline { get; set; }
    public string ColorScheme { get; set; }
    public string CustomAccentColor { get; set; }
    public string LogoPath { get; set; }
    public bool CloudSyncEnabled { get; set; }
    public string CloudSyncEndpoint { get; set; }
    public string CloudStoreCode { get; set; }
    public string CloudSyncSecret { get; set; }
    public bool MultiTerminalEnabled { get; set; }
    public string CloudApiKey { get; set; }
    public string WorkstationMode { get; set; }
    public string CloudMirrorSupabaseUrl { get; set; }
    public string CloudMirrorAnonKey { get; set; }
    public string CloudMirrorEmail { get; set; }
    public string CloudMirrorPassword { get; set; }
    public List<int> FavoriteProductIds { get; set; }

    /// <summary>
    /// A new instance has no null string and an empty favourites list, so code reading a fresh
    /// instance needs no null checks. Values assigned later through the public setters can still be
    /// null.
    /// </summary>
    public AppSettingsState()
    {
        Language = "Ru";
        Theme = "Light";
        Currency = "UZS";
        ShowReceiptAfterSale = true;
        UseChangeCalculator = true;
        AutoBackupEnabled = true;
        ScannerAutoFocus = true;
        ReceiptPrinterName = string.Empty;
        ReceiptPaperWidthMm = 0;
        LowStockThreshold = 3;
        // The discount limit is stored as a whole-number percentage, 20 by default.
        MaxDiscountPercent = 20;
        StoreName = "ALNONOR";
        StoreAddress = string.Empty;
        ProgramName = "ALNONOR";
        BrandTagline = "КАССА • СКЛАД • АНАЛИТИКА";
        ColorScheme = "ClassicBlue";
        // The custom accent colour is kept as a hex colour string.
        CustomAccentColor = "#2563EB";
        LogoPath = string.Empty;
        CloudSyncEnabled = false;
        CloudSyncEndpoint = string.Empty;
        CloudStoreCode = string.Empty;
        CloudSyncSecret = string.Empty;
        MultiTerminalEnabled = false;
        CloudApiKey = "<SUPABASE_ANON_KEY>";
        WorkstationMode = "Cashier";
        CloudMirrorSupabaseUrl = string.Empty;
        CloudMirrorAnonKey = string.Empty;
        CloudMirrorEmail = string.Empty;
        CloudMirrorPassword = string.Empty;
        // Favourite product ids start as an empty list and are held by id only.
        FavoriteProductIds = new List<int>();
    }
}
