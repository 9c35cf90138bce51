using AutoMapper;
using Dallanix.Data;
using Dallanix.Data.Enums;
using Dallanix.Data.Interfaces;
using Dallanix.Logic.GeneralLedger.Interfaces;
using Core.Extensions;
using Dallanix.CurrentProfile;
using MongoDB.Bson;
using Dallanix.Data.Models;
using Newtonsoft.Json;
using Dallanix.Data.Constants;
using System.Data.Entity;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using CategoryExtensions = Core.Extensions.CategoryExtensions;

namespace Dallanix.Logic.GeneralLedger
{
    public partial class JournalEntryLogic : IJournalLogic
    {
    }
}
