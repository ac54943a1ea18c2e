/*
 * Stand-in for MahApps.Metro.IconPacks' Material icons. It draws no vector glyph: the icon shows
 * the name of its kind as text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/iconpacks", "MahApps.Metro.IconPacks")]

namespace MahApps.Metro.IconPacks
{
    public enum PackIconMaterialKind
    {
        None,
        Account,
        Brightness4,
        Information,
        MessageQuestion,
        Translate,
        WindowClose,
        WindowMaximize,
        WindowMinimize
    }

    public class PackIconMaterial : TextBlock
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register("Kind", typeof(PackIconMaterialKind), typeof(PackIconMaterial),
            new PropertyMetadata(PackIconMaterialKind.None, (d, e) => ((PackIconMaterial)d).Text = $"{e.NewValue}"));

        public PackIconMaterialKind Kind { get => (PackIconMaterialKind)GetValue(KindProperty); set => SetValue(KindProperty, value); }
    }
}
