/*
 * Extends ICompanyLogic with per-company settings updates keyed by company id, each reporting
 * success as a bool. The updates cover running numbers per document type, header, template, remark
 * and email text, optional flags, logo and stamp by upload mode, global settings and document
 * functions.
 */
using Dallanix.Data;
using Dallanix.Logic.Models;

namespace Dallanix.Logic.Interfaces
{
    public interface IMyCompanyLogic : ICompanyLogic
    {
        bool UpdateCompanyDocumentRunningNumber(long companyId,
            CompanyPreferences running,
            DocumentTypes documentType);

        bool UpdateCompanyDocumentHeader(long companyId, CompanyPreferences companyPreferences);

        bool UpdateCompanyDocumentTemplate(long companyId, DocumentTemplates template);

        bool UpdateCompanyDefaultRemark(long companyId, string defaultRemark);

        bool UpdateCompanyEmailTemplate(long companyId, string emailTemplate);

        /// <summary>
        /// Both flags are nullable, so a call can carry a value for one and null for the other.
        /// </summary>
        bool UpdateCompanyOtherSettings(long companyId, bool? useWithholdingTax, bool? useColorPrint);

        bool UpdateCompanyLogo(long companyId, UploadMode uploadMode, string logoUrl);

        bool UpdateCompanyStamp(long companyId, UploadMode uploadMode, string stampUrl);

        bool UpdateCompanyGlobalSettings(long companyId, CompanyGlobalSetting companyGlobalSettings);
        CompanyGlobalSetting GetCompanyGlobalSetting(long companyId);
        CompanyGlobalSetting SetDefaultSetting(long companyId,string remarks, CompanyGlobalSetting companyGlobalSettings);

        /// <summary>
        /// These four members take no company id, unlike the updates above.
        /// </summary>
        ImageResult GetCompanyLogo();
        ImageResult GetCompanyRubberStamp();
        bool UpdateCompanyLogo(string fileName);
        bool UpdateCompanyRubberStamp(string fileName);

        bool UpdateCompanyDocumentFunction(long companyId, 
            CompanyPreferences companyPreferences, 
            CompanyGlobalSetting companyGlobalSettings);
    }
}
