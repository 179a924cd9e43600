// Stand-in for Blend Interactions (Microsoft.Expression.Interactivity.Core; not served by any registry): DataTrigger, ChangePropertyAction, GoToStateAction as the XAML uses them.
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Media;
using TriggerAction = System.Windows.Interactivity.TriggerAction;
using TriggerBase = System.Windows.Interactivity.TriggerBase;

namespace Microsoft.Expression.Interactivity.Core
{
    /// <summary>Fires when the bound value comes to equal Value.</summary>
    public class DataTrigger : TriggerBase
    {
        public static readonly DependencyProperty BindingProperty =
            DependencyProperty.Register("Binding", typeof(object), typeof(DataTrigger), new PropertyMetadata(null, (d, e) => ((DataTrigger)d).Evaluate()));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(DataTrigger), new PropertyMetadata(null, (d, e) => ((DataTrigger)d).Evaluate()));

        public object Binding
        {
            get => GetValue(BindingProperty);
            set => SetValue(BindingProperty, value);
        }

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        protected override void OnAttached() => Evaluate();

        void Evaluate()
        {
            if (AssociatedObject == null || Binding == null) return;
            // XAML gives Value as text: compared as text with the bound value (an enum by its name).
            if (Equals(Binding, Value) || string.Equals(Convert.ToString(Binding), Convert.ToString(Value), StringComparison.Ordinal))
                InvokeActions(Binding);
        }

        protected override Freezable CreateInstanceCore() => new DataTrigger();
    }

    /// <summary>Sets PropertyName of the element named TargetName (else the trigger's element) to Value.</summary>
    public class ChangePropertyAction : TriggerAction
    {
        public string TargetName { get; set; }
        public string PropertyName { get; set; }
        public object Value { get; set; }

        protected override void Invoke(object parameter)
        {
            object target = AssociatedObject;
            if (!string.IsNullOrEmpty(TargetName))
                target = (AssociatedObject as FrameworkElement)?.FindName(TargetName);
            if (target == null) return;
            PropertyInfo property = target.GetType().GetProperty(PropertyName);
            if (property == null)
                throw new ArgumentException("no property " + PropertyName + " on " + target.GetType().Name);
            object value = Value;
            if (value != null && !property.PropertyType.IsInstanceOfType(value))
                value = TypeDescriptor.GetConverter(property.PropertyType).ConvertFrom(value);
            property.SetValue(target, value, null);
        }

        protected override Freezable CreateInstanceCore() => new ChangePropertyAction();
    }

    /// <summary>Moves the nearest element that declares visual state groups to StateName.</summary>
    public class GoToStateAction : TriggerAction
    {
        public string StateName { get; set; }
        public bool UseTransitions { get; set; } = true;

        protected override void Invoke(object parameter)
        {
            for (DependencyObject d = AssociatedObject; d != null; d = VisualTreeHelper.GetParent(d))
            {
                if (d is FrameworkElement element && VisualStateManager.GetVisualStateGroups(element)?.Count > 0)
                {
                    VisualStateManager.GoToElementState(element, StateName, UseTransitions);
                    return;
                }
            }
        }

        protected override Freezable CreateInstanceCore() => new GoToStateAction();
    }
}
