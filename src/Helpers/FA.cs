/*
 * Holds the shared action entries that the status-based action sheets add to their lists. Each
 * field is a name and value pair: the key is the camel-cased enum member name from ToCamelize, and
 * the value is that member's integer. All of them are static fields set once, in written order,
 * when FA is first used. An exception from ToCamelize at that point would surface as a
 * TypeInitializationException. Because KeyValuePair is a struct, every list that adds one of these
 * entries gets its own copy.
 */
using System;
using System.Collections.Generic;

using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Extensions;

namespace Dallanix.Logic.Helpers
{
    public static class FA
    {
        /// <summary>
        /// Key and value both come from the same DocumentActions member. A new entry should keep
        /// that pairing so the name always matches the number.
        /// </summary>
        public static KeyValuePair<string, int> UpgradeToExpense = new KeyValuePair<string, int>(DocumentActions.UpgradeToExpense.ToCamelize(), (int)(DocumentActions.UpgradeToExpense));
        public static KeyValuePair<string, int> UpgradeToPurchase = new KeyValuePair<string, int>(DocumentActions.UpgradeToPurchase.ToCamelize(), (int)(DocumentActions.UpgradeToPurchase));
        public static KeyValuePair<string, int> UpgradeToPurchaseOrder = new KeyValuePair<string, int>(DocumentActions.UpgradeToPurchaseOrder.ToCamelize(), (int)(DocumentActions.UpgradeToPurchaseOrder));
        /// <summary>
        /// Billing notes come in plain, partials, deposit and last-deposit variants, and each
        /// variant is its own DocumentActions member.
        /// </summary>
        public static KeyValuePair<string, int> UpgradeToBillingNote = new KeyValuePair<string, int>(DocumentActions.UpgradeToBillingNote.ToCamelize(), (int)(DocumentActions.UpgradeToBillingNote));
        public static KeyValuePair<string, int> UpgradeToReceivableInvoice = new KeyValuePair<string, int>(DocumentActions.UpgradeToReceivableInvoice.ToCamelize(), (int)(DocumentActions.UpgradeToReceivableInvoice));
        public static KeyValuePair<string, int> UpgradeToBillingNotePartials = new KeyValuePair<string, int>(DocumentActions.UpgradeToBillingNotePartials.ToCamelize(), (int)(DocumentActions.UpgradeToBillingNotePartials));
        public static KeyValuePair<string, int> UpgradeToBillingNoteDeposit = new KeyValuePair<string, int>(DocumentActions.UpgradeToBillingNoteDeposit.ToCamelize(), (int)(DocumentActions.UpgradeToBillingNoteDeposit));
        public static KeyValuePair<string, int> UpgradeToBillingNoteLastDeposit = new KeyValuePair<string, int>(DocumentActions.UpgradeToBillingNoteLastDeposit.ToCamelize(), (int)(DocumentActions.UpgradeToBillingNoteLastDeposit));
        /// <summary>
        /// The invoice variants follow the same four-way pattern as the billing notes.
        /// </summary>
        public static KeyValuePair<string, int> UpgradeToInvoice = new KeyValuePair<string, int>(DocumentActions.UpgradeToInvoice.ToCamelize(), (int)(DocumentActions.UpgradeToInvoice));
        public static KeyValuePair<string, int> UpgradeToInvoicePartials = new KeyValuePair<string, int>(DocumentActions.UpgradeToInvoicePartials.ToCamelize(), (int)(DocumentActions.UpgradeToInvoicePartials));
        public static KeyValuePair<string, int> UpgradeToInvoiceDeposit = new KeyValuePair<string, int>(DocumentActions.UpgradeToInvoiceDeposit.ToCamelize(), (int)(DocumentActions.UpgradeToInvoiceDeposit));
        public static KeyValuePair<string, int> UpgradeToInvoiceLastDeposit = new KeyValuePair<string, int>(DocumentActions.UpgradeToInvoiceLastDeposit.ToCamelize(), (int)(DocumentActions.UpgradeToInvoiceLastDeposit));
        public static KeyValuePair<string, int> UpgradeToReceipt = new KeyValuePair<string, int>(DocumentActions.UpgradeToReceipt.ToCamelize(), (int)(DocumentActions.UpgradeToReceipt));
        public static KeyValuePair<string, int> UpgradeToCreditNote = new KeyValuePair<string, int>(DocumentActions.UpgradeToCreditNote.ToCamelize(), (int)(DocumentActions.UpgradeToCreditNote));
        public static KeyValuePair<string, int> UpgradeToDebitNote = new KeyValuePair<string, int>(DocumentActions.UpgradeToDebitNote.ToCamelize(), (int)(DocumentActions.UpgradeToDebitNote));
        /// <summary>
        /// Reset is used by the cash invoice, expense and withholding tax sheets. Each list holds a
        /// copy, so reassigning this public field would change only lists built afterwards.
        /// </summary>
        public static KeyValuePair<string, int> Reset = new KeyValuePair<string, int>(DocumentActions.Reset.ToCamelize(), (int)(DocumentActions.Reset));
        /// <summary>
        /// ReceivePayment appears in the draft and partial cases of both the cash invoice and
        /// expense sheets.
        /// </summary>
        public static KeyValuePair<string, int> ReceivePayment = new KeyValuePair<string, int>(DocumentActions.ReceivePayment.ToCamelize(), (int)(DocumentActions.ReceivePayment));
        /// <summary>
        /// The cash invoice variants mirror the invoice and billing note sets.
        /// </summary>
        public static KeyValuePair<string, int> UpgradeToCashInvoice = new KeyValuePair<string, int>(DocumentActions.UpgradeToCashInvoice.ToCamelize(), (int)(DocumentActions.UpgradeToCashInvoice));
        public static KeyValuePair<string, int> UpgradeToCashInvoicePartials = new KeyValuePair<string, int>(DocumentActions.UpgradeToCashInvoicePartials.ToCamelize(), (int)(DocumentActions.UpgradeToCashInvoicePartials));
        public static KeyValuePair<string, int> UpgradeToCashInvoiceDeposit = new KeyValuePair<string, int>(DocumentActions.UpgradeToCashInvoiceDeposit.ToCamelize(), (int)(DocumentActions.UpgradeToCashInvoiceDeposit));
        public static KeyValuePair<string, int> UpgradeToCashInvoiceLastDeposit = new KeyValuePair<string, int>(DocumentActions.UpgradeToCashInvoiceLastDeposit.ToCamelize(), (int)(DocumentActions.UpgradeToCashInvoiceLastDeposit));
        public static KeyValuePair<string, int> UpgradeToBatchBillingNote = new KeyValuePair<string, int>(DocumentActions.UpgradeToBatchBillingNote.ToCamelize(), (int)(DocumentActions.UpgradeToBatchBillingNote));
        public static KeyValuePair<string, int> UpgradeToBatchReceipt = new KeyValuePair<string, int>(DocumentActions.UpgradeToBatchReceipt.ToCamelize(), (int)(DocumentActions.UpgradeToBatchReceipt));
        /// <summary>
        /// The next three entries are built from InvoiceStatus rather than DocumentActions, so
        /// their values are status numbers. The received entry carries the Paid member's name and
        /// value.
        /// </summary>
        public static KeyValuePair<string, int> received = new KeyValuePair<string, int>(InvoiceStatus.Paid.ToCamelize(), (int)(InvoiceStatus.Paid));
        /// <summary>
        /// The @ prefix lets the C# keyword void serve as a field name, so callers write FA.@void.
        /// </summary>
        public static KeyValuePair<string, int> @void = new KeyValuePair<string, int>(InvoiceStatus.Void.ToCamelize(), (int)(InvoiceStatus.Void));
        public static KeyValuePair<string, int> delivered = new KeyValuePair<string, int>(InvoiceStatus.Delivered.ToCamelize(), (int)(InvoiceStatus.Delivered));
        /// <summary>
        /// This entry is declared after the status entries, so it is initialized last.
        /// </summary>
        public static KeyValuePair<string, int> UpgradeToReceiptPartials = new KeyValuePair<string, int>(DocumentActions.UpgradeToReceiptPartials.ToCamelize(), (int)(DocumentActions.UpgradeToReceiptPartials));

    }
}
