/*
 * Expanding a node whose child data is not valid JSON reports an error through the static OnError
 * and leaves the children empty; collapsing and expanding again retries, giving two errors.
 */
using StorageService.UICore.ViewModels.Settings.Sync11;

namespace StorageService.Tests.UICore;

public class Sync11TreeFolderViewModelTests
{
    [Fact]
    public void A_first_expand_that_fails_is_reported_and_the_next_expand_loads_again()
    {
        var errors = new List<string>();
        // OnError and SelectedNode are static, so both are reset here before the node is built.
        Sync11TreeFolderViewModel.OnError = errors.Add;
        Sync11TreeFolderViewModel.SelectedNode = null;
        var node = new Sync11TreeFolderViewModel("Docs", @"\Docs", false, true, "not json");

        node.IsExpanded = true;
        node.IsExpanded = false;
        node.IsExpanded = true;

        Assert.Equal(2, errors.Count);
        Assert.Empty(node.ChildList);
    }
}
