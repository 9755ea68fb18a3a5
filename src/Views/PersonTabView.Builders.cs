using Avalonia.Controls;

namespace BookDB.Desktop.Views;

public partial class PersonTabView
{
    private static Control BuildPersonListItem() => new TextBlock();
    private static Control BuildMergeSourceCard() => new TextBlock();
    private static Control BuildMergeTargetCard() => new TextBlock();
    private static Control BuildApplyCell() => new TextBlock();
    private static Control BuildIgnoreCell() => new TextBlock();
    private static Control BuildUnignoreCell() => new TextBlock();
    private static Control BuildDuplicatePairItem() => new TextBlock();
}
