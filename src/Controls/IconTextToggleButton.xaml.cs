/*
 * A ToggleButton subclass that adds four dependency properties holding the text and Material icon
 * for the checked and unchecked states. Nothing here reads IsChecked; the values are stored so
 * that styles, templates and bindings can choose between them.
 */
using MahApps.Metro.IconPacks;
using System.Windows;
using System.Windows.Controls;

namespace Lantatro.App.Controls
{
    /// <summary>
    /// IconTextToggleButton.xaml 的交互逻辑
    /// </summary>
    public partial class IconTextToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
        /// <summary>
        /// Registered without metadata, so the text defaults to null and a change runs no callback
        /// in this class.
        /// </summary>
        public static readonly DependencyProperty CheckedTextProperty =
            DependencyProperty.Register("CheckedText", typeof(string), typeof(IconTextToggleButton));

        public static readonly DependencyProperty UncheckedTextProperty =
            DependencyProperty.Register("UncheckedText", typeof(string), typeof(IconTextToggleButton));

        /// <summary>
        /// Also registered without metadata, so the icon holds the enum's default value until it is
        /// set.
        /// </summary>
        public static readonly DependencyProperty CheckedIconProperty =
            DependencyProperty.Register("CheckedIcon", typeof(PackIconMaterialKind), typeof(IconTextToggleButton));

        public static readonly DependencyProperty UncheckedIconProperty =
            DependencyProperty.Register("UncheckedIcon", typeof(PackIconMaterialKind), typeof(IconTextToggleButton));

        /// <summary>
        /// The wrapper only forwards to GetValue and SetValue. XAML and bindings reach the
        /// dependency property directly, so any logic added here would be skipped.
        /// </summary>
        public string CheckedText
        {
            get
            {
                return (string)GetValue(CheckedTextProperty);
            }

            set
            {
                SetValue(CheckedTextProperty, value);
            }
        }

        public string UncheckedText
        {
            get
            {
                return (string)GetValue(UncheckedTextProperty);
            }

            set
            {
                SetValue(UncheckedTextProperty, value);
            }
        }

        public PackIconMaterialKind CheckedIcon
        {
            get
            {
                return (PackIconMaterialKind)GetValue(CheckedIconProperty);
            }

            set
            {
                SetValue(CheckedIconProperty, value);
            }
        }

        public PackIconMaterialKind UncheckedIcon
        {
            get
            {
                return (PackIconMaterialKind)GetValue(UncheckedIconProperty);
            }

            set
            {
                SetValue(UncheckedIconProperty, value);
            }
        }

        /// <summary>
        /// InitializeComponent loads the markup, whose root ToggleButton matches this class's base
        /// type.
        /// </summary>
        public IconTextToggleButton()
        {
            InitializeComponent();
        }
    }
}
