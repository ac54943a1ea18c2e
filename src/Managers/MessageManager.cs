/*
 * Short messages shown to the user for three seconds in the shell's message area, coloured by
 * their kind with the theme's brushes.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Lantatro.App.Managers
{
    public static class MessageManager
    {
        public static ObservableCollection<UIElement> Messages { get; } = new ObservableCollection<UIElement>();

        public static void Success(string message) => Show(message, "SuccessBrush");

        public static void Warning(string message) => Show(message, "WarningBrush");

        public static void Info(string message) => Show(message, "InfoBrush");

        private static void Show(string message, string brush)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var item = new Border
                {
                    Background = Application.Current.Resources[brush] as Brush,
                    Padding = new Thickness(12, 6, 12, 6),
                    Margin = new Thickness(4),
                    Child = new TextBlock { Text = message, Foreground = Brushes.White }
                };
                Messages.Add(item);
                var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
                timer.Tick += (_, _) =>
                {
                    timer.Stop();
                    Messages.Remove(item);
                };
                timer.Start();
            });
        }
    }
}
