using System.Windows;
using System.Windows.Controls;

namespace BelviTec.ViewModels
{
    /// <summary>
    /// Represents a layout column in a layout manager.
    /// </summary>
    public abstract class LayoutColumn
    {
        /// <summary>
        /// Gets whether the specified column has a non-default value for the specified dependency property.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <param name="dp">The dependency property.</param>
        /// <returns>True if the column has a non-default value for the dependency property; false otherwise.</returns>
        protected static bool HasPropertyValue(GridViewColumn column, DependencyProperty dp)
        {
            if (column == null)
            {
                throw new System.ArgumentNullException(nameof(column));
            }
            object value = column.ReadLocalValue(dp);

            if (value != null && value.GetType() == dp.PropertyType)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the width of the specified column.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <param name="dp">The dependency property.</param>
        /// <returns>The local width value, or null if none is set.</returns>
        protected static double? GetColumnWidth(GridViewColumn column, DependencyProperty dp)
        {
            if (column == null)
            {
                throw new System.ArgumentNullException(nameof(column));
            }

            object value = column.ReadLocalValue(dp);

            if (value != null && value.GetType() == dp.PropertyType)
            {
                return (double)value;
            }
            return null;
        }
    }
}
