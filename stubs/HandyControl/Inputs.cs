/*
 * Stand-ins for HandyControl's NumericUpDown, PasswordBox and Pagination, built on WPF's own
 * controls: a number box clamped to its range, a password box whose password binds, and a pager
 * that raises PageUpdated with the new page.
 */
using HandyControl.Data;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace HandyControl.Controls
{
    public class NumericUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((NumericUpDown)d).Text = $"{e.NewValue}"));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(NumericUpDown), new PropertyMetadata(double.MinValue));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(NumericUpDown), new PropertyMetadata(double.MaxValue));

        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }

        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

        public NumericUpDown()
        {
            Text = "0";
        }

        /// <summary>
        /// A number out of range is clamped; any other text falls back to the value.
        /// </summary>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            Value = double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out var number) ? Math.Clamp(number, Minimum, Maximum) : Value;
            Text = $"{Value}";
        }
    }

    public class PasswordBox : ContentControl
    {
        public static readonly DependencyProperty UnsafePasswordProperty = DependencyProperty.Register("UnsafePassword", typeof(string), typeof(PasswordBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnUnsafePasswordChanged));

        private readonly System.Windows.Controls.PasswordBox _box = new System.Windows.Controls.PasswordBox();

        public string UnsafePassword { get => (string)GetValue(UnsafePasswordProperty); set => SetValue(UnsafePasswordProperty, value); }

        public PasswordBox()
        {
            Content = _box;
            _box.PasswordChanged += (_, _) => UnsafePassword = _box.Password;
        }

        private static void OnUnsafePasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = ((PasswordBox)d)._box;
            if (box.Password != (string)e.NewValue)
            {
                box.Password = (string)e.NewValue ?? string.Empty;
            }
        }
    }

    public class Pagination : StackPanel
    {
        public static readonly RoutedEvent PageUpdatedEvent = EventManager.RegisterRoutedEvent("PageUpdated", RoutingStrategy.Bubble,
            typeof(EventHandler<FunctionEventArgs<int>>), typeof(Pagination));

        public static readonly DependencyProperty PageIndexProperty = DependencyProperty.Register("PageIndex", typeof(int), typeof(Pagination),
            new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty MaxPageCountProperty = DependencyProperty.Register("MaxPageCount", typeof(int), typeof(Pagination), new PropertyMetadata(1));

        public event EventHandler<FunctionEventArgs<int>> PageUpdated { add => AddHandler(PageUpdatedEvent, value); remove => RemoveHandler(PageUpdatedEvent, value); }

        public int PageIndex { get => (int)GetValue(PageIndexProperty); set => SetValue(PageIndexProperty, value); }

        public int MaxPageCount { get => (int)GetValue(MaxPageCountProperty); set => SetValue(MaxPageCountProperty, value); }

        public Pagination()
        {
            Orientation = Orientation.Horizontal;
            var page = new TextBlock { Margin = new Thickness(8, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center };
            page.SetBinding(TextBlock.TextProperty, new MultiBinding
            {
                StringFormat = "{0} / {1}",
                Bindings = { new Binding(nameof(PageIndex)) { Source = this }, new Binding(nameof(MaxPageCount)) { Source = this } }
            });
            Children.Add(Button("<", -1));
            Children.Add(page);
            Children.Add(Button(">", 1));
        }

        private Button Button(string text, int step)
        {
            var button = new Button { Content = text, MinWidth = 28 };
            button.Click += (_, _) =>
            {
                var index = Math.Clamp(PageIndex + step, 1, Math.Max(MaxPageCount, 1));
                if (index != PageIndex)
                {
                    PageIndex = index;
                    RaiseEvent(new FunctionEventArgs<int>(PageUpdatedEvent, this, index));
                }
            };
            return button;
        }
    }
}
