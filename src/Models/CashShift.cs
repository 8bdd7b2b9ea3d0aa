/*
 * One till shift: the cash it opened and closed with, its status, and the seller who ran it.
 */
namespace AlnoNor.Models;

public class CashShift
{
    public long Id { get; set; }
    public DateTime OpenedAt { get; set; }
    public DateTime? ClosedAt { get; set; }
    public decimal OpeningCash { get; set; }
    public decimal? ClosingCash { get; set; }
    public string Note { get; set; } = string.Empty;
    public string Status { get; set; } = "Open";
    public string SellerFirstName { get; set; } = string.Empty;
    public string SellerLastName { get; set; } = string.Empty;

    /// <summary>
    /// Both names must be non-blank. SellerName trims each part, so a missing last name leaves just
    /// the first name.
    /// </summary>
    public bool HasSeller => !string.IsNullOrWhiteSpace(SellerFirstName) && !string.IsNullOrWhiteSpace(SellerLastName);
    public string SellerName => (SellerFirstName.Trim() + " " + SellerLastName.Trim()).Trim();
}
