/*
 * Merges two trees of report rows, a main period and a comparison period, into one tree keyed by
 * Code. ConcatAndGroup pairs rows that share a Code, copies the comparison row's Value into
 * ValueCompare, fills Difference and DifferencePercent, and recurses into Children so every level
 * is paired the same way. DifferencePercent gives the relative change as a percentage. Rows found
 * in only one list get the 100, -100 or 0 result that DifferencePercent would give against a zero.
 */
using Dallanix.Logic.GeneralLedger.Models;
using Dallanix.Logic.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.Extensions
{
    public static class AccountingReportModelCompareExtensions
    {
        /// <summary>
        /// Either list may be null and is treated as empty. The pairing assumes each Code appears
        /// at most once per list. The first row of each group then comes from mainChildren, because
        /// Concat keeps main rows first and GroupBy keeps that order inside a group.
        /// </summary>
        public static List<AccountingReportModelCompare> ConcatAndGroup(this List<AccountingReportModelCompare> mainChildren, List<AccountingReportModelCompare> secondChildren)
        {
            if (mainChildren == null)
            {
                mainChildren = new List<AccountingReportModelCompare>();
            }

            if (secondChildren == null)
            {
                secondChildren = new List<AccountingReportModelCompare>();
            }

            var groupped = mainChildren.Concat(secondChildren)
                                       .GroupBy(c => c.Code)
                                       .Select(group =>
                                        {
                                            AccountingReportModelCompare grouped = group.First();

                                            if (group.Count() == 2)
                                            {
                                                AccountingReportModelCompare second = group.ElementAt(1);

                                                grouped.ValueCompare = second.Value;
                                                grouped.Difference = grouped.Value - grouped.ValueCompare;
                                                grouped.DifferencePercent = DifferencePercent(grouped.Value, grouped.ValueCompare);

                                                grouped.Children = ConcatAndGroup(grouped.Children, second.Children);
                                            }
                                            else
                                            {
                                                // A lone row is classified by looking it up in
                                                // secondChildren. If it is found there, it exists
                                                // only in the comparison list, so its value moves
                                                // into ValueCompare and Value becomes 0. For a
                                                // compare value of 200, Difference is -200 and the
                                                // percent is -100.
                                                var checkIndex = secondChildren.FindIndex(c => c.Code == grouped.Code);

                                                if (checkIndex >= 0)
                                                {
                                                    grouped.ValueCompare = grouped.Value;
                                                    grouped.Value = 0;

                                                    grouped.Difference = grouped.ValueCompare * -1;
                                                    grouped.DifferencePercent = (decimal)(grouped.ValueCompare == 0 ? 0 : grouped.ValueCompare > 0 ? -100 : 100);

                                                    grouped.Children = ConcatAndGroup(null, grouped.Children);
                                                }
                                                else
                                                {
                                                    // Row only in the main list: Difference equals
                                                    // Value, and the percent is 100, -100 or 0 by the
                                                    // sign of Value. This matches
                                                    // DifferencePercent(Value, 0).
                                                    grouped.Difference = grouped.Value;
                                                    grouped.DifferencePercent = (decimal)(grouped.Value == 0 ? 0 : grouped.Value > 0 ? 100 : -100);

                                                    grouped.Children = ConcatAndGroup(grouped.Children, null);
                                                }
                                            }

                                            return grouped;
                                        })
                                        .ToList();

            return groupped;
        }

        /// <summary>
        /// Returns (main - other) / |other| as a percentage, rounded to 2 places through
        /// ToRounding. Dividing by the absolute value keeps the sign tied to the direction of
        /// change: main 50 and other -100 give 150, and main 150 and other 100 give 50.
        /// </summary>
        public static decimal DifferencePercent(this decimal mainNumber, decimal otherNumber)
        {
            decimal result;

            // A zero base cannot be divided by, so the result is reduced to the sign of mainNumber
            // (1, -1 or 0), which is later scaled to 100, -100 or 0.
            if (otherNumber == 0)
            {
                result = mainNumber == 0 ? 0 : (mainNumber > 0 ? 1 : -1);
            }
            else
            {
                //{100%} * ({MAIN} - {COMPARE}) / |{COMPARE}|
                result = (mainNumber - otherNumber) / Math.Abs(otherNumber);
            }

            return (result * 100).ToRounding(2);
        }
    }
}
