/*
 * Shapes chart-of-account nodes for JSON output as a tree. Each node carries its common account
 * fields, its child nodes, and optional detail for a bank account, petty cash, cheque, credit card
 * or other channel. Null children and null detail objects are left out of the JSON. The delete
 * flag and the Left and Right values never appear in it. The three extra classes hold the detail
 * for petty cash, credit cards and other channels.
 */
using Dallanix.Data;
using Dallanix.Logic.Models.Grids;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Dallanix.Logic.Models
{
    public class ChartOfAccountTreeResult
    {
        #region Common
        public long Id { get; set; }
        public ChartOfAccountCategory Category { get; set; }
        public string Code { get; set; }

        /// <summary>
        /// Serialized under the key Name, not DisplayName.
        /// </summary>
        [JsonProperty(PropertyName = "Name")]
        public string DisplayName { get; set; }
        public string NameLocal { get; set; }
        public string NameForeign { get; set; }
        public string DescriptionLocal { get; set; }
        public string DescriptionForeign { get; set; }

        public bool IsControlAccount { get; set; }

        public int Depth { get; set; }

        public bool IsDefault { get; set; }
        public bool IsSystem { get; set; }
        public bool IsBank { get; set; }
        [JsonIgnore]
        public bool IsDelete { get; set; }

        /// <summary>
        /// Left and Right stay on the server; clients see nesting through Children and Depth
        /// instead.
        /// </summary>
        [JsonIgnore]
        public int Left { get; set; }
        [JsonIgnore]
        public int Right { get; set; }

        #endregion Common

        /// <summary>
        /// When this is null, the key is left out rather than written as null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<ChartOfAccountTreeResult> Children { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public BankAccountModel BankAccount { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public PettyCashModel PettyCash { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ChequeModel Cheque { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public CreditCardModel CreditCard { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public OtherChannelsModel OtherChannels { get; set; }

        /// <summary>
        /// The ignore setting applies only when this value is null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public BankingChannelType BankingChannelType { get; set; }
    }

    public class PettyCashModel
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public long CashHolderId { get; set; }
        public string Description { get; set; }
        public decimal CashLimit { get; set; }
        public string CashHolderName { get; set; }
    }

    /// <summary>
    /// DueDate and StatementDate are plain integers, not dates.
    /// </summary>
    public class CreditCardModel
    {
        public long Id { get; set; }
        public long BankId { get; set; }
        public string BankName { get; set; }
        public bool IsCustomBank { get; set; }
        public CreditCardType Type { get; set; }
        public int DueDate { get; set; }
        public int StatementDate { get; set; }
        public decimal CashLimit { get; set; }
        public string CardName { get; set; }
        public string CardHolderName { get; set; }
        public string CardNumber { get; set; }
    }

    /// <summary>
    /// BankId is nullable here, unlike the long BankId in CreditCardModel.
    /// </summary>
    public class OtherChannelsModel
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public PaymentChannelsType Channel { get; set; }
        public OtherChannelsType Type { get; set; }
        public int? BankId { get; set; }
        public string BankName { get; set; }
        public bool IsCustomBank { get; set; }
    }
}
