// Stand-in for the Microsoft.Xaml.Behaviors.Wpf package, which is not served here: only what the
// app's code and XAML use, a Behavior<T> and the Interaction.Behaviors attached collection that
// attaches it (written from its callers, not from the package).
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]

namespace Microsoft.Xaml.Behaviors;

/// <summary>
/// What BehaviorCollection calls when a behavior is added to or removed from an element.
/// </summary>
public abstract class Behavior
{
    internal abstract void Attach(DependencyObject associatedObject);
    internal abstract void Detach();
}

/// <summary>
/// A behavior for elements of type T: OnAttached runs once AssociatedObject is set, OnDetaching
/// before it is cleared.
/// </summary>
public abstract class Behavior<T> : Behavior where T : DependencyObject
{
    protected T AssociatedObject { get; private set; } = null!;

    internal override void Attach(DependencyObject associatedObject)
    {
        AssociatedObject = (T)associatedObject;
        OnAttached();
    }

    internal override void Detach()
    {
        OnDetaching();
        AssociatedObject = null!;
    }

    protected virtual void OnAttached() { }

    protected virtual void OnDetaching() { }
}

/// <summary>
/// The behaviors of one element; each is attached to that element as it is added.
/// </summary>
public sealed class BehaviorCollection(DependencyObject owner) : Collection<Behavior>
{
    protected override void InsertItem(int index, Behavior item)
    {
        base.InsertItem(index, item);
        item.Attach(owner);
    }

    protected override void RemoveItem(int index)
    {
        this[index].Detach();
        base.RemoveItem(index);
    }
}

/// <summary>
/// The attached property i:Interaction.Behaviors. XAML adds its items to the collection that
/// GetBehaviors creates on first use. It is registered under another name than the accessor's, as
/// XAML would otherwise read the (still null) property directly instead of calling GetBehaviors.
/// </summary>
public static class Interaction
{
    private static readonly DependencyProperty BehaviorsProperty =
        DependencyProperty.RegisterAttached("AttachedBehaviors", typeof(BehaviorCollection), typeof(Interaction));

    public static BehaviorCollection GetBehaviors(DependencyObject obj)
    {
        if (obj.GetValue(BehaviorsProperty) is not BehaviorCollection behaviors)
        {
            behaviors = new BehaviorCollection(obj);
            obj.SetValue(BehaviorsProperty, behaviors);
        }
        return behaviors;
    }
}
