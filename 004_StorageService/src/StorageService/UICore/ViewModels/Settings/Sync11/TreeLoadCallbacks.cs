/*
 * Callback shapes for tree loading: one signals completion, one passes an error message.
 */
namespace StorageService.UICore.ViewModels.Settings.Sync11;
public delegate void LoadDone();
public delegate void ShowError(string err);
