using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace AlnoNor.Services;

/// <summary>
/// Единый аудит визуальной согласованности активного документа:
/// счётчики элементов и признаки текста, который не поместился в кнопку, поле ввода или ячейку таблицы.
/// </summary>
public sealed class UiConsistencyAudit
{
    public int Buttons { get; set; }
    public int Inputs { get; set; }
    public int Tables { get; set; }
    public int Panels { get; set; }
    public int TextElements { get; set; }
    public int TextOverflows { get; set; }
    /// <summary>
    /// The private setter keeps this list instance, and nothing here keeps its count equal to
    /// TextOverflows.
    /// </summary>
    public List<string> OverflowLabels { get; private set; } = new();
    public int Violations { get; set; }
}
