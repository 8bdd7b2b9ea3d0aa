/*
 * A cart set aside to finish later, with its lines, discount, counts and total, plus display texts
 * for each.
 */
using AlnoNor.Services;

namespace AlnoNor.Models;

public class SuspendedCart
{
    public long Id { get; set; }
    public DateTime CreatedAt { get; set; }
    public decimal DiscountPercent { get; set; }
    public decimal DiscountAmount { get; set; }
    public string Note { get; set; } = string.Empty;
    public List<SuspendedCartItem> Items { get; set; } = [];
    public int ItemsCount { get; set; }
    public int UnitsCount { get; set; }
    public decimal Total { get; set; }

    /// <summary>
    /// The id is padded to four digits, so id 7 shows as "#0007".
    /// </summary>
    public string NumberText => "#" + Id.ToString("D4");
    public string DateText => CreatedAt.ToString("dd.MM.yyyy HH:mm");
    public string NoteText => string.IsNullOrWhiteSpace(Note) ? UiLocalizationService.T("SuspendedCartDefaultNote") : Note;
    /// <summary>
    /// ItemsCount comes first, then UnitsCount: 3 and 5 give "3 / 5".
    /// </summary>
    public string ItemsText => ItemsCount + " / " + UnitsCount;
    public string TotalText => AppSettingsService.FormatMoney(Total);
}
