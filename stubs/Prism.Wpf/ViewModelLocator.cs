/*
 * Stand-in for Prism's view model locator: AutoWireViewModel sets a view's DataContext to the view
 * model named after it (Views.XView -> ViewModels.XViewModel), built by the container.
 */
using Prism.Ioc;
using System.Windows;

namespace Prism.Mvvm
{
    public static class ViewModelLocator
    {
        public static IContainerProvider Container { get; set; }

        public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
            "AutoWireViewModel", typeof(bool), typeof(ViewModelLocator), new PropertyMetadata(false, OnAutoWireViewModelChanged));

        public static bool GetAutoWireViewModel(DependencyObject element) => (bool)element.GetValue(AutoWireViewModelProperty);

        public static void SetAutoWireViewModel(DependencyObject element, bool value) => element.SetValue(AutoWireViewModelProperty, value);

        private static void OnAutoWireViewModelChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is true && element is FrameworkElement view && Container is not null)
            {
                var type = view.GetType();
                var name = type.FullName.Replace(".Views.", ".ViewModels.") + "Model";
                view.DataContext = Container.Resolve(type.Assembly.GetType(name, true));
            }
        }
    }
}
