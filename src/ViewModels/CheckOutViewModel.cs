/*
 * Lends the given books. The user picks or types a borrower and a due date, and Confirm hands both
 * to the library and closes the dialog.
 */
using BookDB.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace BookDB.Desktop.ViewModels;

/// <summary>Lends the given books to a borrower picked from the persons or typed new, until a due date.</summary>
public partial class CheckOutViewModel(IReadOnlyList<long> bookIds) : DialogViewModel
{
    public IReadOnlyList<string> Persons { get; } = AppServices.Library.GetPersons().Select(p => p.DisplayName).ToList();

    [ObservableProperty] [NotifyCanExecuteChangedFor(nameof(ConfirmCommand))] private string? _borrowerName;
    /// <summary>
    /// Defaults to today plus the loan period from the General settings.
    /// </summary>
    [ObservableProperty] [NotifyCanExecuteChangedFor(nameof(ConfirmCommand))]
    private DateTime? _dueDate = DateTime.Today.AddDays(AppServices.Settings.General.LoanPeriodDays);

    [RelayCommand(CanExecute = nameof(CanConfirm))]
    private void Confirm()
    {
        AppServices.Library.CheckOut(bookIds, BorrowerName!, DueDate!.Value);
        RequestClose();
    }

    /// <summary>
    /// A changed name or date re-runs this check, so Confirm stays disabled until the name is not
    /// blank and a date is set.
    /// </summary>
    private bool CanConfirm() => !string.IsNullOrWhiteSpace(BorrowerName) && DueDate != null;

    [RelayCommand]
    private void Cancel() => RequestClose();
}
