/*
 * States a navigation reports, from Processing to a final outcome or Unknow.
 */
namespace Models.Enum;

public enum NavigateStatus
{
    Processing,
    Succeeded,
    Failed,
    Cancelled,
    Unknow
}
