namespace StorageService.UICore.Models.Enum;

/// <summary>
/// Onboarding pages reached by navigation; the window matches the member name.
/// </summary>
public enum OnboardPageType
{
    Page2
}
