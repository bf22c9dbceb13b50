/*
 * Code-behind for a control that shows one sync conflict. It exposes the file name, the old and
 * new names and dates, a remove command with its parameter, and a key as dependency properties.
 * Bindings and C# code read and write one shared store through GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace StorageService.DalsaNix.Views.SyncError;
public partial class SyncConflictItem
{
    #region "Binding Properties"

    /// <summary>
    /// Each registered name must match its wrapper property for XAML to resolve it; with no
    /// metadata, every value here defaults to null.
    /// </summary>
    public static readonly DependencyProperty FileNameProperty = DependencyProperty.Register("FileName", typeof(string), typeof(SyncConflictItem));
    public static readonly DependencyProperty OldFileNameProperty = DependencyProperty.Register("OldFileName", typeof(string), typeof(SyncConflictItem));
    public static readonly DependencyProperty NewFileNameProperty = DependencyProperty.Register("NewFileName", typeof(string), typeof(SyncConflictItem));
    public static readonly DependencyProperty OldFileDateProperty = DependencyProperty.Register("OldFileDate", typeof(string), typeof(SyncConflictItem));
    public static readonly DependencyProperty NewFileDateProperty = DependencyProperty.Register("NewFileDate", typeof(string), typeof(SyncConflictItem));
    public static readonly DependencyProperty RemoveCommandProperty = DependencyProperty.Register("RemoveCommand", typeof(ICommand), typeof(SyncConflictItem));
    public static readonly DependencyProperty RemoveCommandParamProperty = DependencyProperty.Register("RemoveCommandParam", typeof(object), typeof(SyncConflictItem));
    public static readonly DependencyProperty KeyProperty = DependencyProperty.Register("Key", typeof(string), typeof(SyncConflictItem));

    /// <summary>
    /// WPF bindings call SetValue directly and skip these wrappers, so logic put in a setter would
    /// not run for bound values; required only forces C# code that uses new with an object
    /// initializer to set the property.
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

    public required string OldFileName
    {
        get
        {
            return (string)GetValue(OldFileNameProperty);
        }
        set
        {
            SetValue(OldFileNameProperty, value);
        }
    }

    public required string NewFileName
    {
        get
        {
            return (string)GetValue(NewFileNameProperty);
        }
        set
        {
            SetValue(NewFileNameProperty, value);
        }
    }

    /// <summary>
    /// Dates are plain strings, so any formatting happens before they are set.
    /// </summary>
    public required string OldFileDate
    {
        get
        {
            return (string)GetValue(OldFileDateProperty);
        }
        set
        {
            SetValue(OldFileDateProperty, value);
        }
    }
    public required string NewFileDate
    {
        get
        {
            return (string)GetValue(NewFileDateProperty);
        }
        set
        {
            SetValue(NewFileDateProperty, value);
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

    #endregion

    /// <summary>
    /// InitializeComponent loads the markup; values set in an object initializer are applied after
    /// this constructor returns.
    /// </summary>
    public SyncConflictItem()
    {
        InitializeComponent();
    }
}
