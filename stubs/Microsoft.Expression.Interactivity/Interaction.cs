// Stand-in for Blend Interactivity (System.Windows.Interactivity; not served by any registry): Interaction.Triggers, EventTrigger and the trigger/action bases the XAML uses.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Animation;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactivity", "System.Windows.Interactivity")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactions", "Microsoft.Expression.Interactivity.Core")]

namespace System.Windows.Interactivity
{
    public static class Interaction
    {
        // Registered under another name so XAML adds to the collection GetTriggers hands out.
        public static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction));

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection { AssociatedObject = obj };
                // A Freezable set as a property value gets the element as inheritance context,
                // so bindings on the triggers find the element's DataContext.
                obj.SetValue(TriggersProperty, triggers);
            }
            return triggers;
        }
    }

    public class TriggerCollection : FreezableCollection<TriggerBase>
    {
        public DependencyObject AssociatedObject { get; internal set; }

        public TriggerCollection()
        {
            ((System.Collections.Specialized.INotifyCollectionChanged)this).CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null)
                    foreach (TriggerBase trigger in e.NewItems)
                        trigger.Attach(AssociatedObject);
            };
        }

        protected override Freezable CreateInstanceCore() => new TriggerCollection();
    }

    public class TriggerActionCollection : FreezableCollection<TriggerAction>
    {
        protected override Freezable CreateInstanceCore() => new TriggerActionCollection();
    }

    /// <summary>Runs its actions when it fires.</summary>
    [ContentProperty("Actions")]
    public abstract class TriggerBase : Animatable
    {
        public static readonly DependencyProperty ActionsProperty =
            DependencyProperty.Register("ShadowActions", typeof(TriggerActionCollection), typeof(TriggerBase));

        protected TriggerBase()
        {
            SetValue(ActionsProperty, new TriggerActionCollection());
        }

        public TriggerActionCollection Actions => (TriggerActionCollection)GetValue(ActionsProperty);

        public DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject obj)
        {
            AssociatedObject = obj;
            OnAttached();
        }

        protected virtual void OnAttached() { }

        protected void InvokeActions(object parameter)
        {
            foreach (TriggerAction action in Actions)
                action.Invoke(AssociatedObject, parameter);
        }
    }

    public abstract class TriggerAction : Animatable
    {
        internal void Invoke(DependencyObject associatedObject, object parameter)
        {
            AssociatedObject = associatedObject;
            Invoke(parameter);
        }

        protected DependencyObject AssociatedObject { get; private set; }

        protected abstract void Invoke(object parameter);
    }

    /// <summary>Fires on the named event of the element it is attached to.</summary>
    public class EventTrigger : TriggerBase
    {
        public string EventName { get; set; } = "Loaded";

        protected override void OnAttached()
        {
            EventInfo info = AssociatedObject.GetType().GetEvent(EventName);
            if (info == null)
                throw new ArgumentException("no event " + EventName + " on " + AssociatedObject.GetType().Name);
            MethodInfo handler = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);
            info.AddEventHandler(AssociatedObject, Delegate.CreateDelegate(info.EventHandlerType, this, handler));
        }

        void OnEvent(object sender, EventArgs e) => InvokeActions(e);

        protected override Freezable CreateInstanceCore() => new EventTrigger();
    }
}
