/*
 * Holds one catalog-tree node, either a library category or a book, and converts it to its name
 * for WPF bindings.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;


namespace UsersManager
{
    public class Catalog
    {
        //库cata
        public int id;
        public int parent_id;
        public string name;
        public string type;
        /// <summary>
        /// IsLib separates library categories (true) from books (false). FindCat matches on it
        /// together with id.
        /// </summary>
        public bool IsLib;

        //图书cata
        public string time1;
        public string time2;
        public int shell_type;
        public int shell_position;
        public string default_dict;
    }

    /// <summary>
    /// Converts a Catalog to its name for display. ConvertBack returns the incoming value cast to
    /// Catalog.
    /// </summary>
    public class CatalogToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Catalog cat = (Catalog)value;
            return cat.name;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (Catalog)value;
        }
    }
}
