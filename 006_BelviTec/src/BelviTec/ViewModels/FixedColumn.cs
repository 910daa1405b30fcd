using System.Windows;
using System.Windows.Controls;

namespace BelviTec.ViewModels
{
    /// <summary>
    /// The FixedColumn utility class allows a GridViewColumn to have its column width 'frozen' so
    /// that it will be protected from ListView size changes.
    /// </summary>
    public sealed class FixedColumn : LayoutColumn
    {
        /// <summary>
        /// Only the static members are meant for use.
        /// </summary>
        private FixedColumn()
        {
            // Prevent this class from being instantiated
        }

        /// <summary>
        /// Attached read-only Width property identifier.
        /// </summary>
        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.RegisterAttached(
                "Width",
                typeof(double),
                typeof(FixedColumn));

        /// <summary>
        /// Gets the value assigned to the Width attached property. Note that the Width attached property
        /// supports the 'inherits' property value resolution mechanism; if it is not assigned on the
        /// given object then the call to GetValue will gain its value from its parent.
        /// </summary>
        /// <param name="obj">The target object on which the Width attached property may be defined.</param>
        /// <returns>The value assigned to the Width attached property.</returns>
        public static double GetWidth(DependencyObject obj)
        {
            // Registered without metadata, so the default is 0.0 and an unset width reads 0. Use
            // IsFixedColumn to tell it from an explicit 0.
            return (double)obj.GetValue(WidthProperty);
        }

        /// <summary>
        /// Assigns the width to the Width attached property.
        /// </summary>
        /// <param name="obj">The target object on which the Width attached property should be assigned.</param>
        /// <param name="width">The width value to assign.</param>
        public static void SetWidth(DependencyObject obj, double width)
        {
            obj.SetValue(WidthProperty, width);
        }

        /// <summary>
        /// Checks if the value of a column's Width attached property has been explicitly assigned.
        /// </summary>
        /// <returns>True if an explicit value has been assigned to the Width property of the column; otherwise false.</returns>
        public static bool IsFixedColumn(GridViewColumn column)
        {
            // A null column counts as not fixed rather than throwing.
            if (column == null)
            {
                return false;
            }

            return HasPropertyValue(column, WidthProperty);
        }

        /// <summary>
        /// Retrieves the column width assigned to the column.
        /// </summary>
        /// <param name="column">The column on which the Width property should be retrieved.</param>
        /// <returns>
        /// Null, if no Width attached property has been set explicitly on the column; otherwise,
        /// the value of the Width attached property.
        /// </returns>
        public static double? GetFixedWidth(GridViewColumn column)
        {
            return GetColumnWidth(column, WidthProperty);
        }

        /// <summary>
        /// Sets the width for the provided GridViewColumn object. Defining the width attached property
        /// prevents the width of the column from resizing when a ListView is resized.
        /// </summary>
        /// <param name="gridViewColumn">The column to define the width for.</param>
        /// <param name="width">The width of the column.</param>
        /// <returns>The column on which the width has been defined.</returns>
        public static GridViewColumn ApplyWidth(GridViewColumn gridViewColumn, double width)
        {
            SetWidth(gridViewColumn, width);
            // Returns the same column so the call can be used inline when building columns.
            return gridViewColumn;
        }
    }
}
