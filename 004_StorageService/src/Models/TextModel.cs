/*
 * Pairs text with a color code; the constructor uses #202124 when no color is passed.
 */
namespace Models
{
    public class TextModel
    {
        public string? TextContent { get; set; }
        public string ColorCode { get; set; }

        public TextModel(string textContent, string colorCode = "#202124")
        {
            TextContent = textContent;
            ColorCode = colorCode;
        }

    }
}
