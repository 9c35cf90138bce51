/*
 * Runs the payroll migration steps for the company of the current profile. Payroll details,
 * payrolls, employees, payments and the linking of payroll details to payment ids each run a
 * stored procedure with the company id and an execute flag, then save the shared context. Employee
 * migration also copies the company's stored files from an "employee" folder to an "employees"
 * folder. The copy walks the folder tree recursively, using temporary credentials from the
 * security token service. Source objects are only copied, never deleted.
 */
using Core.Util.AWSHelpers;
using Dallanix.Data;
using Dallanix.Data.Handlers;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.GeneralLedger;
using Dallanix.Logic.MigrateProject.Models;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Transactions;
using Core.Util;
using Amazon.S3;
using Amazon.S3.Model;

namespace Dallanix.Logic.MigrateProject.Logics
{
    public class MigratePayrollLogic : BaseMigrateLogic
    {
        /// <summary>
        /// S3 helper built once in the constructor from the media key, secret and bucket app
        /// settings.
        /// </summary>
        private readonly S3Util _kconnectS3Util;

        /// <summary>
        /// Passes all handlers to the base class, with null for its last two arguments, then reads
        /// the S3 settings.
        /// </summary>
        public MigratePayrollLogic(
            ICurrentProfile currentProfile,
            IDataHandler<ChartOfAccount> coaHandler,
            IMongoDataHandler<MongoDocument, Core.Interface.IMongoDBContext> mongoHandler,
            IMongoDataHandler<TaxDocument, Core.Interface.IMongoDBContext> taxMongoHandler,
            IMongoDataHandler<MongoProductInventory, Core.Interface.IGLMongoDBContext> inventoryMongoHandler,
            IMongoDataHandler<BookOfAccount, Core.Interface.IGLMongoDBContext> bookOfAccountHandler,
            IDataHandler<ProductInventory> productInventoryHandler,
            IDataHandler<User> userHandler,
            IDataHandler<JournalEntry> journalHandler,
            IDataHandler<Receipt> receiptHandler,
            IDataHandler<Invoice> invoiceHandler,
            IDataHandler<CreditNote> creditNoteHandler,
            IDataHandler<DebitNote> debitNoteHandler,
            IDataHandler<DocumentReference> documentReferenceHandler,
            IDataHandler<DocumentSerialTicket> docSerialTicketHandler,
            IBookOfAccountService<Invoice, MongoDocument> invoiceBoaService,
            IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler,
            BookOfAccountMongoHandler bookOfAccountMongoHandler,
            IDataHandler<CompanyMigrations> companyMigrationsHandler,
            IDataHandler<ProductList> productHandler,
            IDataHandler<CompanyProduct> companyProductHandler,
            SettingMongoDataHandler settingGlobalHandler
            )
            : base(currentProfile, coaHandler, mongoHandler, taxMongoHandler, inventoryMongoHandler, bookOfAccountHandler, productInventoryHandler, userHandler, journalHandler, receiptHandler, invoiceHandler, creditNoteHandler, debitNoteHandler, documentReferenceHandler, docSerialTicketHandler, invoiceBoaService, systemChartOfAccountHandler, bookOfAccountMongoHandler, companyMigrationsHandler, productHandler, companyProductHandler, settingGlobalHandler, null, null)
        {
            var accessKeyId = ConfigurationManager.GetAppSetting("MediaAccessKeyId");
            var secretAccessKeyId = ConfigurationManager.GetAppSetting("MediaSecretKeyId");
            var bucketName = ConfigurationManager.GetAppSetting("MediaBucketName");
            _kconnectS3Util = new S3Util(accessKeyId, secretAccessKeyId, bucketName);
        }

        public void MigratePayrollDetails()
        {
            var query = "MigrateDallaNixPayrollDetails @companyId, @executeSql";

            object[] parameters =
                {
                    new SqlParameter { ParameterName = "@companyId", Value = this._currentProfile.Company.Id },
                    new SqlParameter { ParameterName = "@executeSql", Value = true }
                };

            // ToList forces the deferred SqlQuery to run. SaveChanges afterwards flushes any
            // changes tracked on the shared context.
            var results = _context.Database.SqlQuery<ResultMigrate>(query, parameters).ToList();
            _context.SaveChanges();
        }

        public void MigratePayrolls()
        {
            var query = "MigrateDallaNixPayrolls @companyId, @executeSql";

            object[] parameters =
                {
                    new SqlParameter { ParameterName = "@companyId", Value = this._currentProfile.Company.Id },
                    new SqlParameter { ParameterName = "@executeSql", Value = true }
                };

            var results = _context.Database.SqlQuery<ResultMigrate>(query, parameters).ToList();
            _context.SaveChanges();
        }

        public void MigrateEmployees()
        {
            // The employee stored procedure runs and is saved before the file copy starts, so a
            // failure during the copy leaves the database part already done.
            var query = "MigrateDallaNixEmployees @companyId, @executeSql";

            object[] parameters =
                {
                    new SqlParameter { ParameterName = "@companyId", Value = this._currentProfile.Company.Id },
                    new SqlParameter { ParameterName = "@executeSql", Value = true }
                };

            var results = _context.Database.SqlQuery<ResultMigrate>(query, parameters).ToList();
            _context.SaveChanges();

            //Copy files from the old employee folder
            string bucketName = ConfigurationManager.GetAppSetting("MediaBucketName");

            // Folder paths have the form bucket/companyId/folder. The first segment becomes the
            // bucket and the rest becomes the key prefix in _copyS3Folder.
            _copyS3Folder(
                $"{bucketName}/{_currentProfile.Company.Id}/employee",
                $"{bucketName}/{_currentProfile.Company.Id}/employees"
            );
        }

        public void MigratePayrollPayments()
        {
            var query = "MigrateDallaNixPayrollPayments @companyId, @executeSql";

            object[] parameters =
                {
                    new SqlParameter { ParameterName = "@companyId", Value = this._currentProfile.Company.Id },
                    new SqlParameter { ParameterName = "@executeSql", Value = true }
                };

            var results = _context.Database.SqlQuery<ResultMigrate>(query, parameters).ToList();
            _context.SaveChanges();
        }

        public void MigratePayrollDetailUpdatePaymentId()
        {
            var query = "MigrateDallaNixPayrollDetailPaymentId @companyId, @executeSql";

            object[] parameters =
                {
                    new SqlParameter { ParameterName = "@companyId", Value = this._currentProfile.Company.Id },
                    new SqlParameter { ParameterName = "@executeSql", Value = true }
                };

            var results = _context.Database.SqlQuery<ResultMigrate>(query, parameters).ToList();
            _context.SaveChanges();
        }

        /// <summary>
        /// Copies every object under the source prefix to the same relative key under the
        /// destination prefix, then recurses into each subfolder. It returns true whenever it
        /// finishes, and a failed SDK call surfaces as an exception. Each call, recursive ones
        /// included, builds its own client and session credentials.
        /// </summary>
        private bool _copyS3Folder(string source, string destination)
        {
            // The region is fixed to AP Southeast 1, and requests go over HTTPS because UseHttp is
            // false.
            var s3Config = new AmazonS3Config
            {
                ServiceURL = "s3.amazonaws.com",
                UseHttp = false,
                RegionEndpoint = Amazon.RegionEndpoint.APSoutheast1
            };
            var accessKeyId = ConfigurationManager.GetAppSetting("MediaAccessKeyId");
            var secretAccessKeyId = ConfigurationManager.GetAppSetting("MediaSecretKeyId");
            var s3Client = new AmazonS3Client(
               _getCredentials(accessKeyId, secretAccessKeyId),
               s3Config);

            // Only one leading slash and one trailing slash are removed, so splitting gives the
            // bucket first.
            source = source.StartsWith("/") ? source.Substring(1) : source;
            source = source.EndsWith("/") ? source.Substring(0, source.Length - 1) : source;

            // For example, "b/42/employee" gives bucket "b" and prefix "42/employee/". A source
            // with no slash gives an empty prefix, which covers the whole bucket.
            var sourceSplit = source.Split('/');
            var sourceBucket = sourceSplit[0];
            var sourceFolder = new System.Text.StringBuilder();
            for (int i = 1; i < sourceSplit.Length; i++)
            {
                sourceFolder.Append(sourceSplit[i]);
                sourceFolder.Append("/");
            }

            destination = destination.StartsWith("/") ? destination.Substring(1) : destination;
            destination = destination.EndsWith("/") ? destination.Substring(0, destination.Length - 1) : destination;

            // The destination is split the same way. For example, "b/42/employees" gives bucket
            // "b" and prefix "42/employees/".
            var destinationSplit = destination.Split('/');
            var destinationBucket = destinationSplit[0];
            var destinationFolder = new System.Text.StringBuilder();
            for (int i = 1; i < destinationSplit.Length; i++)
            {
                destinationFolder.Append(destinationSplit[i]);
                destinationFolder.Append("/");
            }

            // With "/" as the delimiter, the listing returns the objects directly under the
            // prefix, plus one CommonPrefix for each subfolder.
            ListObjectsRequest listRequest = new ListObjectsRequest
            {
                BucketName = sourceBucket,
                Prefix = sourceFolder.ToString(),
                Delimiter = "/"
            };

            // Async SDK calls are blocked on here, so the whole copy runs synchronously.
            ListObjectsResponse listResponse = s3Client.ListObjectsAsync(listRequest).GetAwaiter().GetResult();

            //Copy file
            foreach (S3Object file in listResponse.S3Objects ?? new List<S3Object>())
            {
                CopyObjectRequest copyRequest = new CopyObjectRequest();
                copyRequest.SourceBucket = file.BucketName;
                copyRequest.SourceKey = file.Key;
                copyRequest.DestinationBucket = destinationBucket;
                // The source prefix is swapped for the destination prefix. For example,
                // "42/employee/a.jpg" becomes "42/employees/a.jpg".
                copyRequest.DestinationKey = destinationFolder + file.Key.Substring(sourceFolder.Length);
                // Each copy is stored with a private ACL rather than keeping the source object's
                // ACL.
                copyRequest.CannedACL = S3CannedACL.Private;
                s3Client.CopyObjectAsync(copyRequest).GetAwaiter().GetResult();
            }

            //Recursive in Folder
            foreach (string folder in listResponse.CommonPrefixes ?? new List<string>())
            {
                // The source prefix is stripped, then the trailing slash. For example,
                // "42/employee/docs/" becomes "docs".
                var folderName = folder.Substring(sourceFolder.Length);
                folderName = folderName.Substring(0, folderName.Length - 1);
                // The recursion rebuilds full bucket/prefix paths. For example,
                // "b/42/employee/docs" is copied to "b/42/employees/docs".
                _copyS3Folder($"{source}/{folderName}", $"{destination}/{folderName}");
            }

            return true;
        }

        /// <summary>
        /// Exchanges the long-term access key and secret for temporary session credentials through
        /// the security token service.
        /// </summary>
        private Amazon.Runtime.SessionAWSCredentials _getCredentials(string accessKeyId, string secretAccessKeyId)
        {
            Amazon.SecurityToken.AmazonSecurityTokenServiceClient client = new Amazon.SecurityToken.AmazonSecurityTokenServiceClient(accessKeyId, secretAccessKeyId);
            Amazon.SecurityToken.Model.GetSessionTokenRequest getSessionTokenRequest = new Amazon.SecurityToken.Model.GetSessionTokenRequest();
            // The request sets no duration, so the service's default session lifetime applies.
            Amazon.SecurityToken.Model.Credentials credentials = client.GetSessionTokenAsync(getSessionTokenRequest).GetAwaiter().GetResult().Credentials;

            // The temporary key, secret and session token are wrapped together, so that S3 calls
            // sign with the session token.
            Amazon.Runtime.SessionAWSCredentials sessionAWSCredentials = new Amazon.Runtime.SessionAWSCredentials(
                credentials.AccessKeyId,
                credentials.SecretAccessKey,
                credentials.SessionToken
                );

            return sessionAWSCredentials;

        }
    }
}
