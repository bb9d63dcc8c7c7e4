/*
 * Builds a WPF data grid whose fixed set of text columns is chosen by a content category, either
 * license rows or usage rows, and replaces the built-in sorting for four column headers with
 * custom comparers. The category is read once in OnInitialized, so it must be set before
 * initialization, and columns are built only for License and Usage. Clicking a handled header
 * flips its direction, installs a comparer on the default collection view of ItemsSource and
 * clears the arrows on other columns. The comparers parse count or bucket fields as integers and
 * put values that are not integers after numeric ones when ascending.
 */
using TorroVik.Model;
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace TorroVik.Core
{
    /// <summary>
    /// Selects which column set InitializeDataGrid builds; Custom, the property default, matches
    /// neither branch, so no columns are built for it.
    /// </summary>
    public enum DataContentCategories
    {
        License = 1,
        Usage = 2,
        Custom = 3
    }

    public class SLMDataGrid : DataGrid
    {
        /// <summary>
        /// Registered as an attached property owned by SLMDataGrid with Custom as its default; the
        /// DataContentType wrapper reads and writes this same property on the grid itself.
        /// </summary>
        public static readonly DependencyProperty GridDataContentTypeProperty =
            DependencyProperty.RegisterAttached
            (
                "GridDataContentType",
                typeof(DataContentCategories),
                typeof(SLMDataGrid),
                new PropertyMetadata(DataContentCategories.Custom)
            );

        public SLMDataGrid()
        {
            // Columns are built in code, so automatic generation is off; with it on, every public
            // item property would also appear as a column.
            AutoGenerateColumns = false;
            // Whole rows are selected, and Extended allows several rows to be selected with Shift
            // and Ctrl.
            SelectionUnit = DataGridSelectionUnit.FullRow;
            SelectionMode = DataGridSelectionMode.Extended;
        }

        public DataContentCategories DataContentType
        {
            get { return (DataContentCategories)GetValue(GridDataContentTypeProperty); }
            set { SetValue(GridDataContentTypeProperty, value); }
        }

        /// <summary>
        /// Columns are built here rather than in the constructor because values set in XAML,
        /// including DataContentType, are applied after construction but before initialization
        /// completes; a later change to DataContentType does not rebuild the columns.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            InitializeDataGrid();
        }

        /// <summary>
        /// Parses a color string such as "#4B4B4B" with the WPF ColorConverter, which throws for
        /// text it cannot parse.
        /// </summary>
        public Color GetColorFromHex(string hex)
        {
            return (Color)ColorConverter.ConvertFromString(hex);
        }

        private void InitializeDataGrid()
        {
            // The handler runs before the grid's own sort and can cancel it by setting Handled.
            Sorting += SLMDataGrid_Sorting;
            // Cell Style
            var convertedColor = GetColorFromHex("#4B4B4B");
            // Base cell style for the derived styles below: dark grey text, transparent background
            // and border, non-focusable cells and a margin of 5 left, 4 top, 5 right.
            var cellStyleTemplate = new Style(typeof(DataGridCell));
            // Each assignment inside a Setter call also sets the grid's own property, so the
            // grid's Foreground, Background and BorderBrush become the same brushes its cells use.
            cellStyleTemplate.Setters.Add(new Setter(ForegroundProperty, Foreground = new SolidColorBrush(convertedColor)));
            cellStyleTemplate.Setters.Add(new Setter(BackgroundProperty, Background = Brushes.Transparent));
            cellStyleTemplate.Setters.Add(new Setter(BorderBrushProperty, BorderBrush = Brushes.Transparent));
            // Non-focusable cells keep keyboard focus off single cells, matching full-row
            // selection.
            cellStyleTemplate.Setters.Add(new Setter(FocusableProperty, false));
            cellStyleTemplate.Setters.Add(new Setter(MarginProperty, new Thickness(5, 4, 5, 0)));

            // cellStyle adds nothing to the template but gives left-aligned columns their own
            // style based on it.
            var cellStyle = new Style(typeof(DataGridCell), cellStyleTemplate);
            var cellStyleRightAligned = new Style(typeof(DataGridCell), cellStyleTemplate);
            // TextBlock.TextAlignment is inherited by the TextBlock a text column displays, so
            // columns using this style show right-aligned values.
            cellStyleRightAligned.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
            var cellStyleCenterAligned = new Style(typeof(DataGridCell), cellStyleTemplate);
            cellStyleCenterAligned.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
            // End Cell Style

            if (DataContentCategories.License.Equals(DataContentType))
            {
                // LicenseName
                var textColumn1 = new DataGridTextColumn
                {
                    Header = "License Name",
                    Binding = new Binding("LicenseName"),
                    CellStyle = cellStyle
                };

                // In the License layout, columns appear in the order they are added: names and
                // bucket left-aligned, the four counts right-aligned, expiry date last.
                Columns.Add(textColumn1);

                // ProductName
                var textColumn2 = new DataGridTextColumn
                {
                    Header = "Product Name",
                    Binding = new Binding("ProductFamily"),
                    CellStyle = cellStyle
                };

                // The Product Name header here is bound to ProductFamily, while the Usage layout
                // binds its Product Name header to ProductName.
                Columns.Add(textColumn2);

                // Bucket
                var textColumn3 = new DataGridTextColumn
                {
                    Header = "Bucket",
                    Binding = new Binding("Bucket"),
                    CellStyle = cellStyle
                };

                // SLMDataGrid_Sorting matches this header text to apply BucketSort, so renaming
                // the header drops the custom bucket sort.
                Columns.Add(textColumn3);

                // TotalLicenses
                var textColumn4 = new DataGridTextColumn
                {
                    Header = "Total Licenses",
                    Binding = new Binding("TotalLicenses"),
                    CellStyle = cellStyleRightAligned
                };

                // Total Licenses has no case in the sort handler, so it keeps the grid's default
                // sort on the bound value.
                Columns.Add(textColumn4);

                // CheckedoutLicenses
                var textColumn5 = new DataGridTextColumn
                {
                    Header = "Licenses in Use",
                    Binding = new Binding("CheckedoutLicenses"),
                    CellStyle = cellStyleRightAligned
                };

                // The sort handler orders this column with LicensesInUseSort, which parses
                // CheckedoutLicenses as an integer.
                Columns.Add(textColumn5);

                // TokensInUse
                var textColumn6 = new DataGridTextColumn
                {
                    Header = "Tokens in Use",
                    Binding = new Binding("TokensinUse"),
                    CellStyle = cellStyleRightAligned
                };

                // TokensInUseSort reads TokensinUse from LicenseInfoFlex rows when this header is
                // clicked.
                Columns.Add(textColumn6);

                // LicenseCommuted
                var textColumn7 = new DataGridTextColumn
                {
                    Header = "Licenses Commuted",
                    Binding = new Binding("LicenseCommuted"),
                    CellStyle = cellStyleRightAligned
                };

                Columns.Add(textColumn7);

                var textColumn8 = new DataGridTextColumn
                {
                    Header = "Expiration Date",
                    Binding = new Binding("ExpiryDate"),
                    CellStyle = cellStyle
                };

                // Expiration Date has no StringFormat and no custom sort case, so it shows the
                // value's default text and uses the grid's default sort.
                Columns.Add(textColumn8);
            }
            else if (DataContentCategories.Usage.Equals(DataContentType))
            {
                // UserName
                var textColumn1 = new DataGridTextColumn
                {
                    Header = "User Name",
                    Binding = new Binding("User"),
                    CellStyle = cellStyle
                };

                // The Usage layout adds nine columns; its Bucket, Licenses in Use and Tokens in
                // Use headers reuse the same sort cases as the License layout.
                Columns.Add(textColumn1);

                // HostName
                var textColumn2 = new DataGridTextColumn
                {
                    Header = "Computer Name",
                    Binding = new Binding("HostName"),
                    CellStyle = cellStyle
                };

                Columns.Add(textColumn2);

                // License Name
                var textColumn3 = new DataGridTextColumn
                {
                    Header = "License",
                    Binding = new Binding("LicenseName"),
                    CellStyle = cellStyle
                };

                Columns.Add(textColumn3);

                // PRODUCT NAME
                var textColumn4 = new DataGridTextColumn
                {
                    Header = "Product Name",
                    Binding = new Binding("ProductName"),
                    CellStyle = cellStyle
                };

                Columns.Add(textColumn4);

                // Bucket
                var textColumn5 = new DataGridTextColumn
                {
                    Header = "Bucket",
                    Binding = new Binding("Bucket"),
                    CellStyle = cellStyle
                };

                Columns.Add(textColumn5);

                // LicensesInUse
                var textColumn6 = new DataGridTextColumn
                {
                    Header = "Licenses in Use",
                    Binding = new Binding("LicensesInUse"),
                    CellStyle = cellStyleRightAligned
                };

                // Licenses in Use and Tokens in Use bind LicensesInUse and Tokens, which the
                // comparers convert to text before parsing.
                Columns.Add(textColumn6);

                // Tokens
                var textColumn7 = new DataGridTextColumn
                {
                    Header = "Tokens in Use",
                    Binding = new Binding("Tokens"),
                    CellStyle = cellStyleRightAligned
                };

                Columns.Add(textColumn7);

                // StartTime
                var textColumn8 = new DataGridTextColumn
                {
                    Header = "Time Checked Out",
                    Binding = new Binding("LicenseStartTime")
                    {
                        StringFormat = $"yyyy-MMM-dd {CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern}"
                    },
                    CellStyle = cellStyle
                };

                // The time format joins a fixed year, abbreviated month name and day with the
                // current culture's long time pattern, read once when the column is created, so a
                // later culture change is not picked up.
                Columns.Add(textColumn8);

                // Commuted
                var textColumn9 = new DataGridTextColumn
                {
                    Header = "Commuted",
                    Binding = new Binding("Commuted"),
                    CellStyle = cellStyle
                };

                Columns.Add(textColumn9);
            }
        }

        /// <summary>
        /// For the four header texts in the switch it cancels the built-in sort and installs an
        /// IComparer on the default view of ItemsSource; any other header falls through to the
        /// grid's normal sorting.
        /// </summary>
        private void SLMDataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            var column = e.Column;

            // The cast relies on headers being strings, as every header set in InitializeDataGrid
            // is.
            switch ((string)column.Header)
            {
                case "Bucket":
                    {
                        // Setting Handled stops the grid from applying its own SortDescriptions
                        // for this click.
                        e.Handled = true;
                        // Ascending flips to Descending; Descending or unsorted (null) becomes
                        // Ascending, so the first click on a column sorts it ascending.
                        var directionBucket =
                            (column.SortDirection == ListSortDirection.Ascending) ?
                            ListSortDirection.Descending : ListSortDirection.Ascending;
                        column.SortDirection = directionBucket;
                        // GetDefaultView returns null when ItemsSource is null, which the check
                        // below covers; setting CustomSort makes the view re-sort with the
                        // comparer instead of SortDescriptions.
                        var dataView = (ListCollectionView)CollectionViewSource.GetDefaultView(ItemsSource);
                        var sort = new BucketSort(directionBucket);
                        if (dataView != null) dataView.CustomSort = sort;
                        break;
                    }

                case "Licenses in Use":
                    {
                        e.Handled = true;
                        var directionLicInUsage = (column.SortDirection == ListSortDirection.Ascending) ?
                            ListSortDirection.Descending : ListSortDirection.Ascending;
                        column.SortDirection = directionLicInUsage;
                        var dataView = (ListCollectionView)CollectionViewSource.GetDefaultView(ItemsSource);
                        var sort = new LicensesInUseSort(directionLicInUsage);
                        if (dataView != null) dataView.CustomSort = sort;
                        break;
                    }

                case "Tokens in Use":
                    {
                        e.Handled = true;
                        var directionTokensInUse = (column.SortDirection == ListSortDirection.Ascending) ?
                            ListSortDirection.Descending : ListSortDirection.Ascending;
                        column.SortDirection = directionTokensInUse;
                        var dataView = (ListCollectionView)CollectionViewSource.GetDefaultView(ItemsSource);
                        var sort = new TokensInUseSort(directionTokensInUse);
                        if (dataView != null) dataView.CustomSort = sort;
                        break;
                    }

                case "Time Checked Out":
                    {
                        e.Handled = true;
                        var direction = (column.SortDirection == ListSortDirection.Ascending) ?
                            ListSortDirection.Descending : ListSortDirection.Ascending;
                        column.SortDirection = direction;
                        var dataView = (ListCollectionView)CollectionViewSource.GetDefaultView(ItemsSource);
                        // Only this case uses DateTimeCustomSort, which orders usage rows by
                        // StartTime.
                        var sort = new DateTimeCustomSort(direction);
                        if (dataView != null) dataView.CustomSort = sort;
                        break;
                    }
            }

            // After a custom sort, clearing every other column's SortDirection leaves only the
            // clicked header showing a sort arrow.
            if (e.Handled)
                foreach (var other in Columns)
                    if (other != column) other.SortDirection = null;
        }
    }

    /// <summary>
    /// Orders rows by Bucket parsed as an integer, so "9" comes before "10"; buckets that are not
    /// integers go after all numeric ones when ascending, before them when descending, and compare
    /// equal to each other.
    /// </summary>
    public class BucketSort : IComparer
    {
        private ListSortDirection _direction;

        public BucketSort(ListSortDirection direction)
        {
            _direction = direction;
        }

        public int Compare(object x, object y)
        {
            // Reference equality short-circuits comparing a row with itself.
            if (x == y) return 0;

            bool isX; bool isY;
            int xInt; int yInt;

            // The row type is taken from x alone and y is cast to that same type, so all rows in
            // one view must share a type.
            if (x.GetType() == typeof(LicenseInfoFlex))
            {
                var licInfoX = (LicenseInfoFlex)x;
                var licInfoY = (LicenseInfoFlex)y;

                isX = int.TryParse(licInfoX.Bucket, out xInt);
                isY = int.TryParse(licInfoY.Bucket, out yInt);
            }
            else
            {
                var licInfoX = (BelneLia.SLM.SLMDashboardInfo.LicenseUsageInfo)x;
                var licInfoY = (BelneLia.SLM.SLMDashboardInfo.LicenseUsageInfo)y;

                isX = int.TryParse(licInfoX.Bucket, out xInt);
                isY = int.TryParse(licInfoY.Bucket, out yInt);
            }

            // Worked case, Ascending: bucket "12" against "3" gives 12 > 3 and returns 1, placing
            // the "3" row first; with Descending the same pair returns -1.
            if (isX && isY)
            {
                if (xInt == yInt) return 0;

                if (xInt > yInt)
                {
                    return (_direction == ListSortDirection.Ascending) ? 1 : -1;
                }
                return (_direction == ListSortDirection.Ascending) ? -1 : 1;
            }
            // x is not numeric and y is: x sorts after y when ascending, before it when
            // descending.
            if (!isX && isY) return (_direction == ListSortDirection.Ascending) ? 1 : -1;
            // x numeric and y not puts x first when ascending; when neither parses the result is
            // 0, treating them as equal.
            return (isX && !isY) ? (_direction == ListSortDirection.Ascending) ? -1 : 1 : 0;
        }
    }

    /// <summary>
    /// Same ordering rules as BucketSort, keyed on the CheckedoutLicenses text for LicenseInfoFlex
    /// rows or LicensesInUse for usage rows.
    /// </summary>
    public class LicensesInUseSort : IComparer
    {
        private readonly ListSortDirection _direction;

        public LicensesInUseSort(ListSortDirection direction)
        {
            _direction = direction;
        }

        public int Compare(object x, object y)
        {
            if (x == y) return 0;

            bool isX; bool isY;
            int xInt; int yInt;

            // A null row on either side parses as non-numeric, because ?. yields null and
            // int.TryParse returns false for null.
            if (x?.GetType() == typeof(LicenseInfoFlex))
            {
                var licInfoX = (LicenseInfoFlex)x;
                var licInfoY = (LicenseInfoFlex)y;

                isX = int.TryParse(licInfoX.CheckedoutLicenses, out xInt);
                isY = int.TryParse(licInfoY?.CheckedoutLicenses, out yInt);
            }
            else
            {
                var licInfoX = (BelneLia.SLM.SLMDashboardInfo.LicenseUsageInfo)x;
                var licInfoY = (BelneLia.SLM.SLMDashboardInfo.LicenseUsageInfo)y;

                // Going through ToString lets one TryParse path serve both row types; any value
                // whose text is not a valid int, such as one beyond the int range, is treated as
                // non-numeric.
                isX = int.TryParse(licInfoX?.LicensesInUse.ToString(), out xInt);
                isY = int.TryParse(licInfoY?.LicensesInUse.ToString(), out yInt);
            }

            if (isX && isY)
            {
                if (xInt == yInt) return 0;

                if (xInt > yInt)
                {
                    return (_direction == ListSortDirection.Ascending) ? 1 : -1;
                }
                return (_direction == ListSortDirection.Ascending) ? -1 : 1;
            }
            if (!isX && isY) return (_direction == ListSortDirection.Ascending) ? 1 : -1;
            return (isX && !isY) ? (_direction == ListSortDirection.Ascending) ? -1 : 1 : 0;
        }
    }

    /// <summary>
    /// Same ordering rules as BucketSort, keyed on the TokensinUse text for LicenseInfoFlex rows or
    /// Tokens for usage rows.
    /// </summary>
    public class TokensInUseSort : IComparer
    {
        private readonly ListSortDirection _direction;

        public TokensInUseSort(ListSortDirection direction)
        {
            _direction = direction;
        }

        public int Compare(object x, object y)
        {
            if (x == y) return 0;

            bool isX; bool isY;
            int xInt; int yInt;

            if (x?.GetType() == typeof(LicenseInfoFlex))
            {
                var licInfoX = (LicenseInfoFlex)x;
                var licInfoY = (LicenseInfoFlex)y;

                isX = int.TryParse(licInfoX.TokensinUse, out xInt);
                isY = int.TryParse(licInfoY?.TokensinUse, out yInt);
            }
            else
            {
                var licInfoX = (BelneLia.SLM.SLMDashboardInfo.LicenseUsageInfo)x;
                var licInfoY = (BelneLia.SLM.SLMDashboardInfo.LicenseUsageInfo)y;

                isX = int.TryParse(licInfoX?.Tokens.ToString(), out xInt);
                isY = int.TryParse(licInfoY?.Tokens.ToString(), out yInt);
            }

            if (isX && isY)
            {
                if (xInt == yInt) return 0;

                if (xInt > yInt)
                {
                    return (_direction == ListSortDirection.Ascending) ? 1 : -1;
                }
                return (_direction == ListSortDirection.Ascending) ? -1 : 1;
            }
            if (!isX && isY) return (_direction == ListSortDirection.Ascending) ? 1 : -1;
            return (isX && !isY) ? (_direction == ListSortDirection.Ascending) ? -1 : 1 : 0;
        }
    }

    /// <summary>
    /// Orders usage rows by StartTime, earliest first when ascending; a null row, or a row of any
    /// other type, compares equal to everything.
    /// </summary>
    public class DateTimeCustomSort : IComparer
    {
        private ListSortDirection _direction;

        public DateTimeCustomSort(ListSortDirection direction)
        {
            _direction = direction;
        }

        public int Compare(object x, object y)
        {
            if (x == y || x == null || y == null) return 0;

            if (x.GetType() != typeof(BelneLia.SLM.SLMDashboardInfo.LicenseUsageInfo) ||
                y.GetType() != typeof(BelneLia.SLM.SLMDashboardInfo.LicenseUsageInfo)) return 0;

            var licInfoX = (BelneLia.SLM.SLMDashboardInfo.LicenseUsageInfo)x;
            var licInfoY = (BelneLia.SLM.SLMDashboardInfo.LicenseUsageInfo)y;

            // Uses the > and < operators of StartTime's type; equal times fall through and return
            // 0.
            if (licInfoX.StartTime > licInfoY.StartTime)
            {
                return (_direction == ListSortDirection.Ascending) ? 1 : -1;
            }
            if (licInfoX.StartTime < licInfoY.StartTime)
            {
                return (_direction == ListSortDirection.Ascending) ? -1 : 1;
            }
            return 0;
        }
    }
}
