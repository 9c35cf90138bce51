// Stand-in for the Revenue Department's VAT registry: the registered branches of a few companies, each with
// the fields the VAT service answers (Dallanix.APIClient.RdWebService.vat); "-" marks an empty field.
using System;
using System.Collections.Generic;
using System.Linq;

namespace RdVatService
{
    public class Branch
    {
        public string NID;
        public string TitleName;
        public string Name;
        public string BranchTitleName;
        public string BranchName;
        public int BranchNumber;
        public string BuildingName = "-";
        public string FloorNumber = "-";
        public string VillageName = "-";
        public string RoomNumber = "-";
        public string HouseNumber = "-";
        public string MooNumber = "-";
        public string SoiName = "-";
        public string StreetName = "-";
        public string Thambol = "-";
        public string Amphur = "-";
        public string Province = "-";
        public string PostCode = "-";
        public DateTime BusinessFirstDate;
    }

    public static class Registry
    {
        public static readonly List<Branch> Branches = new List<Branch>
        {
            new Branch { NID = "0105500000002", TitleName = "บริษัท", Name = "ลูกค้า จำกัด", BranchTitleName = "-", BranchName = "-", BranchNumber = 0,
                BuildingName = "สาทรซิตี้", FloorNumber = "12", HouseNumber = "175", StreetName = "สาทรใต้", Thambol = "ทุ่งมหาเมฆ", Amphur = "สาทร",
                Province = "กรุงเทพมหานคร", PostCode = "10120", BusinessFirstDate = new DateTime(2010, 3, 2) },
            new Branch { NID = "0105500000002", TitleName = "บริษัท", Name = "ลูกค้า จำกัด", BranchTitleName = "สาขา", BranchName = "เชียงใหม่", BranchNumber = 1,
                HouseNumber = "88/8", MooNumber = "3", StreetName = "ห้วยแก้ว", Thambol = "สุเทพ", Amphur = "เมืองเชียงใหม่",
                Province = "เชียงใหม่", PostCode = "50200", BusinessFirstDate = new DateTime(2015, 7, 1) },
            new Branch { NID = "0105500000011", TitleName = "บริษัท", Name = "ผู้ขาย วัสดุ จำกัด", BranchTitleName = "-", BranchName = "-", BranchNumber = 0,
                HouseNumber = "9", SoiName = "ลาดพร้าว 15", StreetName = "ลาดพร้าว", Thambol = "จอมพล", Amphur = "จตุจักร",
                Province = "กรุงเทพมหานคร", PostCode = "10900", BusinessFirstDate = new DateTime(2012, 11, 15) },
            new Branch { NID = "0994000165668", TitleName = "ห้างหุ้นส่วนจำกัด", Name = "ขนส่ง ภาคใต้", BranchTitleName = "-", BranchName = "-", BranchNumber = 0,
                VillageName = "สวนทอง", HouseNumber = "41", MooNumber = "5", Thambol = "คอหงส์", Amphur = "หาดใหญ่",
                Province = "สงขลา", PostCode = "90110", BusinessFirstDate = new DateTime(2018, 1, 9) }
        };

        /// <summary>The branches of the tax ids, all of them for branch number 0 or only that branch.</summary>
        public static List<Branch> ByTaxIds(IEnumerable<string> taxIds, int branchNumber)
        {
            var ids = new HashSet<string>(taxIds.Select(t => t.Trim()).Where(t => t.Length > 0));
            return Branches.Where(b => ids.Contains(b.NID) && (branchNumber == 0 || b.BranchNumber == branchNumber)).ToList();
        }

        /// <summary>The branches whose name (with or without its title) holds the text, spaces and case aside.</summary>
        public static List<Branch> ByName(string name, int branchNumber)
        {
            var text = Plain(name);
            if (text.Length == 0)
            {
                return new List<Branch>();
            }
            return Branches.Where(b => Plain(b.TitleName + b.Name).Contains(text) && (branchNumber == 0 || b.BranchNumber == branchNumber)).ToList();
        }

        private static string Plain(string text)
        {
            return new string((text ?? string.Empty).Where(c => !char.IsWhiteSpace(c)).ToArray()).ToLowerInvariant();
        }
    }
}
