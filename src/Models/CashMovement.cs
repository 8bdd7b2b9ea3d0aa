/*
 * A deposit into or withdrawal from the till during one shift, with display texts for its time,
 * kind and amount.
 */
using AlnoNor.Services;

namespace AlnoNor.Models;

public class CashMovement
{
    public long Id { get; set; }
    public long ShiftId { get; set; }
    public string Type { get; set; } = "Deposit";
    public decimal Amount { get; set; }
    public string Note { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }

    public string TimeText => CreatedAt.ToString("dd.MM.yyyy HH:mm");
    /// <summary>
    /// Any Type other than "Withdrawal" is shown as a deposit.
    /// </summary>
    public string TypeText => UiLocalizationService.T(Type == "Withdrawal" ? "WithdrawMovement" : "DepositMovement");
    public string AmountText => AppSettingsService.FormatMoney(Amount);
}
