/*
 * Looks up Thai companies by tax ID or by name, first in a per-user MongoDB cache of recent
 * results and otherwise through the VAT web service client. A search calls FindMongoRdCompany for
 * rows that match the keyword, the current user and a search date within the last 30 minutes. On a
 * hit, AddList reshapes those rows. On a miss, the user's whole cache is deleted and the service
 * is queried; RdDataAdapter then turns each returned row into a document and saves it back under
 * the keyword through SaveSearchCompany and SaveRdCompany. Documents from either path carry the
 * same six fields: tax ID, name, branch, address, post code and start date.
 */
using Dallanix.APIClient.RdWebService;
using Dallanix.Data;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Mongo;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Enum = System.Enum;

namespace Dallanix.Logic.APIHandlers
{
    public class RdWebServiceHandler
    {
        private Core.Interface.IMongoDBContext _context;
        private APIClient.RdWebService.VATServiceClient _client;
        private Company _currentCompany;
        private User _currentUser;
        /// <summary>
        /// Only this constructor sets the web service client and the current user. The search,
        /// cache-clearing, saving and paging methods read them, so the other two constructors suit
        /// only calls that use the context alone.
        /// </summary>
        public RdWebServiceHandler(Company currentCompany, User CurrentUser, Core.Interface.IMongoDBContext context)
        {
            _context = context;
            // The client is created with fixed credentials, and the public and secret key from its
            // Credentials are passed on every search call.
            _client = new APIClient.RdWebService.VATServiceClient("anonymous", "anonymous");
            _currentCompany = currentCompany;
            _currentUser = CurrentUser;
        }
        public RdWebServiceHandler(string connectionstring,string databaseName)
        {
            _context = new Dallanix.Data.Mongo.MongoDBContext(connectionstring, databaseName);
        }
        public RdWebServiceHandler(MongoDBContext db)
        {
            _context = db;
        }
        public Core.Interface.IMongoDBContext Context()
        {
            return _context;
        }
        /// <summary>
        /// Rows that this user cached for this exact keyword in the last 30 minutes are returned
        /// without calling the service.
        /// </summary>
        public List<BsonDocument> SearchByTaxID(string taxid)
        {
            List<BsonDocument> RList;
            var rdFilter = FindMongoRdCompany(taxid);
            if (rdFilter.Count == 0)
            {
                // On a miss, FindMongoRdCompany has already deleted the user's cached rows, so
                // results from earlier keywords are gone before the new ones are saved.
                var loginResponse = _client.SearchByTaxID.Search(_client.Credentials.PublicKey, _client.Credentials.SecretKey, new string[] { taxid });
                RList = RdDataAdapter(loginResponse, taxid);
            }
            else
            {
                RList = AddList(rdFilter);
            }
            return RList;
        }

        /// <summary>
        /// Follows the same flow as SearchByTaxID, but the service takes a single name instead of
        /// an array of tax IDs; the name also serves as the cache keyword.
        /// </summary>
        public List<BsonDocument> SearchByCompanyName(string companyName)
        {
            List<BsonDocument> RList;
            var rdFilter = FindMongoRdCompany(companyName);
            
            if(rdFilter.Count == 0)
            {
                var loginResponse = _client.SearchByName.Search(_client.Credentials.PublicKey, _client.Credentials.SecretKey, companyName);
                RList = RdDataAdapter(loginResponse, companyName);
            }
            else
            {
                RList = AddList(rdFilter);
            }
            return RList;
        }
        public List<MongoRdCompany> FindMongoRdCompany(string _keyword)
        {
            // Three conditions must all hold: an exact keyword match, a SearchDate later than now
            // minus 30 minutes, and the current user's id. The time is local, matching the
            // DateTime.Now that SaveSearchCompany stamps. A row saved at 10:00 matches at 10:29
            // but not at 10:31.
            var filter = Builders<MongoRdCompany>.Filter.Eq<string>("Keyword", _keyword) & Builders<MongoRdCompany>.Filter.Gt<DateTime>("SearchDate", DateTime.Now.Add((new TimeSpan(0, -30, 0)))) & Builders<MongoRdCompany>.Filter.Eq<long>("UserId", _currentUser.Id);
            try
            {
                var cursor = _context.Database.GetCollection<MongoRdCompany>(MongoDBCollection.RdCompanies.ToString()).Find(filter).ToList();
                // An empty result deletes every cached row of this user, expired or not, including
                // rows stored under other keywords.
                if(cursor.Count == 0)
                {
                    ClearMongoRdCompany();
                }
                return cursor;
            }
            catch (Exception e)
            {
                Logger.Write(e.ToString());
                // On a query failure the error is logged and null is returned rather than an empty
                // list.
                return null;
            };
        }
        public void ClearMongoRdCompany()
        {
            try
            {
                var collection = _context.Database.GetCollection<MongoRdCompany>(MongoDBCollection.RdCompanies.ToString());
                // Only the current user's rows are removed; the delete result is not inspected,
                // and errors go to the console rather than the logger.
                var filter = Builders<MongoRdCompany>.Filter.Eq(eq => eq.UserId, _currentUser.Id);
                var test = collection.DeleteMany(filter);
            }
            catch (Exception e)
            {
                Console.Write(e);
            };
        }
        /// <summary>
        /// Builds the same six-field documents that RdDataAdapter returns, so a cached result looks
        /// the same as a fresh one; an empty input gives an empty list.
        /// </summary>
        public List<BsonDocument> AddList(List<MongoRdCompany> _item)
        {
            var list = new List<BsonDocument>();
            BsonDocument resultDoc;
            foreach (var aws in _item)
            {
                resultDoc = new BsonDocument{
                                    { "CompanyTaxId", aws.CompanyTaxId },
                                    { "CompanyName", aws.CompanyName },
                                    { "Branch", aws.Branch },
                                    { "CompanyAddress", aws.CompanyAddress },
                                    { "PostCode", aws.PostCode },
                                    { "StartDate", aws.StartDate }
                                             };
                list.Add(resultDoc);
            }
            return list;
        }
        /// <summary>
        /// The response holds parallel arrays, one per field. Row i is read from index i of each
        /// array, and the row count comes from vNID, so every other array must be at least that
        /// long.
        /// </summary>
        private List<BsonDocument> RdDataAdapter(vat _resp, string keyword)
        {
            try
            {


                int count = _resp.vNID.GetLength(0);
                var list = new List<BsonDocument>();


                for (int i = 0; i < count; i++)
                {
                    string vNID = _resp.vNID[i].ToString();
                    // The null-conditional operators turn a missing title or name into an empty
                    // string, which leaves a stray leading or trailing space; the branch fields
                    // below are read without that guard.
                    string vName = (_resp.vtitleName[i]?.ToString()) + " " + (_resp.vName[i]?.ToString());
                    string vBranchName = _resp.vBranchTitleName[i].ToString() + " " + _resp.vBranchName[i].ToString();
                    var vBranchNumber = _resp.vBranchNumber[i].ToString();
                    // Branch number "0" marks the head office, so the service's branch name is
                    // replaced with the Thai word for head office.
                    if (vBranchNumber == "0")
                    {
                        vBranchName = "สำนักงานใหญ่";
                    }
                    string thambolTitle, amphurTitle;
                    // Bangkok addresses use แขวง and เขต as the subdistrict and district titles,
                    // while other provinces use ตำบล and อำเภอ. The Length check keeps an empty
                    // province array from being indexed at this point.
                    if (_resp.vProvince.Length != 0 && _resp.vProvince[i].ToString() == "กรุงเทพมหานคร")
                    {
                        thambolTitle = " แขวง";
                        amphurTitle = " เขต";
                    }
                    else
                    {
                        thambolTitle = " ตำบล";
                        amphurTitle = " อำเภอ";
                    }


                    // A field whose trimmed value is "-" counts as absent and contributes nothing;
                    // any other value gets a leading space and its Thai label.
                    string vBuildingName = ((_resp.vBuildingName[i].ToString().Trim() != "-") ? " อาคาร" + _resp.vBuildingName[i].ToString().ToString().Trim() : string.Empty);
                    string vFloorNumber = ((_resp.vFloorNumber[i].ToString().Trim() != "-") ? " ชั้น " + _resp.vFloorNumber[i].ToString().ToString().Trim() : string.Empty);
                    string vVillageName = ((_resp.vVillageName[i].ToString().Trim() != "-") ? " หมู่บ้าน" + _resp.vVillageName[i].ToString().ToString().Trim() : string.Empty);
                    string vRoomNumber = ((_resp.vRoomNumber[i].ToString().Trim() != "-") ? " ยูนิต " + _resp.vRoomNumber[i].ToString().ToString().Trim() : string.Empty);
                    string vHouseNumber = ((_resp.vHouseNumber[i].ToString().Trim() != "-") ? " " + _resp.vHouseNumber[i].ToString().ToString().Trim() : string.Empty);
                    string vMooNumber = ((_resp.vMooNumber[i].ToString().Trim() != "-") ? " หมู่" + _resp.vMooNumber[i].ToString().ToString().Trim() : string.Empty);
                    string vSoiName = ((_resp.vSoiName[i].ToString().Trim() != "-") ? " ซอย" + _resp.vSoiName[i].ToString().ToString().Trim() : string.Empty);
                    string vStreetName = ((_resp.vStreetName[i].ToString().Trim() != "-") ? " ถนน" + _resp.vStreetName[i].ToString().ToString().Trim() : string.Empty);
                    string vThambol = (_resp.vThambol[i].ToString().Trim() != "-") ? thambolTitle + _resp.vThambol[i].ToString().ToString().Trim() : string.Empty;
                    string vAmphur = (_resp.vAmphur[i].ToString().Trim() != "-") ? amphurTitle + _resp.vAmphur[i].ToString().ToString().Trim() : string.Empty;
                    string vProvince = (_resp.vProvince[i].ToString().Trim() != "-") ? " " + _resp.vProvince[i].ToString().ToString().Trim() : string.Empty;
                    // The parts are joined in this order: house number, floor, room, building,
                    // village, soi, moo, street, subdistrict, district, province. Trimming the
                    // house number keeps the address from starting with a space; for example,
                    // house "12" and soi "5" with everything else "-" gives "12 ซอย5".
                    string vCompanyAddress = vHouseNumber.Trim() + vFloorNumber + vRoomNumber + vBuildingName + vVillageName + vSoiName + vMooNumber + vStreetName + vThambol + vAmphur + vProvince;
                    string vPostCode = _resp.vPostCode[i].ToString().Trim();

                    var date = _resp.vBusinessFirstDate[i].ToString();
                    CultureInfo provider = new CultureInfo("th-TH", true);
                    // The date is parsed with the current culture, and its year is shifted by 543
                    // into the Buddhist era with no zero padding, so 2020-03-05 becomes
                    // "5/3/2563".
                    DateTime dt = DateTime.Parse(date);
                    string businessFirstDate = (dt.Day).ToString() + "/" + dt.Month + "/" + (dt.Year + 543).ToString();

                    var resultDoc = new BsonDocument{
                                        { "CompanyTaxId", vNID },
                                        { "CompanyName", vName },
                                        { "Branch", vBranchName },
                                        { "CompanyAddress", vCompanyAddress },
                                        { "PostCode", vPostCode },
                                        { "StartDate", businessFirstDate }
                                             };
                        // Each row is cached under the search keyword as soon as it is built, so a
                        // failure partway through the loop leaves the earlier rows saved.
                        SaveSearchCompany(
                            vNID,
                            vName,
                            vBranchName.ToString(),
                            vCompanyAddress,
                            vPostCode.ToString(),
                            businessFirstDate,
                            keyword
                            );

                    list.Add(resultDoc);
                }
                return list;
            }
            catch (InvalidOperationException e)
            {
                Logger.Write(e);
                return null;
            }
            catch (TimeoutException e)
            {
                Logger.Write(e);
                return null;
            }
        }
        /// <summary>
        /// Returns true when no cached row has this tax ID, across all users, and false when one
        /// exists or the query fails.
        /// </summary>
        public bool FindMongoRdCompanyInDb(string _taxid)
        {
            var filter = Builders<MongoRdCompany>.Filter.Eq(eq => eq.CompanyTaxId, _taxid);
            try
            {
                var cursor = _context.Database.GetCollection<MongoRdCompany>(MongoDBCollection.RdCompanies.ToString()).Find(filter).ToList();
                if (cursor.Count == 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                Logger.Write(e.ToString());
                return false;
            };
        }
        /// <summary>
        /// Stamps the row with the current time and user so that the 30-minute, per-user filter in
        /// FindMongoRdCompany finds it. Any failure is rethrown as a plain Exception that holds
        /// only the message.
        /// </summary>
        public void SaveSearchCompany(string CompanyTaxId,
            string CompanyName,
            string Branch,
            string CompanyAddress,
            string PostCode,
            string StartDate, string Keyword)
        {
            try
            {
                var items = new MongoRdCompany
                {
                    CompanyTaxId = CompanyTaxId,
                    CompanyName = CompanyName,
                    Branch = Branch,
                    CompanyAddress = CompanyAddress,
                    PostCode = PostCode,
                    StartDate = StartDate,
                    Keyword = Keyword,
                    SearchDate = DateTime.Now,
                    UserId = _currentUser.Id,
                };

                SaveRdCompany(items);

            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }

        }
        public void SaveRdCompany(MongoRdCompany _item)
        {
            try
            {
                _context.Database.GetCollection<MongoRdCompany>(MongoDBCollection.RdCompanies.ToString()).InsertOne(_item);
            }
            catch (Exception e)
            {
                // Wraps the driver error with a prefix and keeps it as the inner exception.
                throw new Exception("Insert into Mongo Failed with error : " + e.Message, e);
            }
        }
        /// <summary>
        /// Loads all of the user's cached rows into memory and slices out 100 per page, with pages
        /// numbered from 1.
        /// </summary>
        public List<MongoRdCompany> GetCompanyLimit(int pagenumber)
        {
            int _from = 100 * (pagenumber - 1);
            int _to = 100 * (pagenumber);
            var filter = Builders<MongoRdCompany>.Filter.Eq(eq => eq.UserId, _currentUser.Id);
            var cursor = _context.Database.GetCollection<MongoRdCompany>(MongoDBCollection.RdCompanies.ToString()).Find(filter).ToList();
            // maxPage is the row count divided by 100, rounded up, with a minimum of 1. For 250
            // rows it is 3, so page 2 returns GetRange(100, 100) and page 3 returns GetRange(200,
            // 50). For 0 rows it is 1, and page 1 returns an empty list.
            int maxPage = Math.Max(1, ((cursor.Count % 100) > 0) ? (cursor.Count / 100) + 1 : (cursor.Count / 100));
            if (maxPage != pagenumber)
            {
                return cursor.GetRange(_from, _to - _from);
            }
            else
            {
                return cursor.GetRange(_from, cursor.Count - _from);
            }
        }
    }
}
