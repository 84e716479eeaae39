// Stand-in for Prism.Mvvm.ViewModelLocator (Prism 7): plain stand-in, gives a view the view model registered for it,
// or the one its name points to (Views.XView -> ViewModels.XViewModel), resolved through the container.
using System;
using System.Collections.Generic;
using System.Windows;
using Prism.Ioc;

namespace Prism.Mvvm
{
    public static class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
            "AutoWireViewModel", typeof(bool?), typeof(ViewModelLocator), new PropertyMetadata(null, OnAutoWireViewModelChanged));

        public static bool? GetAutoWireViewModel(DependencyObject obj) => (bool?)obj.GetValue(AutoWireViewModelProperty);

        public static void SetAutoWireViewModel(DependencyObject obj, bool? value) => obj.SetValue(AutoWireViewModelProperty, value);

        private static void OnAutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is true && d is FrameworkElement view)
            {
                ViewModelLocationProvider.Wire(view);
            }
        }
    }

    internal static class ViewModelLocationProvider
    {
        private static readonly Dictionary<Type, Type> _viewModels = new Dictionary<Type, Type>();

        public static void Register(Type viewType, Type viewModelType)
        {
            _viewModels[viewType] = viewModelType;
        }

        /// <summary>
        /// Gives a view without a DataContext of its own its view model. A view that turned wiring off keeps none.
        /// </summary>
        public static void AutoWire(object view)
        {
            if (view is FrameworkElement element
                && ViewModelLocator.GetAutoWireViewModel(element) != false
                && element.ReadLocalValue(FrameworkElement.DataContextProperty) == DependencyProperty.UnsetValue)
            {
                Wire(element);
            }
        }

        public static void Wire(FrameworkElement view)
        {
            var viewModelType = GetViewModelType(view.GetType());
            if (viewModelType == null)
            {
                return;
            }

            view.DataContext = ContainerLocator.Container != null
                ? ContainerLocator.Container.Resolve(viewModelType)
                : Activator.CreateInstance(viewModelType);
        }

        private static Type GetViewModelType(Type viewType)
        {
            if (_viewModels.TryGetValue(viewType, out var registered))
            {
                return registered;
            }

            var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            name += name.EndsWith("View", StringComparison.Ordinal) ? "Model" : "ViewModel";
            return viewType.Assembly.GetType(name);
        }
    }
}
