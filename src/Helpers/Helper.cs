/*
 * Turns a journal entry and its book of account into a list of named index values, one for each
 * filled-in field. The serial is included only once the entry is released, and each
 * comma-separated reference gets its own value. The class also exposes the months as list items
 * valued 1 to 12. Their full names come from the common resource strings, looked up by English
 * month name plus "Full".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Transactions;
using System.Web;
using Core;
using System.Drawing.Drawing2D;
using Amazon.Lambda;
using Amazon.Lambda.Model;
using Dallanix.Data;
using Dallanix.Data.Extensions;

using Dallanix.Data.Handlers;
using Dallanix.Data.Models.Mongo;
using PagedList;

namespace Dallanix.Logic.Helpers
{
    public class Helper
    {
        /// <summary>
        /// Month numbers start at 1; the text is looked up under the invariant English month name
        /// plus "Full". MonthNames has 13 entries with an empty last one, which is skipped.
        /// </summary>
        public static IEnumerable<ListItem> FullMonthsList => DateTimeFormatInfo.InvariantInfo.MonthNames.Where(monthName => !string.IsNullOrEmpty(monthName)).Select((monthName, index) => new ListItem
        {
            Value = (index + 1).ToString(),
            Text = Core.Resources.LblCommon.ResourceManager.GetString(monthName + "Full")
        });

        /// <summary>
        /// Entries are added in a fixed order: serial, date, journal description, book description,
        /// note, remark, then references. Null or empty text fields are skipped.
        /// </summary>
        public IList<BookOfAccountIndex> CreateBookOfAccountIndex(JournalEntry journalEntry, BookOfAccount bookOfAccount)
		{
            IList<BookOfAccountIndex> indexs = new List<BookOfAccountIndex>();
            // This compares by enum ordering, so Released and any status placed after it include
            // the serial.
            if (journalEntry.Status >= JournalEntryStatus.Released)
            {
                indexs.Add(new BookOfAccountIndex { Name = nameof(journalEntry.DocumentSerial), Value = journalEntry.DocumentSerial });
            }

            // The date is always indexed. In the format string, "/" stands for the culture's date
            // separator, so the text follows the current culture.
            indexs.Add(new BookOfAccountIndex { Name = nameof(journalEntry.DocumentDate), Value = journalEntry.DocumentDate.ToString("dd/MM/yyyy") });

            if (!string.IsNullOrEmpty(journalEntry.Description))
            {
                // Stored under "JVDescription" rather than the property name, which keeps it apart
                // from the book-of-account Description.
                indexs.Add(new BookOfAccountIndex { Name = "JVDescription", Value = journalEntry.Description });
            }

            if (!string.IsNullOrEmpty(bookOfAccount.Description))
            {
                indexs.Add(new BookOfAccountIndex { Name = nameof(bookOfAccount.Description), Value = bookOfAccount.Description});
            }

            if (!string.IsNullOrEmpty(journalEntry.Note))
            {
                indexs.Add(new BookOfAccountIndex { Name = nameof(journalEntry.Note), Value = journalEntry.Note });
            }

            if (!string.IsNullOrEmpty(journalEntry.Remarks))
            {
                indexs.Add(new BookOfAccountIndex { Name = "Remark", Value = journalEntry.Remarks });
            }
			if (!string.IsNullOrEmpty(journalEntry.Reference))
			{
                // Each comma-separated part becomes its own trimmed Reference entry. For example,
                // "A1, B2" yields "A1" and "B2", and "A1,,B2" also yields an empty-valued entry
                // between them.
                journalEntry.Reference.Split(',').ToList().ForEach(s =>
                {
                    indexs.Add(new BookOfAccountIndex { Name = nameof(journalEntry.Reference), Value = s.Trim() });
                });
				
			}

            return indexs;

        }
	}
}
