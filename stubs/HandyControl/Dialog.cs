/*
 * Stand-in for HandyControl's dialogs: a panel named by the attached Token hosts them, each shown
 * centred over a dimmed layer that covers the window and takes its clicks until closed. The
 * extensions give the dialog's view model its values and wait for its result, which is read once
 * the view model's CloseAction runs.
 */
using HandyControl.Controls;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace HandyControl.Controls
{
    public class Window : System.Windows.Window
    {
    }

    public class Dialog : ContentControl
    {
        private static readonly Dictionary<string, Panel> _containers = new Dictionary<string, Panel>();

        public static readonly DependencyProperty TokenProperty = DependencyProperty.RegisterAttached(
            "Token", typeof(string), typeof(Dialog), new PropertyMetadata(null, (element, e) => _containers[(string)e.NewValue] = (Panel)element));

        public static string GetToken(DependencyObject element) => (string)element.GetValue(TokenProperty);

        public static void SetToken(DependencyObject element, string value) => element.SetValue(TokenProperty, value);

        private static readonly ControlTemplate _template = CreateTemplate();

        private Panel _container;

        /// <summary>
        /// A border that draws the background around the content, placed by the content alignments.
        /// </summary>
        private static ControlTemplate CreateTemplate()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            presenter.SetValue(HorizontalAlignmentProperty, new TemplateBindingExtension(HorizontalContentAlignmentProperty));
            presenter.SetValue(VerticalAlignmentProperty, new TemplateBindingExtension(VerticalContentAlignmentProperty));
            border.AppendChild(presenter);
            return new ControlTemplate(typeof(Dialog)) { VisualTree = border };
        }

        public static Dialog Show(object content, string token)
        {
            var dialog = new Dialog
            {
                Template = _template,
                Content = content,
                Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)),
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                _container = _containers[token]
            };
            dialog._container.Children.Add(dialog);
            return dialog;
        }

        public void Close()
        {
            _container.Children.Remove(this);
        }
    }
}

namespace HandyControl.Tools.Extension
{
    public interface IDialogResultable<T>
    {
        T Result { get; set; }

        Action CloseAction { get; set; }
    }

    public static class DialogExtension
    {
        public static Dialog Initialize<TViewModel>(this Dialog dialog, Action<TViewModel> configure)
        {
            configure((TViewModel)((FrameworkElement)dialog.Content).DataContext);
            return dialog;
        }

        public static Task<TResult> GetResultAsync<TResult>(this Dialog dialog)
        {
            var completion = new TaskCompletionSource<TResult>();
            var viewModel = (IDialogResultable<TResult>)((FrameworkElement)dialog.Content).DataContext;
            viewModel.CloseAction = () =>
            {
                dialog.Close();
                completion.TrySetResult(viewModel.Result);
            };
            return completion.Task;
        }
    }
}

namespace HandyControl.Data
{
    public class FunctionEventArgs<T> : RoutedEventArgs
    {
        public FunctionEventArgs(RoutedEvent routedEvent, object source, T info) : base(routedEvent, source)
        {
            Info = info;
        }

        public T Info { get; }
    }
}
