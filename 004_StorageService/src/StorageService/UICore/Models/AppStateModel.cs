/*
 * Holds app state: the toolkit generates an observable AccountData property from the accountData
 * field, and IsLogin derives sign-in status from it.
 */
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;

namespace StorageService.UICore.Models;

/// <summary>
/// アプリケーションの状態情報
/// </summary>
public partial class AppStateModel : ObservableObject
{
    /// <summary>
    /// アカウント情報
    /// </summary>
    [ObservableProperty]
    public AccountDataModel? accountData;

    /// <summary>
    /// サインイン状況
    /// </summary>
    public bool IsLogin
    {
        get
        {
            // Computed on each read rather than stored, so a null AccountData means signed out.
            return AccountData != null;
        }
    }
}
