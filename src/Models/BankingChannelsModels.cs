/*
 * Result models for five kinds of banking channel (cheque, bank account, credit card, petty cash
 * and other), one grouping of all five kinds, a paged list result, a transfer record between
 * channels, and a wrapper DTO. Each of the five channel results implements IBankingChannelModel
 * and starts with BankingChannelType set to its own kind. That lets BankingChannelDTO hold any of
 * them in one interface-typed Detail field. BankingEachChannelsDTO instead keeps each kind in its
 * own typed sequence.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using Newtonsoft.Json;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Services;
using System.ComponentModel.DataAnnotations;

namespace Dallanix.Logic.Models
{
    /// <summary>
    /// Cheque channel view carrying the bank account fields plus channel status, where StatusString
    /// holds a text form of Status.
    /// </summary>
    public class ChequeResult : IBankingChannelModel
    {
        public string AccountNumber { get; set; }
        public string AccountName { get; set; }
        public int AccountType { get; set; }
        public string BankName { get; set; }
        public string BankCode { get; set; }
        public long BankAccountId { get; set; }
        public int BankId { get; set; }
        public string Branch { get; set; }
        /// <summary>
        /// The initializer tags a new instance as a cheque without any caller action, but the
        /// setter lets a caller or deserializer overwrite it.
        /// </summary>
        public BankingChannelType BankingChannelType { get; set; } = BankingChannelType.Cheque;
        public bool IsDefault { get; set; }
        public long? ChartOfAccountId { get; set; }
        public string BankUrl { get; set; }
        public string Url { get; set; }
        public bool IsCustomBank { get; set; }
        public long Id { get; set; }
        public BankingChannelsStatus Status { get; set; }
        public string StatusString { get; set; }
    }
}

namespace Dallanix.Logic.Models
{
    /// <summary>
    /// Bank account channel view; it has the same account fields as ChequeResult plus a QR code
    /// link and a fixed payment method.
    /// </summary>
    public class BankAccountResult : IBankingChannelModel
    {
        public string AccountNumber { get; set; }
        public string AccountName { get; set; }
        public int AccountType { get; set; }
        public string BankName { get; set; }
        public string BankCode { get; set; }
        public long BankAccountId { get; set; }
        public int BankId { get; set; }
        public string Branch { get; set; }
        public bool IsDefault { get; set; }
        public BankingChannelType BankingChannelType { get; set; } = BankingChannelType.BankAccount;
        /// <summary>
        /// This property has no setter, so every BankAccountResult reports BankAccount for its
        /// whole life, whatever JSON it was read from.
        /// </summary>
        public PaymentMethod MethodType { get; } = PaymentMethod.BankAccount;
        public long? ChartOfAccountId { get; set; }
        public string BankUrl { get; set; }
        public string Url { get; set; }
        public string QRCodeUrl { get; set; }
        public bool IsCustomBank { get; set; }
        public long Id { get; set; }
        public BankingChannelsStatus Status { get; set; }
        public string StatusString { get; set; }
    }
}

namespace Dallanix.Logic.Models
{
    /// <summary>
    /// Paged list of channel DTOs; Total is set separately from List, so it can count more rows
    /// than the current page holds.
    /// </summary>
    public class BankingChannelDTOListResult : ISimpleListResult
    {
        public BankingChannelDTOListResult()
        {
            // Starting at 1 means a result built without paging input reads as the first page.
            CurrentPage = 1;
        }
        public IEnumerable<BankingChannelDTO> List { get; set; }
        public int Total { get; set; }
        public int CurrentPage { get; set; }
    }
}

namespace Dallanix.Logic.Models
{
    /// <summary>
    /// Wraps one channel of any kind behind the common interface, alongside its id,
    /// chart-of-account link and kind tag.
    /// </summary>
    public class BankingChannelDTO
    {
        public long Id { get; set; }
        public long? ChartOfAccountId { get; set; }
        public BankingChannelType BankingChannelType { get; set; }
        /// <summary>
        /// Detail is declared as the interface, so its JSON form goes through RedisConverter
        /// instead of the default property handling.
        /// </summary>
        [JsonConverter(typeof(RedisConverter))]
        public IBankingChannelModel Detail { get; set; }
        /// <summary>
        /// A list of name and number pairs.
        /// </summary>
        public List<KeyValuePair<string, int>> actions { get; set; }
    }
}

namespace Dallanix.Logic.Models
{
    /// <summary>
    /// Channels split by kind into five typed sequences, so callers need no type checks on Detail.
    /// </summary>
    public class BankingEachChannelsDTO
    {
        public IEnumerable<BankAccountResult> BankAccounts { get; set; }
        public IEnumerable<PettyCashResult> PettyCashes { get; set; }
        public IEnumerable<ChequeResult> Cheques { get; set; }
        public IEnumerable<CreditCardResult> CreditCards { get; set; }
        public IEnumerable<OtherChannelsResult> OtherChannels { get; set; }
    }
}

namespace Dallanix.Logic.Models
{
    /// <summary>
    /// Credit card channel view. BankId is a long here, while ChequeResult and BankAccountResult
    /// use an int for it.
    /// </summary>
    public class CreditCardResult : IBankingChannelModel
    {
        public long BankId { get; set; }
        public string BankName { get; set; }
        public string BankUrl { get; set; }
        /// <summary>
        /// DueDate and StatementDate are plain ints, not DateTime values.
        /// </summary>
        public int DueDate { get; set; }
        public int StatementDate { get; set; }
        public decimal CashLimit { get; set; }
        public string CardName { get; set; }
        public string CardHolderName { get; set; }
        public string CardNumber { get; set; }
        public CreditCardType Type { get; set; }
        public BankingChannelType BankingChannelType { get; set; } = BankingChannelType.CreditCard;
        public long? ChartOfAccountId { get; set; }
        public string Url { get; set; }
        public bool IsCustomBank { get; set; }
        public long Id { get; set; }
        public BankingChannelsStatus Status { get; set; }
        public string StatusString { get; set; }
    }
}

namespace Dallanix.Logic.Models
{
    /// <summary>
    /// Channel view for kinds outside the four named ones; BankId is nullable here, so this kind
    /// may have no bank at all.
    /// </summary>
    public class OtherChannelsResult : IBankingChannelModel
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public long? ChartOfAccountId { get; set; }
        public string Description { get; set; }
        public PaymentChannelsType Channel { get; set; }
        public OtherChannelsType Type { get; set; }
        public long? BankId { get; set; }
        public string BankName { get; set; }
        public bool IsCustomBank { get; set; }
        public string BankUrl { get; set; }
        public string Url { get; set; }
        public BankingChannelType BankingChannelType { get; set; } = BankingChannelType.Other;
        public BankingChannelsStatus Status { get; set; }
        public string StatusString { get; set; }
    }
}

namespace Dallanix.Logic.Models
{
    /// <summary>
    /// Petty cash channel view, tied to an optional cash holder and a cash limit.
    /// </summary>
    public class PettyCashResult : IBankingChannelModel
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public long? ChartOfAccountId { get; set; }
        public long? CashHolderId { get; set; }
        public string Description { get; set; }
        public decimal CashLimit { get; set; }
        public string CashHolderName { get; set; }
        public string Url { get; set; }
        public BankingChannelType BankingChannelType { get; set; } = BankingChannelType.PettyCash;
        /// <summary>
        /// Get-only, so every petty cash result reports Cash as its method.
        /// </summary>
        public PaymentMethod MethodType { get; } = PaymentMethod.Cash;
        public BankingChannelsStatus Status { get; set; }
        public string StatusString { get; set; }
        /// <summary>
        /// Nullable, so a null balance can be told apart from a zero balance.
        /// </summary>
        public decimal? RemainingBalance { get; set; }
    }
}

namespace Dallanix.Logic.Models
{
    /// <summary>
    /// Record of one transfer of an amount from one banking channel to another. ToBankingChannelId
    /// is an int? while FromBankingChannelId is a long?.
    /// </summary>
    public class BankTransferResult
    {
        public long Id { get; set; }
        public decimal Amount { get; set; }
        public DateTime DocumentDate { get; set; }
        public PaymentMethod MethodPayment { get; set; }
        public int? ToBankingChannelId { get; set; }
        public long? FromBankingChannelId { get; set; }
        public BankTransferType BankTransferType { get; set; }
        public bool UpdateCashLitmit { get; set; }
    }
}
