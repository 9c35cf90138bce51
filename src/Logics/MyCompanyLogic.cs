/*
 * Manages a company's record and its preferences. It reads active companies, swaps the logo and
 * rubber-stamp file names, soft-deletes companies, updates company info with a derived VAT rate
 * and document titles, and writes document titles, running-number starts and other preference
 * flags. Most methods load a record through a data handler, change fields and save it, returning
 * true when Save reports a positive count. Several methods take the company and user from the
 * current profile instead of a parameter. Inline VAT and discount flags live in a separate global
 * settings object read and replaced through SettingMongoDataHandler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using Dallanix.Data;
using Dallanix.CurrentProfile;
using Core.Util;
using System.Drawing;
using System.Linq.Expressions;
using Dallanix.Logic.Services;
using Core.Extensions;
using Dallanix.Data.Handlers;
using Dallanix.Logic.Models;
using Dallanix.Logic.Interfaces.Service;
using Core.Util;

namespace Dallanix.Logic.Logics
{
    /// <summary>
    /// Business logic over Company and CompanyPreferences for the company screens, exposed through
    /// both implemented interfaces.
    /// </summary>
    public class MyCompanyLogic : Interfaces.IMyCompanyLogic, ICompanyLogic
    {
        /// <summary>
        /// Supplies the company id used by the parameterless logo and stamp methods, the previous
        /// company type in UpdateCompanyInfo, and the user id written to ModifiedBy.
        /// </summary>
        ICurrentProfile _currentProfile;
        /// <summary>
        /// Loads and saves Company rows. Lookups by id here filter on IsActive, so a deactivated
        /// company is not found.
        /// </summary>
        IDataHandler<Company> _companyHandler;
        /// <summary>
        /// Loads and saves CompanyPreferences rows by CompanyId. Its Context() is also handed to
        /// the serial-ticket update in UpdateDocumentNumber.
        /// </summary>
        IDataHandler<CompanyPreferences> _companyPreferenceHandler;
        DataService _dataService;
        /// <summary>
        /// Reads, creates and replaces the CompanyGlobalSetting object stored per company id.
        /// </summary>
        SettingMongoDataHandler _settingMongoDataHandler;
        /// <summary>
        /// Deletes the previous logo or rubber-stamp file when the parameterless-profile update
        /// methods replace a file name.
        /// </summary>
        IFileManagementService _fileManagementService;

        /// <summary>
        /// Stores each dependency as given. Nothing is checked here, so a missing dependency only
        /// shows up when a method uses it.
        /// </summary>
        public MyCompanyLogic(
            ICurrentProfile currentProfile
            , IDataHandler<Company> companyHandler
            , DataService dataService
            , IDataHandler<CompanyPreferences> companyPreferenceHandler
            , SettingMongoDataHandler settingMongoDataHandler
            , IFileManagementService fileManagementService)
        {
            _currentProfile = currentProfile;
            _companyHandler = companyHandler;
            _companyPreferenceHandler = companyPreferenceHandler;
            _dataService = dataService;
            _settingMongoDataHandler = settingMongoDataHandler;
            _fileManagementService = fileManagementService;
        }

        /// <summary>
        /// Returns only active companies whose Id appears in ids. The two extra lambdas name the
        /// related preferences and subscription for the handler to load with each company. An empty
        /// ids list matches nothing.
        /// </summary>
        public IList<Company> GetCompanyList(List<long> ids)
        {
            var companies = _companyHandler.FindList(c => ids.Contains(c.Id) && c.IsActive,
                c => c.CompanyPreferences,
                c => c.CompanySubscription);

            return companies;
        }

        /// <summary>
        /// Builds an ImageResult for the current profile's company from the profile's media folder,
        /// the company id as text and the stored logo file name. CompanyId is also set on the
        /// result.
        /// </summary>
        public Dallanix.Logic.Models.ImageResult GetCompanyLogo()
        {
            var companyId = _currentProfile.Company.Id;
            var company = _companyHandler.Find(c => c.Id == companyId && c.IsActive);

            return new Models.ImageResult(_currentProfile.MediaFolder, companyId.ToString(), company.LogoImage) { CompanyId = companyId }; ;
        }

        /// <summary>
        /// Same as GetCompanyLogo, but the file name comes from CompanyPreferences.RubberStampUrl.
        /// That is why the preferences are requested with the company.
        /// </summary>
        public Dallanix.Logic.Models.ImageResult GetCompanyRubberStamp()
        {
            var companyId = _currentProfile.Company.Id;
            var company = _companyHandler.Find(c => c.Id == companyId && c.IsActive, c => c.CompanyPreferences);
            return new Models.ImageResult(_currentProfile.MediaFolder, companyId.ToString(), company.CompanyPreferences.RubberStampUrl) { CompanyId = companyId };
        }

        /// <summary>
        /// Replaces the current company's logo file name. Example: stored "a.png" and fileName
        /// "b.png" deletes "a.png" through the file service, stores "b.png" and saves. Passing
        /// "a.png" again touches neither storage nor database and returns true.
        /// </summary>
        public bool UpdateCompanyLogo(string fileName)
        {
            var companyId = _currentProfile.Company.Id;
            var company = _companyHandler.Find(c => c.Id == companyId && c.IsActive);
            int resultSave = 0;

            // Ordinary string comparison, so names differing only in letter case count as a
            // change.
            if (company.LogoImage != fileName)
            {
                //Delete old flie
                if (!string.IsNullOrEmpty(company.LogoImage))
                {
                    _fileManagementService.DeleteCompanyLogo(company.LogoImage);
                }

                company.LogoImage = fileName;
                resultSave = _companyHandler.Save(CreateUpdateMode.Modified, company);
            }
            else
            {
                // An unchanged name is reported as success without saving.
                resultSave = 1;
            }

            return resultSave > 0;
        }

        /// <summary>
        /// Rubber-stamp counterpart of UpdateCompanyLogo. The value lives on CompanyPreferences, so
        /// the preferences row, not the company row, is saved.
        /// </summary>
        public bool UpdateCompanyRubberStamp(string fileName)
        {
            var companyId = _currentProfile.Company.Id;
            var company = _companyHandler.Find(c => c.Id == companyId && c.IsActive, c => c.CompanyPreferences);
            int resultSave = 0;
            if (company.CompanyPreferences.RubberStampUrl != fileName)
            {
                //Delete old flie
                if (!string.IsNullOrEmpty(company.CompanyPreferences.RubberStampUrl))
                {
                    _fileManagementService.DeleteCompanyRubberStamp(company.CompanyPreferences.RubberStampUrl);
                }
                company.CompanyPreferences.RubberStampUrl = fileName;
                resultSave = _companyPreferenceHandler.Save(CreateUpdateMode.Modified, company.CompanyPreferences);
            }
            else
            {
                resultSave = 1;
            }

            return resultSave > 0;
        }

        /// <summary>
        /// Inserts the company as given and returns true when Save reports at least one affected
        /// row.
        /// </summary>
        public bool CreateCompany(Company company)
        {
            return _companyHandler.Save(CreateUpdateMode.Add, company) > 0;
        }

        /// <summary>
        /// Soft delete: the row stays, but with IsActive false it no longer matches the active-only
        /// lookups in this class, GetCompanyList included. ModifiedOn uses local time.
        /// </summary>
        public bool RemoveCompany(Company company)
        {
            company.IsActive = false;
            company.ModifiedOn = DateTime.Now;
            company.ModifiedBy = _currentProfile.User.Id;
            return _companyHandler.Save(CreateUpdateMode.Modified, company) > 0;
        }

        /// <summary>
        /// Saves edited company info after normalising it. Addresses are split for both languages,
        /// and branch fields are cleared for Personal companies. The VAT rate is derived from the
        /// type. If the type differs from the profile's, the document titles and two print flags
        /// are reset and the preferences are saved. The company row is always saved.
        /// </summary>
        public bool UpdateCompanyInfo(Company company)
        {
            var result = 0;
            company.SplitAddress(AddressLanguange.EN);
            company.SplitAddress(AddressLanguange.TH);

            if (company.CompanyType == CompanyTypeEnum.Personal)
            {
                // A Personal company carries no branch, so all three branch fields are emptied in
                // one chained assignment.
                company.Branch = company.BranchForeign = company.BranchCode = string.Empty;
            }

            // Personal and Juristic companies get a VAT rate of 0. Any other type reads the
            // "VATRate" app setting, and int.Parse throws if that text is not an integer.
            if (company.CompanyType == CompanyTypeEnum.Personal || company.CompanyType == CompanyTypeEnum.Juristic)
            {
                company.VATRate = 0;
            }
            else
            {
                company.VATRate = int.Parse(ConfigurationManager.GetAppSetting("VATRate").ToString());
            }

            // When type is change update related titles
            if (_currentProfile.Company.CompanyType != company.CompanyType)
            {
                // Each branch writes English and Thai titles for seven document types. Quotation,
                // receipt and purchase order always use "DocumentTitle1". Billing note, invoice,
                // credit note and debit note use the "_Personal" keys for Personal, the "_Private"
                // keys for Juristic and the plain keys otherwise. The invoice keys are based on
                // "DocumentTitle3". All branches set PrintOneInvoice true and UsePartialReceipt
                // false.
                switch (company.CompanyType)
                {
                    case CompanyTypeEnum.Personal:
                        company.CompanyPreferences.QuotationTitleEN = Resources.LblQuotation.ResourceManager.TranslateResource("DocumentTitle1", CultureType.English);
                        company.CompanyPreferences.QuotationTitleTH = Resources.LblQuotation.ResourceManager.TranslateResource("DocumentTitle1", CultureType.Thai);
                        company.CompanyPreferences.BillingNoteTitleEN = Resources.LblBillingNote.ResourceManager.TranslateResource("DocumentTitle1_Personal", CultureType.English);
                        company.CompanyPreferences.BillingNoteTitleTH = Resources.LblBillingNote.ResourceManager.TranslateResource("DocumentTitle1_Personal", CultureType.Thai);
                        company.CompanyPreferences.InvoiceTitleEN = Resources.LblInvoice.ResourceManager.TranslateResource("DocumentTitle3_Personal", CultureType.English);
                        company.CompanyPreferences.InvoiceTitleTH = Resources.LblInvoice.ResourceManager.TranslateResource("DocumentTitle3_Personal", CultureType.Thai);
                        company.CompanyPreferences.ReceiptTitleEN = Resources.LblReceipt.ResourceManager.TranslateResource("DocumentTitle1", CultureType.English);
                        company.CompanyPreferences.ReceiptTitleTH = Resources.LblReceipt.ResourceManager.TranslateResource("DocumentTitle1", CultureType.Thai);
                        company.CompanyPreferences.PurchaseOrderTitleEN = Resources.LblPurchaseOrder.ResourceManager.TranslateResource("DocumentTitle1", CultureType.English);
                        company.CompanyPreferences.PurchaseOrderTitleTH = Resources.LblPurchaseOrder.ResourceManager.TranslateResource("DocumentTitle1", CultureType.Thai);
                        company.CompanyPreferences.CreditNoteTitleEN = Resources.LblCreditNote.ResourceManager.TranslateResource("DocumentTitle1_Personal", CultureType.English);
                        company.CompanyPreferences.CreditNoteTitleTH = Resources.LblCreditNote.ResourceManager.TranslateResource("DocumentTitle1_Personal", CultureType.Thai);
                        company.CompanyPreferences.DebitNoteTitleEN = Resources.LblDebitNote.ResourceManager.TranslateResource("DocumentTitle1_Personal", CultureType.English);
                        company.CompanyPreferences.DebitNoteTitleTH = Resources.LblDebitNote.ResourceManager.TranslateResource("DocumentTitle1_Personal", CultureType.Thai);
                        company.CompanyPreferences.PrintOneInvoice = true;
                        company.CompanyPreferences.UsePartialReceipt = false;
                        break;
                    case CompanyTypeEnum.Juristic:
                        company.CompanyPreferences.QuotationTitleEN = Resources.LblQuotation.ResourceManager.TranslateResource("DocumentTitle1", CultureType.English);
                        company.CompanyPreferences.QuotationTitleTH = Resources.LblQuotation.ResourceManager.TranslateResource("DocumentTitle1", CultureType.Thai);
                        company.CompanyPreferences.BillingNoteTitleEN = Resources.LblBillingNote.ResourceManager.TranslateResource("DocumentTitle1_Private", CultureType.English);
                        company.CompanyPreferences.BillingNoteTitleTH = Resources.LblBillingNote.ResourceManager.TranslateResource("DocumentTitle1_Private", CultureType.Thai);
                        company.CompanyPreferences.InvoiceTitleEN = Resources.LblInvoice.ResourceManager.TranslateResource("DocumentTitle3_Private", CultureType.English);
                        company.CompanyPreferences.InvoiceTitleTH = Resources.LblInvoice.ResourceManager.TranslateResource("DocumentTitle3_Private", CultureType.Thai);
                        company.CompanyPreferences.ReceiptTitleEN = Resources.LblReceipt.ResourceManager.TranslateResource("DocumentTitle1", CultureType.English);
                        company.CompanyPreferences.ReceiptTitleTH = Resources.LblReceipt.ResourceManager.TranslateResource("DocumentTitle1", CultureType.Thai);
                        company.CompanyPreferences.PurchaseOrderTitleEN = Resources.LblPurchaseOrder.ResourceManager.TranslateResource("DocumentTitle1", CultureType.English);
                        company.CompanyPreferences.PurchaseOrderTitleTH = Resources.LblPurchaseOrder.ResourceManager.TranslateResource("DocumentTitle1", CultureType.Thai);
                        company.CompanyPreferences.CreditNoteTitleEN = Resources.LblCreditNote.ResourceManager.TranslateResource("DocumentTitle1_Private", CultureType.English);
                        company.CompanyPreferences.CreditNoteTitleTH = Resources.LblCreditNote.ResourceManager.TranslateResource("DocumentTitle1_Private", CultureType.Thai);
                        company.CompanyPreferences.DebitNoteTitleEN = Resources.LblDebitNote.ResourceManager.TranslateResource("DocumentTitle1_Private", CultureType.English);
                        company.CompanyPreferences.DebitNoteTitleTH = Resources.LblDebitNote.ResourceManager.TranslateResource("DocumentTitle1_Private", CultureType.Thai);
                        company.CompanyPreferences.PrintOneInvoice = true;
                        company.CompanyPreferences.UsePartialReceipt = false;
                        break;
                    default:
                        company.CompanyPreferences.QuotationTitleEN = Resources.LblQuotation.ResourceManager.TranslateResource("DocumentTitle1", CultureType.English);
                        company.CompanyPreferences.QuotationTitleTH = Resources.LblQuotation.ResourceManager.TranslateResource("DocumentTitle1", CultureType.Thai);
                        company.CompanyPreferences.BillingNoteTitleEN = Resources.LblBillingNote.ResourceManager.TranslateResource("DocumentTitle1", CultureType.English);
                        company.CompanyPreferences.BillingNoteTitleTH = Resources.LblBillingNote.ResourceManager.TranslateResource("DocumentTitle1", CultureType.Thai);
                        company.CompanyPreferences.InvoiceTitleEN = Resources.LblInvoice.ResourceManager.TranslateResource("DocumentTitle3", CultureType.English);
                        company.CompanyPreferences.InvoiceTitleTH = Resources.LblInvoice.ResourceManager.TranslateResource("DocumentTitle3", CultureType.Thai);
                        company.CompanyPreferences.ReceiptTitleEN = Resources.LblReceipt.ResourceManager.TranslateResource("DocumentTitle1", CultureType.English);
                        company.CompanyPreferences.ReceiptTitleTH = Resources.LblReceipt.ResourceManager.TranslateResource("DocumentTitle1", CultureType.Thai);
                        company.CompanyPreferences.PurchaseOrderTitleEN = Resources.LblPurchaseOrder.ResourceManager.TranslateResource("DocumentTitle1", CultureType.English);
                        company.CompanyPreferences.PurchaseOrderTitleTH = Resources.LblPurchaseOrder.ResourceManager.TranslateResource("DocumentTitle1", CultureType.Thai);
                        company.CompanyPreferences.CreditNoteTitleEN = Resources.LblCreditNote.ResourceManager.TranslateResource("DocumentTitle1", CultureType.English);
                        company.CompanyPreferences.CreditNoteTitleTH = Resources.LblCreditNote.ResourceManager.TranslateResource("DocumentTitle1", CultureType.Thai);
                        company.CompanyPreferences.DebitNoteTitleEN = Resources.LblDebitNote.ResourceManager.TranslateResource("DocumentTitle1", CultureType.English);
                        company.CompanyPreferences.DebitNoteTitleTH = Resources.LblDebitNote.ResourceManager.TranslateResource("DocumentTitle1", CultureType.Thai);
                        company.CompanyPreferences.PrintOneInvoice = true;
                        company.CompanyPreferences.UsePartialReceipt = false;
                        break;
                }

                // The preferences row is saved only when the type changed. Its count is added to
                // result, so the method reports success if either save affects a row.
                result += _companyPreferenceHandler.Save(CreateUpdateMode.Modified, company.CompanyPreferences);
            }


            // The company row is saved on every call, stamped with the local time and the current
            // user.
            company.ModifiedOn = DateTime.Now;
            company.ModifiedBy = _currentProfile.User.Id;
            result += _companyHandler.Save(CreateUpdateMode.Modified, company);
            return result > 0;
        }

        /// <summary>
        /// Copies only the fourteen title fields (English and Thai for seven document types) onto
        /// the stored preferences of companyId. Every other preference field keeps its stored
        /// value.
        /// </summary>
        public bool UpdateCompanyDocumentHeader(long companyId, CompanyPreferences header)
        {
            var companyPreference = _companyPreferenceHandler.Find(c => c.CompanyId == companyId);
            companyPreference.QuotationTitleEN = header.QuotationTitleEN;
            companyPreference.QuotationTitleTH = header.QuotationTitleTH;
            companyPreference.BillingNoteTitleEN = header.BillingNoteTitleEN;
            companyPreference.BillingNoteTitleTH = header.BillingNoteTitleTH;
            companyPreference.InvoiceTitleEN = header.InvoiceTitleEN;
            companyPreference.InvoiceTitleTH = header.InvoiceTitleTH;
            companyPreference.ReceiptTitleEN = header.ReceiptTitleEN;
            companyPreference.ReceiptTitleTH = header.ReceiptTitleTH;
            companyPreference.PurchaseOrderTitleEN = header.PurchaseOrderTitleEN;
            companyPreference.PurchaseOrderTitleTH = header.PurchaseOrderTitleTH;
            companyPreference.CreditNoteTitleEN = header.CreditNoteTitleEN;
            companyPreference.CreditNoteTitleTH = header.CreditNoteTitleTH;
            companyPreference.DebitNoteTitleEN = header.DebitNoteTitleEN;
            companyPreference.DebitNoteTitleTH = header.DebitNoteTitleTH;
            return _companyPreferenceHandler.Save(CreateUpdateMode.Modified, companyPreference) > 0;

        }

        /// <summary>
        /// Applies the running-number start for one document type. The prefix, starting year, month
        /// and number are copied from running, and the serial ticket is reset through
        /// UpdateDocumentNumber. For any other DocumentTypes value, only SettingsInitiated and the
        /// modification time are saved.
        /// </summary>
        public bool UpdateCompanyDocumentRunningNumber(long companyId, CompanyPreferences running, DocumentTypes documentType)
        {
            var companyPreference = _companyPreferenceHandler.Find(c => c.CompanyId == companyId);
            // Set on every call, whichever document type is passed.
            companyPreference.SettingsInitiated = true;
            companyPreference.RunningNumberSettingsModifiedOn = DateTime.Now;

            switch (documentType)
            {
                case DocumentTypes.Quotation:
                    companyPreference.QuotationPrefix = running.QuotationPrefix;
                    companyPreference.QuotationStartingMonth = running.QuotationStartingMonth;
                    companyPreference.QuotationStartingNumber = running.QuotationStartingNumber;
                    companyPreference.QuotationStartingYear = running.QuotationStartingYear;
                    companyPreference.QuotationRunningNumberModifiedOn = DateTime.Now;
                    // Uses the current profile's company, not companyId, when resetting the serial
                    // ticket. The values passed are the ones just copied from running.
                    UpdateDocumentNumber(_currentProfile.Company, documentType, companyPreference.QuotationStartingYear, companyPreference.QuotationStartingMonth, companyPreference.QuotationStartingNumber);
                    break;
                case DocumentTypes.BillingNote:
                    companyPreference.BillingNotePrefix = running.BillingNotePrefix;
                    companyPreference.BillingNoteStartingMonth = running.BillingNoteStartingMonth;
                    companyPreference.BillingNoteStartingNumber = running.BillingNoteStartingNumber;
                    companyPreference.BillingNoteStartingYear = running.BillingNoteStartingYear;
                    companyPreference.BillingNoteRunningNumberModifiedOn = DateTime.Now;
                    UpdateDocumentNumber(_currentProfile.Company, documentType, companyPreference.BillingNoteStartingYear, companyPreference.BillingNoteStartingMonth, companyPreference.BillingNoteStartingNumber);
                    break;
                case DocumentTypes.Invoice:
                    companyPreference.InvoicePrefix = running.InvoicePrefix;
                    companyPreference.InvoiceStartingMonth = running.InvoiceStartingMonth;
                    companyPreference.InvoiceStartingNumber = running.InvoiceStartingNumber;
                    companyPreference.InvoiceStartingYear = running.InvoiceStartingYear;
                    companyPreference.InvoiceRunningNumberModifiedOn = DateTime.Now;
                    UpdateDocumentNumber(_currentProfile.Company, documentType, companyPreference.InvoiceStartingYear, companyPreference.InvoiceStartingMonth, companyPreference.InvoiceStartingNumber);
                    break;
                case DocumentTypes.Receipt:
                    companyPreference.ReceiptPrefix = running.ReceiptPrefix;
                    companyPreference.ReceiptStartingMonth = running.ReceiptStartingMonth;
                    companyPreference.ReceiptStartingNumber = running.ReceiptStartingNumber;
                    companyPreference.ReceiptStartingYear = running.ReceiptStartingYear;
                    companyPreference.ReceiptRunningNumberModifiedOn = DateTime.Now;
                    UpdateDocumentNumber(_currentProfile.Company, documentType, companyPreference.ReceiptStartingYear, companyPreference.ReceiptStartingMonth, companyPreference.ReceiptStartingNumber);
                    break;
                case DocumentTypes.PurchaseOrder:
                    companyPreference.PurchaseOrderPrefix = running.PurchaseOrderPrefix;
                    companyPreference.PurchaseOrderStartingMonth = running.PurchaseOrderStartingMonth;
                    companyPreference.PurchaseOrderStartingNumber = running.PurchaseOrderStartingNumber;
                    companyPreference.PurchaseOrderStartingYear = running.PurchaseOrderStartingYear;
                    companyPreference.PurchaseOrderRunningNumberModifiedOn = DateTime.Now;
                    UpdateDocumentNumber(_currentProfile.Company, documentType, companyPreference.PurchaseOrderStartingYear, companyPreference.PurchaseOrderStartingMonth, companyPreference.PurchaseOrderStartingNumber);
                    break;
                case DocumentTypes.Purchase:
                    companyPreference.PurchasePrefix = running.PurchasePrefix;
                    companyPreference.PurchaseStartingMonth = running.PurchaseStartingMonth;
                    companyPreference.PurchaseStartingNumber = running.PurchaseStartingNumber;
                    companyPreference.PurchaseStartingYear = running.PurchaseStartingYear;
                    companyPreference.PurchaseRunningNumberModifiedOn = DateTime.Now;
                    UpdateDocumentNumber(_currentProfile.Company, documentType, companyPreference.PurchaseStartingYear, companyPreference.PurchaseStartingMonth, companyPreference.PurchaseStartingNumber);
                    break;
            }
            // The preferences row is saved after the serial ticket call in the switch has run.
            return _companyPreferenceHandler.Save(CreateUpdateMode.Modified, companyPreference) > 0;
        }

        /// <summary>
        /// Turns optional year and month into the first day of that month and passes it with the
        /// starting number to SetDocumentSerialTicket. Example: year null and month 3 gives March 1
        /// of the current year. Both null give the first day of the current month. A month outside
        /// 1 to 12 makes the DateTime constructor throw.
        /// </summary>
        public void UpdateDocumentNumber(Company _company, DocumentTypes docType, int? year, int? month, long number)
        {
            var _year = year.HasValue ? (int)year : DateTime.Now.Year;
            var _month = month.HasValue ? (int)month : DateTime.Now.Month;
            var date = new DateTime(_year, _month, 1);
            // The preference handler's context is cast to InvoicingEntities. This throws
            // InvalidCastException if the handler holds another context type.
            _company.SetDocumentSerialTicket((InvoicingEntities)_companyPreferenceHandler.Context(), docType, date, number);
        }

        /// <summary>
        /// Each flag is written only when a value is given. A null argument keeps the stored value,
        /// which lets UpdateCompanyDocumentFunction change withholding alone.
        /// </summary>
        public bool UpdateCompanyOtherSettings(long companyId, bool? useWithholdingTax, bool? useColorPrint)
        {
            var companyPreference = _companyPreferenceHandler.Find(c => c.CompanyId == companyId);
            companyPreference.ShowWithHolding = useWithholdingTax.HasValue ? (bool)useWithholdingTax : companyPreference.ShowWithHolding;
            companyPreference.PrintColor = useColorPrint.HasValue ? (bool)useColorPrint : companyPreference.PrintColor;

            return _companyPreferenceHandler.Save(CreateUpdateMode.Modified, companyPreference) > 0;
        }

        /// <summary>
        /// Stores the email template with line breaks turned into HTML breaks. Only
        /// Environment.NewLine sequences are replaced, so a different line ending stays as it is.
        /// Trim runs after the replacement, so "Hi\r\n" becomes "Hi&lt;br/&gt;" on Windows and the
        /// trailing break is kept.
        /// </summary>
        public bool UpdateCompanyEmailTemplate(long companyId, string emailTemplate)
        {
            var template = string.IsNullOrEmpty(emailTemplate) ? string.Empty : emailTemplate.Replace(Environment.NewLine, "<br/>");
            var companyPreference = _companyPreferenceHandler.Find(c => c.CompanyId == companyId);
            companyPreference.EmailMessageTemplate = template.Trim();
            return _companyPreferenceHandler.Save(CreateUpdateMode.Modified, companyPreference) > 0;
        }

        /// <summary>
        /// A null or empty remark is stored as an empty string. Other text is stored with
        /// surrounding whitespace trimmed.
        /// </summary>
        public bool UpdateCompanyDefaultRemark(long companyId, string defaultRemarks)
        {
            var remarks = string.IsNullOrEmpty(defaultRemarks) ? string.Empty : defaultRemarks;
            var companyPreference = _companyPreferenceHandler.Find(c => c.CompanyId == companyId);
            companyPreference.DefaultRemarks = remarks.Trim();
            return _companyPreferenceHandler.Save(CreateUpdateMode.Modified, companyPreference) > 0;
        }

        /// <summary>
        /// Overwrites the selected document template on the company's preferences.
        /// </summary>
        public bool UpdateCompanyDocumentTemplate(long companyId, DocumentTemplates template)
        {
            var companyPreference = _companyPreferenceHandler.Find(c => c.CompanyId == companyId);
            companyPreference.DocumentTemplates = template;
            return _companyPreferenceHandler.Save(CreateUpdateMode.Modified, companyPreference) > 0;
        }

        /// <summary>
        /// Saves an uploaded logo under the company's folder, then points the company's LogoImage
        /// at it. Unlike the single-argument overload, no previous file is deleted here, and the
        /// active company row is found by companyId.
        /// </summary>
        public bool UpdateCompanyLogo(long companyId, UploadMode uploadMode, string logoUrl)
        {
            var uploadFiles = new List<FileUploadHelper.UploadedFileInfo>
                {
                    new FileUploadHelper.UploadedFileInfo
                    {
                        FileName = logoUrl,
                        MediaType = MediaTypes.Image
                    }
                };

            var setting = new FileUploadHelper.FileUploadSettings();
            // Every sub path sits under the company id folder, for example "42/" for company 42.
            setting.PathPrefix = companyId + "/";
            // Three output locations are registered, "thumbs/", "previews/" and the prefix folder
            // itself. Each has its own Point passed to FileUploadHelper as is.
            setting.SubPaths.Add("thumbs/", new FileUploadHelper.UploadConfiguration { Point = new Point(110, 0) });
            setting.SubPaths.Add("previews/", new FileUploadHelper.UploadConfiguration { Point = new Point(500, 0) });
            setting.SubPaths.Add(string.Empty, new FileUploadHelper.UploadConfiguration { Point = new Point(1400, 300) });

            FileUploadHelper.SaveUploadedFile(uploadFiles, setting);
            // Temp files under the same prefix are cleared only after the save call has returned.
            FileUploadHelper.ClearTempFiles(setting.PathPrefix);

            var company = _companyHandler.Find(c => c.Id == companyId && c.IsActive);
            company.LogoImage = logoUrl;
            return _companyHandler.Save(CreateUpdateMode.Modified, company) > 0;
        }

        /// <summary>
        /// Stamp counterpart of UpdateCompanyLogo(long, ...). The same three sub paths are written,
        /// then RubberStampUrl is set on the company's preferences and the preferences row is
        /// saved.
        /// </summary>
        public bool UpdateCompanyStamp(long companyId, UploadMode uploadMode, string strampUrl)
        {
            var uploadFiles = new List<FileUploadHelper.UploadedFileInfo>
                {
                    new FileUploadHelper.UploadedFileInfo
                    {
                        FileName = strampUrl,
                        MediaType = MediaTypes.Image
                    }
                };

            var setting = new FileUploadHelper.FileUploadSettings();
            setting.PathPrefix = companyId + "/";
            setting.SubPaths.Add("thumbs/", new FileUploadHelper.UploadConfiguration { Point = new Point(110, 0) });
            setting.SubPaths.Add("previews/", new FileUploadHelper.UploadConfiguration { Point = new Point(500, 0) });
            setting.SubPaths.Add(string.Empty, new FileUploadHelper.UploadConfiguration { Point = new Point(1400, 300) });

            FileUploadHelper.SaveUploadedFile(uploadFiles, setting);
            FileUploadHelper.ClearTempFiles(setting.PathPrefix);

            var company = _companyHandler.Find(c => c.Id == companyId && c.IsActive);
            company.CompanyPreferences.RubberStampUrl = strampUrl;
            return _companyPreferenceHandler.Save(CreateUpdateMode.Modified, company.CompanyPreferences) > 0;

        }

        /// <summary>
        /// Updates the inline VAT and discount flags in the global settings for companyId, and
        /// ShowWithHolding in the relational preferences. The return value comes only from
        /// ReplaceSettings; the result of the preference save is not used.
        /// </summary>
        public bool UpdateCompanyDocumentFunction(long companyId, CompanyPreferences companyPreferences, CompanyGlobalSetting companyGlobalSettings)
        {
            var settings = _settingMongoDataHandler.FindSettings(companyId);
            if (settings == null)
            {
                settings = _settingMongoDataHandler.SetDefaultSettings(_currentProfile.Company.Id, _currentProfile.Company.CompanyPreferences.Remarks, null);
            }
            settings.UseInlineVat = companyGlobalSettings.UseInlineVat;
            settings.UseInlineDiscount = companyGlobalSettings.UseInlineDiscount;
            // Passing null for color printing leaves PrintColor unchanged, so only the withholding
            // flag changes here.
            UpdateCompanyOtherSettings(companyId, companyPreferences.ShowWithHolding, null);
            return _settingMongoDataHandler.ReplaceSettings(companyId, settings);
        }

        /// <summary>
        /// Replaces the whole settings object for the company with the one given, rather than
        /// merging fields.
        /// </summary>
        public bool UpdateCompanyGlobalSettings(long companyId, CompanyGlobalSetting companyGlobalSettings)
        {
            return _settingMongoDataHandler.ReplaceSettings(companyId, companyGlobalSettings);
        }
        /// <summary>
        /// Returns the stored settings as found. UpdateCompanyDocumentFunction treats a null from
        /// this lookup as "no settings yet".
        /// </summary>
        public CompanyGlobalSetting GetCompanyGlobalSetting(long companyId)
        {
            var result = _settingMongoDataHandler.FindSettings(companyId);

            return result;
        }

        /// <summary>
        /// Passes straight to the settings handler, which builds the default settings from the id,
        /// remarks and optional settings given, and returns what it produced.
        /// </summary>
        public CompanyGlobalSetting SetDefaultSetting(long companyId, string remarks, CompanyGlobalSetting companyGlobalSettings)
        {
            var result = _settingMongoDataHandler.SetDefaultSettings(companyId, remarks, companyGlobalSettings);
            return result;
        }
    }


}
