/*
 * Callback shape that receives the Sync11 item to remove and returns nothing.
 */
namespace StorageService.UICore.ViewModels.Settings.Sync11;
public delegate void removeItemCB(Sync11ItemViewModel item);
