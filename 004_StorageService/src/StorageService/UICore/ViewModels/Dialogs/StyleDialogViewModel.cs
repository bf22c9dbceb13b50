/*
 * Turns the dialog title into a list of coloured text runs for display. Each time TitleStr
 * changes, the base class hook calls SetTextContent, which pulls out at most one HTML-like span
 * carrying a color style. The text around that span gets a default dark colour.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Models;
using StorageService.UICore.Models.Enum;

namespace StorageService.UICore.ViewModels.Dialogs;

public partial class StyleDialogViewModel : BaseDialogViewModel
{
    [ObservableProperty]
    private ObservableCollection<TextModel> textCollection;

    //string content is format of html tag
    //<span style = "color:#1A73E8;">Project-1</span> is a new project.
    //<span style = "color:#1A73E8;">Project-2</span> is a project opened.
    public StyleDialogViewModel(DialogStyle style = DialogStyle.UseBtnCancelOk) : base(style)
    {
        textCollection = new ObservableCollection<TextModel>();
    }
    

    /// <summary>
    /// Runs after every title change; runs are appended to TextCollection, and it is not cleared
    /// here.
    /// </summary>
    protected override void OnTitleStrUpdated(string value)
    {
        SetTextContent(value);
    }

    private void SetTextContent(string? text)
    {
        if (text == null) return;

        var strList = new List<TextModel>();
        bool isTagged = false;

        // Only the first span is parsed; any later span markup stays in the trailing plain text.
        int spantagStart = text.IndexOf("<span ");
        if (spantagStart != -1)
        {
            if (spantagStart > 0)
            {
                strList.Add(new TextModel(text.Substring(0, spantagStart), "#202124"));
            }
            // Count() on a string counts its characters, so this skips the 6 characters of the
            // opening tag.
            int colorstringStart = spantagStart + "<span ".Count();
            int styletextStart = text.IndexOf(">", colorstringStart + 1);

            if (styletextStart != -1)
            {
                var colorstring = text.Substring(colorstringStart, styletextStart - colorstringStart);
                int spantagEnd = text.IndexOf("</span>", styletextStart + 1);

                if (spantagEnd != -1)
                {
                    var spanText = text.Substring(styletextStart + 1, spantagEnd - styletextStart - 1);
                    // The closing tag is 7 characters, so lastStart lands on its final '>' and the
                    // tail begins one character later.
                    int lastStart = spantagEnd + ("</span>".Count() - 1);

                    // Split on '=' then ':' picks the colour; "color:#1A73E8;" yields "#1A73E8".
                    var csplit = colorstring.Split("=");

                    if (csplit.Count() >= 2)
                    {
                        var colorParts = csplit[1].Trim().Trim('"').Split(":");

                        if (colorParts.Count() >= 2)
                        {
                            if (colorParts[0].Trim() == "color")
                            {
                                strList.Add(new TextModel(spanText, colorParts[1].Trim().TrimEnd(';')));
                            }

                            // For the constructor's first example, the span run is "Project-1" in
                            // "#1A73E8" and the tail " is a new project." gets "#202124"; the tail
                            // is added only if characters follow the closing tag.
                            if (lastStart < (text.Count() - 1))
                            {
                                strList.Add(new TextModel(text.Substring(lastStart + 1), "#202124"));
                            }
                            isTagged = true;
                        }
                    }
                }
            }
        }

        // Text with no span, or with a span that lacks '>', '</span>', '=' or a colon, is shown
        // whole in the default colour, markup included.
        if (!isTagged)
        {
            TextCollection.Add(new TextModel(text, "#202124"));
            return;
        }

        foreach (var strItem in strList)     
        {
            TextCollection.Add(strItem);
        }
    }
}
