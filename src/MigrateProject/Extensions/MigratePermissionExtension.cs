/*
 * Translates between per-module role permission strings and a small set of permission groups. A
 * permission string holds one '0' or '1' per module, at the position given by the module's
 * ModulePermissionAdvance value, and GetPermissionGroup maps each group to the modules it covers.
 * getModelPermissions yields fixed group settings for four role ids, PermissionGroupToAdvance
 * writes such settings onto the role's stored string looked up through _context, and
 * PermissionAdvanceToGroup reads a string back into group flags. MergePermission keeps the
 * characters of a stored string beyond the length of a new one. Groups share modules, so writing
 * groups and reading them back need not give the same flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dallanix.Data;

namespace Dallanix.Logic.MigrateProject.Extensions
{
    public class MigratePermissionExtension
    {
        /// <summary>
        /// In the shown code this context is used only to look up the Role row in
        /// PermissionGroupToAdvance.
        /// </summary>
        public InvoicingEntities _context;
        public MigratePermissionExtension(InvoicingEntities invoicingEntities)
        {
            _context = invoicingEntities;
        }

        /// <summary>
        /// Get module permissions (filter by role id)
        /// </summary>
        /// <param name="RoleId">Check admin</param>
        /// <returns></returns>
        public virtual Dictionary<PermissionGroups, bool> getModelPermissions(long RoleId)
        {
            // Role ids other than 4, 11, 13 and 12 get an empty dictionary, which makes
            // PermissionGroupToAdvance return the role's stored string unchanged.
            var permissionAdvance = new Dictionary<PermissionGroups, bool>();

            if (RoleId == 4) //Administrator Role 
            {
                permissionAdvance.Add(PermissionGroups.DocumentBuy, true);
                permissionAdvance.Add(PermissionGroups.DocumentSell, true);
                // Listing Payroll and SettingGL as false makes PermissionGroupToAdvance actively
                // write '0' over their modules rather than leave them as stored.
                permissionAdvance.Add(PermissionGroups.Payroll, false);
                permissionAdvance.Add(PermissionGroups.Report, true);
                permissionAdvance.Add(PermissionGroups.Setting, true);
                permissionAdvance.Add(PermissionGroups.SettingGL, false);
            }
            else if (RoleId == 11) //Advance default role
            {
                // Only the two document groups are granted; the Self groups are absent and not
                // written, but the DocumentBuy and DocumentSell modules already include every Self
                // buy and sell module.
                permissionAdvance.Add(PermissionGroups.DocumentBuy, true);
                permissionAdvance.Add(PermissionGroups.DocumentSell, true);
                permissionAdvance.Add(PermissionGroups.Payroll, false);
                permissionAdvance.Add(PermissionGroups.Report, false);
                permissionAdvance.Add(PermissionGroups.Setting, false);
                permissionAdvance.Add(PermissionGroups.SettingGL, false);
            }
            else if (RoleId == 13) //Accountant role
            {
                // All ten groups are listed and all are true, so every mapped module within the
                // string's length becomes '1'.
                permissionAdvance.Add(PermissionGroups.DocumentBuy, true);
                permissionAdvance.Add(PermissionGroups.DocumentSell, true);
                permissionAdvance.Add(PermissionGroups.Payroll, true);
                permissionAdvance.Add(PermissionGroups.Report, true);
                permissionAdvance.Add(PermissionGroups.SelfCreditNoteDebitNote, true);
                permissionAdvance.Add(PermissionGroups.SelfDocumentBuy, true);
                permissionAdvance.Add(PermissionGroups.SelfDocumentSell, true);
                permissionAdvance.Add(PermissionGroups.SelfWithHoldingTax, true);
                permissionAdvance.Add(PermissionGroups.Setting, true);
                permissionAdvance.Add(PermissionGroups.SettingGL, true);
            }
            else if (RoleId == 12) //Other Roles
            {
                // Only the four Self groups are listed; the others are not written, while
                // SelfWithHoldingTax false writes '0' over the four withholding tax modules.
                permissionAdvance.Add(PermissionGroups.SelfCreditNoteDebitNote, true);
                permissionAdvance.Add(PermissionGroups.SelfDocumentBuy, true);
                permissionAdvance.Add(PermissionGroups.SelfDocumentSell, true);
                permissionAdvance.Add(PermissionGroups.SelfWithHoldingTax, false);
            }

            return permissionAdvance;
        }

        /// <summary>
        /// Combine permission groups to advance text
        /// </summary>
        /// <param name="roleId"></param>
        /// <param name="permissionGroups"></param>
        /// <returns></returns>
        public string PermissionGroupToAdvance(long roleId, Dictionary<PermissionGroups, bool> permissionGroups)
        {
            // Fallback when no role row exists: all '0', one character per ModulePermissionAdvance
            // name. Positions come from enum values, so the bounds check below skips any module
            // whose value is not below the length.
            var permissionAdvance = new StringBuilder(new string('0', Enum.GetNames(typeof(ModulePermissionAdvance)).Length));

            //Update Advance role
            var role = _context.Role.Where(r => r.Id == roleId).FirstOrDefault();
            if (role != null)
            {
                // A stored string replaces the fallback with its own length; a null
                // PermissionAdvance gives an empty builder, so every module index is out of range
                // and nothing is written.
                permissionAdvance = new StringBuilder(role.PermissionAdvance);
            }

            // Enum.GetNames returns names in ascending value order, so groups are applied
            // DocumentBuy, DocumentSell, SelfDocumentBuy, SelfDocumentSell and onward, and a later
            // group overwrites shared modules: with DocumentBuy true and SelfDocumentBuy false,
            // CashPurchase ends as '0'.
            foreach (var permissionGroupName in Enum.GetNames(typeof(PermissionGroups)))
            {
                var permissionGroup = (PermissionGroups)Enum.Parse(typeof(PermissionGroups), permissionGroupName);
                // Groups missing from the dictionary leave their modules as they were in the
                // starting string.
                if (permissionGroups.ContainsKey(permissionGroup))
                {
                    GetPermissionGroup(permissionGroup)
                        .ForEach(module =>
                        {
                            if ((int)module < permissionAdvance.Length)
                            {
                                permissionAdvance[(int)module] = permissionGroups[permissionGroup] ? '1' : '0';
                            }
                        });
                }
            }

            return permissionAdvance.ToString();
        }

        /// <summary>
        /// Permission text to grouping
        /// </summary>
        public Dictionary<PermissionGroups, bool> PermissionAdvanceToGroup(string permissionAdvance)
        {
            // Every declared group gets an entry, even one whose modules all lie beyond the
            // string.
            var result = new Dictionary<PermissionGroups, bool>();

            foreach (var permissionGroupName in Enum.GetNames(typeof(PermissionGroups)))
            {
                var permissionGroup = (PermissionGroups)Enum.Parse(typeof(PermissionGroups), permissionGroupName);

                var permissions = GetPermissionGroup(permissionGroup);
                int countMatch = 0;
                permissions.ForEach(module =>
                {
                    // A module past the end of the string counts as not granted, so a short string
                    // turns the groups touching those positions false.
                    if ((int)module < permissionAdvance.Length &&
                        permissionAdvance[(int)module] == '1')
                    {
                        countMatch++;
                    }
                });

                // A group is true only when all its modules are '1' and it has at least one;
                // Report with ReportAccounting '1' and Sale '0' gives countMatch 1 of 2, so false.
                // Since SelfDocumentBuy's modules all belong to DocumentBuy, a true DocumentBuy
                // also yields a true SelfDocumentBuy.
                result.Add(permissionGroup, countMatch > 0 && countMatch == permissions.Count);
            }

            return result;
        }

        /// <summary>
        /// Merge permission from permission group and advance permission to database
        /// </summary>
        /// <param name="permissionAdvance">Incoming advance permission, generate from function PermissionGroupToAdvance</param>
        /// <param name="rolePermissionAdvance">Advance permission get from role table</param>
        /// <returns></returns>
        public string MergePermission(string permissionAdvance, string rolePermissionAdvance)
        {
            // Only a longer stored string contributes, by appending its characters past the
            // incoming length: incoming "1010" and stored "101111" give "1010" + "11" = "101011".
            // A null, blank or not-longer stored string returns the incoming one as is; the
            // incoming string must be non-null whenever the stored one is not blank.
            if (!string.IsNullOrWhiteSpace(rolePermissionAdvance) && rolePermissionAdvance.Length > permissionAdvance.Length)
            {
                var rolePermissionAdvanceLength = rolePermissionAdvance.Length - permissionAdvance.Length;
                permissionAdvance += rolePermissionAdvance.Substring(permissionAdvance.Length, rolePermissionAdvanceLength);
            }
            return permissionAdvance;
        }

        public List<ModulePermissionAdvance> GetPermissionGroup(PermissionGroups permissionGroup)
        {
            // The table is rebuilt on every call, so each returned list is a new instance a caller
            // may change. SelfDocumentBuy lacks BillPurchase and QuotationReceive from
            // DocumentBuy, and SelfDocumentSell lacks Invoice, TaxInvoice and BillingNote from
            // DocumentSell; all other Self modules are shared.
            var ModulePermissionConfigs = new Dictionary<PermissionGroups, List<ModulePermissionAdvance>> {
                {
                    PermissionGroups.DocumentBuy, new List<ModulePermissionAdvance> {
                        ModulePermissionAdvance.BillPurchase,
                        ModulePermissionAdvance.CashPurchase,
                        ModulePermissionAdvance.PurchaseOrder,
                        ModulePermissionAdvance.ExpenseBills,
                        ModulePermissionAdvance.CreditCardBill,
                        ModulePermissionAdvance.QuotationReceive,
                        ModulePermissionAdvance.AttachReceipt,
                        ModulePermissionAdvance.PurchaseReceipt,
                        ModulePermissionAdvance.CreditReceipt,
                        ModulePermissionAdvance.ReceiptFromToyou
                    }
                },
                {
                    PermissionGroups.DocumentSell, new List<ModulePermissionAdvance> {
                        ModulePermissionAdvance.Invoice,
                        ModulePermissionAdvance.CashSales,
                        ModulePermissionAdvance.Quotation,
                        ModulePermissionAdvance.DeliveryOrder,
                        ModulePermissionAdvance.DeliveryNote,
                        ModulePermissionAdvance.TaxInvoice,
                        ModulePermissionAdvance.Receipt,
                        ModulePermissionAdvance.DepositReceipt,
                        ModulePermissionAdvance.AbortDocument,
                        ModulePermissionAdvance.ReceiptVoucher,
                        ModulePermissionAdvance.BillingNote,
                        ModulePermissionAdvance.CreditNote,
                        ModulePermissionAdvance.DebitNote,
                        ModulePermissionAdvance.SaleChannel,
                        ModulePermissionAdvance.ReceiptVoucherDepositAdvance
                    }
                },
                {
                    PermissionGroups.SelfDocumentBuy, new List<ModulePermissionAdvance> {
                        ModulePermissionAdvance.CashPurchase,
                        ModulePermissionAdvance.PurchaseOrder,
                        ModulePermissionAdvance.ExpenseBills,
                        ModulePermissionAdvance.CreditCardBill,
                        ModulePermissionAdvance.AttachReceipt,
                        ModulePermissionAdvance.PurchaseReceipt,
                        ModulePermissionAdvance.CreditReceipt,
                        ModulePermissionAdvance.ReceiptFromToyou
                    }
                },
                {
                    PermissionGroups.SelfDocumentSell, new List<ModulePermissionAdvance> {
                        ModulePermissionAdvance.CashSales,
                        ModulePermissionAdvance.Quotation,
                        ModulePermissionAdvance.DeliveryOrder,
                        ModulePermissionAdvance.DeliveryNote,
                        ModulePermissionAdvance.Receipt,
                        ModulePermissionAdvance.DepositReceipt,
                        ModulePermissionAdvance.AbortDocument,
                        ModulePermissionAdvance.ReceiptVoucher,
                        ModulePermissionAdvance.CreditNote,
                        ModulePermissionAdvance.DebitNote,
                        ModulePermissionAdvance.SaleChannel,
                        ModulePermissionAdvance.ReceiptVoucherDepositAdvance
                    }
                },
                {
                    PermissionGroups.SelfCreditNoteDebitNote, new List<ModulePermissionAdvance> {
                        ModulePermissionAdvance.SelfCreditNote,
                        ModulePermissionAdvance.SelfDebitNote,
                        ModulePermissionAdvance.CreditNoteReceive,
                        ModulePermissionAdvance.DebitNoteReceive
                    }
                },
                {
                    PermissionGroups.SelfWithHoldingTax, new List<ModulePermissionAdvance> {
                        ModulePermissionAdvance.WithholdingTax,
                        ModulePermissionAdvance.WithholdingTaxInvoiceCheque,
                        ModulePermissionAdvance.WithholdingTaxInvoiceCash,
                        ModulePermissionAdvance.WithholdingTaxInvoiceCreditCard
                    }
                },
                {
                    PermissionGroups.Report, new List<ModulePermissionAdvance> {
                        ModulePermissionAdvance.ReportAccounting,
                        ModulePermissionAdvance.Sale
                    }
                },
                {
                    PermissionGroups.Payroll, new List<ModulePermissionAdvance> {
                        ModulePermissionAdvance.Payroll,
                        ModulePermissionAdvance.PayrollSalary,
                        ModulePermissionAdvance.PayrollWindoftax,
                        ModulePermissionAdvance.PayrollSocialSecurityCard,
                        ModulePermissionAdvance.OnlinePayroll2,
                        ModulePermissionAdvance.OnlinePayroll
                    }
                },
                {
                    PermissionGroups.SettingGL, new List<ModulePermissionAdvance> {
                        ModulePermissionAdvance.SettingGeneralJournal,
                        ModulePermissionAdvance.SettingCoACategory,
                        ModulePermissionAdvance.SettingJournal,
                        ModulePermissionAdvance.SettingCoAList
                    }
                },
                {
                    PermissionGroups.Setting, new List<ModulePermissionAdvance> {
                        ModulePermissionAdvance.Settings,
                        ModulePermissionAdvance.SettingsCompany
                    }
                }
            };

            if (ModulePermissionConfigs.ContainsKey(permissionGroup))
            {
                return ModulePermissionConfigs[permissionGroup];
            }
            // Every declared group has an entry, so this empty list comes back only for a value
            // cast from an undeclared number; such a group writes nothing and reads as false.
            return new List<ModulePermissionAdvance>();
        }

        /// <summary>
        /// Profile mapped permission group from original
        /// </summary>
        public enum PermissionGroups
        {
            /// <summary>
            /// Members are listed out of value order, but the loops above follow the values 1, 3, 5
            /// up to 19, and that order decides which overlapping group is written last.
            /// </summary>
            DocumentSell = 3,
            DocumentBuy = 1,
            SelfDocumentBuy = 5,
            SelfDocumentSell = 7,
            SelfCreditNoteDebitNote = 9,
            SelfWithHoldingTax = 11,
            Report = 13,
            Payroll = 15,
            SettingGL = 17,
            Setting = 19
        }
    }
}
