namespace Dallanix.APIClient.RdWebService
{
    /// <summary>
    /// The answer of the Revenue Department VAT service: parallel arrays, one entry per registered
    /// branch found; an entry the service leaves nil is null.
    /// </summary>
    public class vat
    {
        public string[] vNID { get; set; }
        public string[] vtitleName { get; set; }
        public string[] vName { get; set; }
        public string[] vBranchTitleName { get; set; }
        public string[] vBranchName { get; set; }
        public string[] vBranchNumber { get; set; }
        public string[] vBuildingName { get; set; }
        public string[] vFloorNumber { get; set; }
        public string[] vVillageName { get; set; }
        public string[] vRoomNumber { get; set; }
        public string[] vHouseNumber { get; set; }
        public string[] vMooNumber { get; set; }
        public string[] vSoiName { get; set; }
        public string[] vStreetName { get; set; }
        public string[] vThambol { get; set; }
        public string[] vAmphur { get; set; }
        public string[] vProvince { get; set; }
        public string[] vPostCode { get; set; }
        public string[] vBusinessFirstDate { get; set; }
    }
}
