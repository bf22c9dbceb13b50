/*
 * Pairs an optional window name with a show-or-hide flag.
 */
namespace Models
{
    internal class ShowWindowModel
    {
        public string? WindowName { get; set; }
        public bool IsShow { get; set; }
    }
}
