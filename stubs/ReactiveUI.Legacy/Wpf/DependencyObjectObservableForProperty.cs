// Stand-in for ReactiveUI.WPF's observation of dependency properties (ReactiveUI.WPF is not served here).
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using DependencyProperty = System.Windows.DependencyProperty;

namespace ReactiveUI
{
    /// <summary>
    /// Lets WhenAnyValue follow a dependency property of a WPF object (a view's ViewModel,
    /// ActualWidth, IsMouseOver): each change of its value is a notification. Other types are
    /// left to ReactiveUI's own observers; they are told apart by name, so that asking about
    /// them loads no WPF type.
    /// </summary>
    public class DependencyObjectObservableForProperty : ICreatesObservableForProperty
    {
        public int GetAffinityForObject(Type type, string propertyName, bool beforeChanged = false)
        {
            // Above plain properties (1), below INotifyPropertyChanged (5).
            return !beforeChanged && IsDependencyObject(type) && HasDependencyProperty(type, propertyName) ? 4 : 0;
        }

        public IObservable<IObservedChange<object, object>> GetNotificationForProperty(object sender, Expression expression, string propertyName, bool beforeChanged = false, bool suppressWarnings = false)
        {
            var descriptor = DependencyPropertyDescriptor.FromProperty(FindProperty(sender.GetType(), propertyName), sender.GetType());

            return Observable.Create<IObservedChange<object, object>>(observer =>
            {
                EventHandler changed = (s, e) => observer.OnNext(new ObservedChange<object, object>(sender, expression, default));
                descriptor.AddValueChanged(sender, changed);
                return Disposable.Create(() => descriptor.RemoveValueChanged(sender, changed));
            });
        }

        private static bool IsDependencyObject(Type type)
        {
            for (; type != null; type = type.BaseType)
            {
                if (type.FullName == "System.Windows.DependencyObject")
                {
                    return true;
                }
            }

            return false;
        }

        private static bool HasDependencyProperty(Type type, string propertyName)
        {
            return FindProperty(type, propertyName) != null;
        }

        /// <summary>The public static field propertyName + "Property" of the type or a base type.</summary>
        private static DependencyProperty FindProperty(Type type, string propertyName)
        {
            return type.GetField(propertyName + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as DependencyProperty;
        }
    }
}
