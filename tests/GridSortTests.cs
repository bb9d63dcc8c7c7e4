/*
 * Checks the grid column comparers BucketSort, LicensesInUseSort, TokensInUseSort and
 * DateTimeCustomSort on both LicenseInfoFlex and LicenseUsageInfo rows. The rows go through
 * ArrayList.Sort with a comparer built for one ListSortDirection. The values of one column are
 * then matched against the expected sequence. For text columns the shared helper sets the rule:
 * numeric text sorts by value, not by characters, and non-numeric text comes after the numbers
 * ascending and before them descending.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using BelneLia.SLM.SLMDashboardInfo;
using TorroVik.Core;
using TorroVik.Model;
using Xunit;

namespace TorroVik.Tests
{
    public class GridSortTests
    {
        /// <summary>
        /// An ArrayList is used because the comparers are passed as the non-generic IComparer; the
        /// result is cast back to T.
        /// </summary>
        private static T[] Sorted<T>(IComparer comparer, params T[] rows)
        {
            var list = new ArrayList(rows);
            list.Sort(comparer);
            return list.Cast<T>().ToArray();
        }

        private static void AssertNumbersFirstInOrder<T>(Func<ListSortDirection, IComparer> sort, Func<T, string> column, params T[] rows)
        {
            // With the values "10", "n/a" and "2", ascending gives 2 before 10 (ordinal text order
            // would put "10" first) and "n/a" last; descending is the exact reverse.
            Assert.Equal(new[] { "2", "10", "n/a" }, Sorted(sort(ListSortDirection.Ascending), rows).Select(column));
            Assert.Equal(new[] { "n/a", "10", "2" }, Sorted(sort(ListSortDirection.Descending), rows).Select(column));
        }

        [Fact]
        public void LicenseRowsSortByNumberWithOtherValuesLast()
        {
            Func<string, string, string, LicenseInfoFlex> row = (bucket, inUse, tokens) =>
                new LicenseInfoFlex { Bucket = bucket, CheckedoutLicenses = inUse, TokensinUse = tokens };
            // Each column holds 2, 10 and n/a in a different row order, so one row set serves all
            // three comparers with the same expected sequence.
            var rows = new[] { row("10", "n/a", "2"), row("n/a", "2", "10"), row("2", "10", "n/a") };

            AssertNumbersFirstInOrder(d => new BucketSort(d), (LicenseInfoFlex r) => r.Bucket, rows);
            AssertNumbersFirstInOrder(d => new LicensesInUseSort(d), (LicenseInfoFlex r) => r.CheckedoutLicenses, rows);
            AssertNumbersFirstInOrder(d => new TokensInUseSort(d), (LicenseInfoFlex r) => r.TokensinUse, rows);
        }

        [Fact]
        public void UsageRowsSortByBucketLicensesTokensAndStartTime()
        {
            var rows = new[] { "10", "n/a", "2" }.Select(b => new LicenseUsageInfo { Bucket = b }).ToArray();
            AssertNumbersFirstInOrder(d => new BucketSort(d), (LicenseUsageInfo r) => r.Bucket, rows);

            var start = new DateTime(2026, 12, 1);
            Func<int, int, int, LicenseUsageInfo> usage = (inUse, tokens, hour) =>
                new LicenseUsageInfo { LicensesInUse = inUse, Tokens = tokens, StartTime = start.AddHours(hour) };
            // Licenses (10, 2, 7), tokens (1, 30, 20) and start hours (5, 9, 1) are each ordered
            // differently across the rows, so each assertion tests its own column only.
            var used = new[] { usage(10, 1, 5), usage(2, 30, 9), usage(7, 20, 1) };

            Assert.Equal(new[] { 2, 7, 10 }, Sorted(new LicensesInUseSort(ListSortDirection.Ascending), used).Select(r => r.LicensesInUse));
            Assert.Equal(new[] { 30, 20, 1 }, Sorted(new TokensInUseSort(ListSortDirection.Descending), used).Select(r => r.Tokens));
            // DateTimeCustomSort orders by StartTime, checked here through the hour offsets from
            // the same day.
            Assert.Equal(new[] { 1, 5, 9 }, Sorted(new DateTimeCustomSort(ListSortDirection.Ascending), used).Select(r => r.StartTime.Hour));
            Assert.Equal(new[] { 9, 5, 1 }, Sorted(new DateTimeCustomSort(ListSortDirection.Descending), used).Select(r => r.StartTime.Hour));
        }
    }
}
