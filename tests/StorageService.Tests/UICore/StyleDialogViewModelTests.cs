/*
 * A title holding an inline span is split into coloured text runs: the span's text takes the
 * colour in its style, and the text after it takes the default colour.
 */
using StorageService.UICore.ViewModels.Dialogs;

namespace StorageService.Tests.UICore;

public class StyleDialogViewModelTests
{
    [Fact]
    public void A_span_in_the_title_colours_its_text_and_the_rest_keeps_the_default_colour()
    {
        var viewModel = new StyleDialogViewModel { TitleStr = """<span style = "color:#1A73E8;">Project-1</span> is a new project.""" };

        Assert.Equal([("Project-1", "#1A73E8"), (" is a new project.", "#202124")],
            viewModel.TextCollection.Select(t => (t.TextContent, t.ColorCode)));
    }
}
