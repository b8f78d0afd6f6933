// Stand-in for Prism.Forms/Prism.Core (Prism.Mvvm.ViewModelLocator, ViewModelLocationProvider): AutowireViewModel="True"
// builds the view's view-model (registered for the view, or by the Views -> ViewModels naming convention) and sets BindingContext.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty =
            BindableProperty.CreateAttached("AutowireViewModel", typeof(bool?), typeof(ViewModelLocator), null, propertyChanged: OnAutowireViewModelChanged);

        public static bool? GetAutowireViewModel(BindableObject bindable)
        {
            return (bool?)bindable.GetValue(AutowireViewModelProperty);
        }

        public static void SetAutowireViewModel(BindableObject bindable, bool? value)
        {
            bindable.SetValue(AutowireViewModelProperty, value);
        }

        private static void OnAutowireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if ((bool?)newValue == true)
                ViewModelLocationProvider.AutoWireViewModelChanged(bindable, (view, viewModel) => ((BindableObject)view).BindingContext = viewModel);
        }
    }

    public static class ViewModelLocationProvider
    {
        private static readonly Dictionary<string, Type> _viewModels = new Dictionary<string, Type>();
        private static Func<object, Type, object> _factory = (view, type) => Activator.CreateInstance(type);

        public static void SetDefaultViewModelFactory(Func<object, Type, object> viewModelFactory)
        {
            _factory = viewModelFactory;
        }

        public static void Register(string viewTypeName, Type viewModelType)
        {
            _viewModels[viewTypeName] = viewModelType;
        }

        public static void AutoWireViewModelChanged(object view, Action<object, object> setDataContextCallback)
        {
            var viewType = view.GetType();
            if (!_viewModels.TryGetValue(viewType.ToString(), out var viewModelType))
            {
                var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
                viewModelType = viewType.Assembly.GetType(name + (name.EndsWith("View") ? "Model" : "ViewModel"));
            }
            if (viewModelType != null)
                setDataContextCallback(view, _factory(view, viewModelType));
        }
    }
}
