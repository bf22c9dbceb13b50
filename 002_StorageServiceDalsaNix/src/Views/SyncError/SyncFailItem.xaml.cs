/*
 * Code-behind for a control that shows one failed sync item. It holds a file name, description,
 * helper URL, key, directory flag and commands to remove, navigate and LocaleLocalFileCommand as
 * dependency properties. Bindings and C# code share one store through GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace StorageService.DalsaNix.Views.SyncError;
public partial class SyncFailItem
{
    #region "Binding Properties"
    /// <summary>
    /// Registered names must match their wrapper properties for XAML to resolve them; without
    /// metadata, these default to null.
    /// </summary>
    public static readonly DependencyProperty FileNameProperty = DependencyProperty.Register("FileName", typeof(string), typeof(SyncFailItem));
    public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(SyncFailItem));
    public static readonly DependencyProperty HelperUrlProperty = DependencyProperty.Register("HelperUrl", typeof(string), typeof(SyncFailItem));
    public static readonly DependencyProperty RemoveCommandProperty = DependencyProperty.Register("RemoveCommand", typeof(ICommand), typeof(SyncFailItem));
    public static readonly DependencyProperty RemoveCommandParamProperty = DependencyProperty.Register("RemoveCommandParam", typeof(object), typeof(SyncFailItem));
    public static readonly DependencyProperty NavigateCommandProperty = DependencyProperty.Register("NavigateCommand", typeof(ICommand), typeof(SyncFailItem));
    public static readonly DependencyProperty LocaleLocalFileCommandProperty = DependencyProperty.Register("LocaleLocalFileCommand", typeof(ICommand), typeof(SyncFailItem));
    public static readonly DependencyProperty KeyProperty = DependencyProperty.Register("Key", typeof(string), typeof(SyncFailItem));
    /// <summary>
    /// Only this property has a default, false; without it, the bool cast in the getter would throw
    /// on an unset value, since null cannot be unboxed.
    /// </summary>
    public static readonly DependencyProperty IsDirectoryProperty = DependencyProperty.Register("IsDirectory", typeof(bool), typeof(SyncFailItem), new PropertyMetadata(false));

    /// <summary>
    /// Bindings call SetValue directly and skip these wrappers, so a setter must hold no logic;
    /// required only forces C# object initializers to set each property.
    /// </summary>
    public required string FileName
    {
        get
        {
            return (string)GetValue(FileNameProperty);
        }
        set
        {
            SetValue(FileNameProperty, value);
        }
    }

    public required string Description
    {
        get
        {
            return (string)GetValue(DescriptionProperty);
        }
        set
        {
            SetValue(DescriptionProperty, value);
        }
    }

    /// <summary>
    /// Kept as a plain string; nothing here checks or opens it.
    /// </summary>
    public required string HelperUrl
    {
        get
        {
            return (string)GetValue(HelperUrlProperty);
        }
        set
        {
            SetValue(HelperUrlProperty, value);
        }
    }

    public required ICommand RemoveCommand
    {
        get
        {
            return (ICommand)GetValue(RemoveCommandProperty);
        }
        set
        {
            SetValue(RemoveCommandProperty, value);
        }
    }

    /// <summary>
    /// Typed object, so any value can be stored; while unset, it reads null.
    /// </summary>
    public required object RemoveCommandParam
    {
        get
        {
            return GetValue(RemoveCommandParamProperty);
        }
        set
        {
            SetValue(RemoveCommandParamProperty, value);
        }
    }

    /// <summary>
    /// Each command is stored as given; none is run here.
    /// </summary>
    public required ICommand NavigateCommand
    {
        get
        {
            return (ICommand)GetValue(NavigateCommandProperty);
        }
        set
        {
            SetValue(NavigateCommandProperty, value);
        }
    }

    public required ICommand LocaleLocalFileCommand
    {
        get
        {
            return (ICommand)GetValue(LocaleLocalFileCommandProperty);
        }
        set
        {
            SetValue(LocaleLocalFileCommandProperty, value);
        }
    }

    public required string Key
    {
        get
        {
            return (string)GetValue(KeyProperty);
        }
        set
        {
            SetValue(KeyProperty, value);
        }
    }

    public required bool IsDirectory
    {
        get
        {
            return (bool)GetValue(IsDirectoryProperty);
        }
        set
        {
            SetValue(IsDirectoryProperty, value);
        }
    }
    #endregion

    /// <summary>
    /// Values from an object initializer are applied after InitializeComponent has loaded the
    /// markup.
    /// </summary>
    public SyncFailItem()
    {
        InitializeComponent();
    }
}
