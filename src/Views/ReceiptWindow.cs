/*
 * Shows one finished sale as a receipt window and offers copying, printing and closing. The
 * constructor fills the amounts and date once from a ReceiptData snapshot, while
 * ApplyLocalizedText sets the labels and payment text and is re-run when the language changes.
 * ApplyReceiptBranding runs in the constructor and again at idle priority after Loaded, placing an
 * address line and a logo around the brand header. BuildText gives the plain-text copy, and Print
 * passes the receipt to a print service sized to the chosen printer. The internal ForTest members
 * expose the shown values and check that the branding matches the current settings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using AlnoNor.Services;

namespace AlnoNor.Views;

public sealed partial class ReceiptWindow:Window
{
    /// <summary>
    /// The only data source for the window, the clipboard text and the printout; nothing here
    /// changes it after construction.
    /// </summary>
    readonly ReceiptData receipt;

    public ReceiptWindow(ReceiptData value)
    {
        // Must be set before ApplyLocalizedText runs, because the payment text it builds reads
        // PaymentType and Total.
        receipt=value;
        InitializeComponent();
        Title=AppSettingsService.ProgramName+" — Чек";
        ApplyReceiptBranding();
        ReceiptNumberValueText.Text=receipt.Number;
        ReceiptDateValueText.Text=receipt.Date.ToString("dd.MM.yyyy HH:mm:ss");
        ReceiptItemsValueText.Text=receipt.Items.Count.ToString();
        ReceiptItemsControl.ItemsSource=receipt.Items;
        ReceiptSubtotalValueText.Text=AppSettingsService.FormatMoney(receipt.Subtotal);
        // The minus sign is always prepended, but the next line hides the row unless Discount is
        // above zero, so a zero discount never shows "-0".
        ReceiptDiscountValueText.Text="-"+AppSettingsService.FormatMoney(receipt.Discount);
        ReceiptDiscountRow.Visibility=receipt.Discount>0?Visibility.Visible:Visibility.Collapsed;
        ReceiptTotalValueText.Text=AppSettingsService.FormatMoney(receipt.Total);
        ApplyLocalizedText();
        UiLocalizationService.RegisterLanguageRefresh(this,ApplyLocalizedText);
        CopyButton.Click+=(_,_)=>{Clipboard.SetText(BuildText());};
        PrintButton.Click+=(_,_)=>Print();
        CloseButton.Click+=(_,_)=>Close();
        // Runs the branding again once loading is done, so the settings and logo read at that
        // point replace what the constructor applied; the null check on receiptAddressText keeps
        // this second pass from inserting a second address line.
        Loaded+=(_,_)=>Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle,
            new Action(ApplyReceiptBranding));
    }

    void ApplyLocalizedText()
    {
        Title=AppSettingsService.ProgramName+" — "+UiLocalizationService.T("ReceiptSubtitle");
        ReceiptSubtitleText.Text=UiLocalizationService.T("ReceiptSubtitle");
        ReceiptStatusText.Text=UiLocalizationService.T("ReceiptPaid");
        ReceiptNumberLabelText.Text=UiLocalizationService.T("ReceiptNumberLabel");
        ReceiptDateLabelText.Text=UiLocalizationService.T("ReceiptDateLabel");
        ReceiptPaymentLabelText.Text=UiLocalizationService.T("ReceiptPaymentLabel");
        ReceiptItemsLabelText.Text=UiLocalizationService.T("ReceiptItemsLabel");
        ReceiptProductsHeaderText.Text=UiLocalizationService.T("ReceiptProductsHeader");
        ReceiptAmountHeaderText.Text=UiLocalizationService.T("ReceiptAmountHeader");
        ReceiptSubtotalLabelText.Text=UiLocalizationService.T("ReceiptSubtotal");
        ReceiptDiscountLabelText.Text=UiLocalizationService.T("ReceiptDiscount");
        ReceiptTotalLabelText.Text=UiLocalizationService.T("ReceiptTotal");
        ReceiptThanksTitleText.Text=UiLocalizationService.T("ReceiptThanks");
        ReceiptComeAgainText.Text=UiLocalizationService.T("ReceiptComeAgain");
        ReceiptPaymentValueText.Text=GetLocalizedPaymentType();
        CopyButton.Content=UiLocalizationService.T("Copy");
        PrintButton.Content=UiLocalizationService.T("Print");
        CloseButton.Content=UiLocalizationService.T("Close");
    }

    /// <summary>
    /// A single payment type shows just its display name; a mixed one splits Total into cash and
    /// card parts and shows both, e.g. "MixedPayment: Cash X / Card Y" with each part
    /// money-formatted.
    /// </summary>
    string GetLocalizedPaymentType()
    {
        if(!PaymentTypeService.IsMixed(receipt.PaymentType))
            return PaymentTypeService.DisplayName(receipt.PaymentType);

        PaymentTypeService.Split(receipt.PaymentType,receipt.Total,out decimal cash,out decimal card);
        return UiLocalizationService.T("MixedPayment")+": "+
            UiLocalizationService.T("Cash")+" "+AppSettingsService.FormatMoney(cash)+
            " / "+UiLocalizationService.T("Card")+" "+AppSettingsService.FormatMoney(card);
    }

    /// <summary>
    /// The clipboard text differs from the window: the date has no seconds, items show only name
    /// and amount, subtotal and discount are left out, and the cash-received and change lines
    /// appear only when above zero.
    /// </summary>
    string BuildText()
    {
        var text=new StringBuilder();
        text.AppendLine(AppSettingsService.ReceiptBrandName);
        if(!string.IsNullOrWhiteSpace(AppSettingsService.ReceiptStoreAddress))
            text.AppendLine(AppSettingsService.ReceiptStoreAddress);
        text.AppendLine("# "+receipt.Number+"  "+receipt.Date.ToString("dd.MM.yyyy HH:mm"));
        text.AppendLine(UiLocalizationService.T("ReceiptPaymentLabel")+": "+GetLocalizedPaymentType());
        foreach(var item in receipt.Items)text.AppendLine(item.Name+"  "+item.AmountText);
        text.AppendLine(UiLocalizationService.T("ReceiptTotal")+": "+AppSettingsService.FormatMoney(receipt.Total));
        if(receipt.CashReceived>0)text.AppendLine(UiLocalizationService.T("CashReceived")+": "+
            AppSettingsService.FormatMoney(receipt.CashReceived));
        if(receipt.Change>0)text.AppendLine(UiLocalizationService.T("ChangeAmount")+": "+
            AppSettingsService.FormatMoney(receipt.Change));
        return text.ToString();
    }

    /// <summary>
    /// Reset to null on each branding pass and set only when both a logo slot and a loaded logo
    /// exist; the test property reads it.
    /// </summary>
    Image? receiptLogoImage;

    /// <summary>
    /// The brand name as of the last branding pass; the test property compares it with both the
    /// shown text and the current settings.
    /// </summary>
    string receiptBrandName="";

    void ApplyReceiptBranding()
    {
        string? expectedName=AppSettingsService.ReceiptBrandName;
        receiptBrandName=expectedName??"";
        var brandLogo=BrandVisualService.LoadLogo();
        receiptLogoImage=null;
        BrandNameText.Text=expectedName?.ToUpperInvariant()??"";
        // Long names get a smaller font: a 30-character name gets 17, a 20-character one gets 22.
        BrandNameText.FontSize=(expectedName?.Length??0)>26?17:22;
        if(BrandNameText.Parent is Panel textHost&&receiptAddressText==null)
        {
            receiptAddressText=new TextBlock{
                FontSize=12,Margin=new Thickness(0,3,0,0),
                TextWrapping=TextWrapping.Wrap,MaxWidth=410};
            // A resource reference rather than a fixed brush, so the colour follows later changes
            // to HeaderMutedBrush.
            receiptAddressText.SetResourceReference(TextBlock.ForegroundProperty,"HeaderMutedBrush");
            // Math.Min puts the address right after the first child, or at index 0 when the panel
            // is empty.
            textHost.Children.Insert(Math.Min(1,textHost.Children.Count),receiptAddressText);
        }
        if(receiptAddressText!=null)
        {
            receiptAddressText.Text=AppSettingsService.ReceiptStoreAddress;
            receiptAddressText.Visibility=string.IsNullOrWhiteSpace(receiptAddressText.Text)
                ?Visibility.Collapsed:Visibility.Visible;
        }
        // The logo needs the header's grandparent panel; without it the method stops here and
        // receiptLogoImage stays null.
        if(BrandNameText.Parent is not Panel textHostElement||
            textHostElement.Parent is not Panel host)return;
        ContentControl? logoSlot=null;
        // The first ContentControl among the grandparent's children is taken as the logo slot.
        foreach(var child in host.Children)
        {
            logoSlot=child as ContentControl;
            if(logoSlot!=null)break;
        }
        if(logoSlot!=null && brandLogo!=null)
        {
            receiptLogoImage=new Image{Source=brandLogo,Stretch=System.Windows.Media.Stretch.Uniform};
            // The template is cleared so that the Border set next is shown directly rather than
            // passed through a template.
            logoSlot.ContentTemplate=null;
            logoSlot.Content=new Border{
                Background=System.Windows.Media.Brushes.White,
                CornerRadius=new CornerRadius(10),
                Padding=new Thickness(8,4,8,4),
                Child=receiptLogoImage};
            logoSlot.Visibility=Visibility.Visible;
        }
        else if(logoSlot!=null)
        {
            // Only the known RENTERO fallback receipt uses its bundled image.
            // A white-label receipt remains vector-only and never borrows the bundled RENTERO logo.
            bool isDefaultBrand=string.Equals(AppSettingsService.ProgramName,"ALNONOR",
                StringComparison.OrdinalIgnoreCase);
            logoSlot.Visibility=isDefaultBrand?Visibility.Visible:Visibility.Collapsed;
        }
    }

    /// <summary>
    /// True when the shown name is the upper-cased stored name, the stored name matches the
    /// settings, the address is either unset or shown with exactly that text, and, if a logo can be
    /// loaded now, an image with a source was placed.
    /// </summary>
    internal bool ReceiptBrandingValidForTest
    {
        get
        {
            bool name=BrandNameText!=null&&
                string.Equals(BrandNameText.Text,receiptBrandName.ToUpperInvariant(),StringComparison.Ordinal)&&
                string.Equals(receiptBrandName,AppSettingsService.ReceiptBrandName,StringComparison.Ordinal);
            bool logo=BrandVisualService.LoadLogo()!=null;
            bool address=string.IsNullOrWhiteSpace(AppSettingsService.ReceiptStoreAddress)||
                (receiptAddressText!=null&&receiptAddressText.Visibility==Visibility.Visible&&
                 string.Equals(receiptAddressText.Text,AppSettingsService.ReceiptStoreAddress,StringComparison.Ordinal));
            return name&&address&&(!logo||(receiptLogoImage!=null&&receiptLogoImage.Source!=null));
        }
    }

    /// <summary>
    /// Created once by ApplyReceiptBranding when the brand text sits in a Panel; until then it
    /// stays null.
    /// </summary>
    TextBlock? receiptAddressText;

    /// <summary>
    /// Unlike ReceiptBrandingValidForTest, this is false when no store address is configured, and
    /// it also requires the address to appear in the copied text.
    /// </summary>
    internal bool ReceiptAddressValidForTest=>
        !string.IsNullOrWhiteSpace(AppSettingsService.ReceiptStoreAddress)&&
        receiptAddressText!=null&&receiptAddressText.Visibility==Visibility.Visible&&
        BuildText().IndexOf(AppSettingsService.ReceiptStoreAddress,StringComparison.OrdinalIgnoreCase)>=0;

    void Print()
    {
        var dialog=new System.Windows.Controls.PrintDialog();
        // A failed printer restore only warns when there is a message, and printing goes on with
        // the dialog's own settings.
        if(!PrinterConfigurationService.TryApplySavedPrinter(dialog,out string message)&&
            !string.IsNullOrWhiteSpace(message))
        {
            System.Windows.MessageBox.Show(this,message,AppSettingsService.ProgramName,
                MessageBoxButton.OK,MessageBoxImage.Warning);
        }
        if(dialog.ShowDialog()!=true)return;
        // The page width comes from the printer's printable width via the saved configuration, and
        // the height is passed to the print service.
        double width=PrinterConfigurationService.ResolveReceiptWidth(dialog.PrintableAreaWidth);
        var document=AdaptiveReceiptPrintService.CreateDocument(
            receipt,width,dialog.PrintableAreaHeight);
        var paginator=((System.Windows.Documents.IDocumentPaginatorSource)document).DocumentPaginator;
        // The paginator's page size is set to the document's page size, so each printed page
        // matches the layout the print service produced.
        paginator.PageSize=new Size(document.PageWidth,document.PageHeight);
        dialog.PrintDocument(paginator,AppSettingsService.ProgramName+" "+receipt.Number);
    }

    internal static bool AdaptivePrintingValidForTest()=>AdaptiveReceiptPrintService.ValidateProfilesForTest();

    // The values as shown, for the self-tests that scan a window's texts.
    internal string ReceiptNumberText=>ReceiptNumberValueText.Text;
    internal string DateText=>ReceiptDateValueText.Text;
    internal string PaymentTypeText=>ReceiptPaymentValueText.Text;
    internal string SubtotalText=>ReceiptSubtotalValueText.Text;
    internal string DiscountText=>ReceiptDiscountValueText.Text;
    internal string TotalText=>ReceiptTotalValueText.Text;
}

/// <summary>
/// A plain settable snapshot; nothing here checks that Total equals Subtotal minus Discount or that
/// Items is non-empty.
/// </summary>
public sealed class ReceiptData
{
    public string Number{get;set;}=string.Empty;
    public DateTime Date{get;set;}
    public string PaymentType{get;set;}=string.Empty;
    public decimal Subtotal{get;set;}
    public decimal Discount{get;set;}
    public decimal Total{get;set;}
    public decimal CashReceived{get;set;}
    public decimal Change{get;set;}
    public List<ReceiptItem> Items{get;set;}=[];
}
public sealed class ReceiptItem
{
    public string Name{get;set;}=string.Empty;
    public int Quantity{get;set;}
    public decimal Price{get;set;}
    public decimal Amount{get;set;}
    /// <summary>
    /// A quantity of zero or less gives an empty string; quantity 3 gives "3 x " followed by the
    /// formatted price.
    /// </summary>
    public string QuantityPriceText=>Quantity>0
        ?Quantity+" x "+AppSettingsService.FormatMoney(Price)
        :string.Empty;
    public string AmountText=>AppSettingsService.FormatMoney(Amount);
}
