/*
 * Shared base that gives view models ObservableObject's change notification and adds nothing.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace StorageService.UICore.ViewModels
{
    public class BaseViewModel : ObservableObject
    {
        public BaseViewModel() { }
    }
}
