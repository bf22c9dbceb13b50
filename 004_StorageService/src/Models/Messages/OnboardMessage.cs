/*
 * Three message types: one carries the target page given to its constructor, and the other two
 * hold no data, so only their type tells them apart.
 */
namespace Models.Messages
{
    public class OnboardNavigationMessage
    {
        public string TargetPage { get; set; }
        
        public OnboardNavigationMessage(string targetPage)
        {
            TargetPage = targetPage;
        }
    }

    public class OnboardCompleteMessage
    {
        public OnboardCompleteMessage()
        {
        }
    }
    
    public class OnboardWindowOpened
    {
        public OnboardWindowOpened()
        {
        }
    }
}
