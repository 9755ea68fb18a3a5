using CommunityToolkit.Mvvm.ComponentModel;
using BookDB.Desktop.Services;

namespace BookDB.Desktop.ViewModels;

public partial class PersonRow : ObservableObject { }

public partial class CleanupProposalRow : ObservableObject { }

public partial class IgnoredProposalRow : ObservableObject { }

public partial class SuspectedDuplicatePair : ObservableObject { }

/// <summary>The persons window (PersonTabView binds its members by name).</summary>
public partial class PersonTabViewModel : DialogViewModel { }
