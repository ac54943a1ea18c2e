/*
 * A read-only column that users cannot reorder, resize or sort, showing each row's 1-based
 * position in the grid's items, centred and in grey.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Lantatro.App.Controls
{
    public class DataGridIndexColumn : DataGridTextColumn
    {
        public DataGridIndexColumn()
        {
            CanUserReorder = false;
            CanUserResize = false;
            CanUserSort = false;
            IsReadOnly = true;
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            // A cell that already holds a TextBlock is reused rather than replaced.
            var cellContent = cell.Content as TextBlock ?? new TextBlock();

            cellContent.HorizontalAlignment = HorizontalAlignment.Center;
            // IndexOf finds the item's current place, so the third item shows 3. If the same
            // object appears twice, both rows show its first position.
            cellContent.Text = string.Format("{0}", DataGridOwner.Items.IndexOf(dataItem) + 1);
            cellContent.Foreground = new SolidColorBrush(Color.FromRgb(166, 166, 166));

            return cellContent;
        }
    }
}
