/*
 * Manages cheque banking channels for the current profile's company, where each cheque record ties
 * a chart-of-account entry to one bank account. The listing methods filter by company and the
 * IsDelete flag, turn rows into result models with bank names and logo URLs, and sort them by
 * account type. The protected overrides supply the cheque-specific steps of the base class's
 * chart-of-account flows. Those steps read, create, update and soft-delete cheques. Creating or
 * updating refuses a bank account that another non-deleted cheque of the company already uses, and
 * renames the chart-of-account entry in Thai and English from the bank name and account number.
 */
using System;
using System.Collections.Generic;
using Dallanix.Data;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using Dallanix.Logic.Models;
using Dallanix.CurrentProfile;
using Dallanix.Data.Model;
using Dallanix.Logic.Exceptions;
using Dallanix.Data.Exceptions;
using Dallanix.Logic.Helpers;

namespace Dallanix.Logic.Logics
{
	public class ChequeLogic : BaseBankingChannelLogic
	{
		/// <summary>
		/// Cheque rows; every query through it is scoped to _currentProfile.Company.Id except the
		/// lookup by chart-of-account id.
		/// </summary>
		private IDataHandler<Data.Models.Cheque> _chequeHandler;
		/// <summary>
		/// Bank accounts, read to list candidates and to build the renamed account labels.
		/// </summary>
		private IDataHandler<Data.BankAccount> _bankAccountHandler;
		private IDataHandler<Data.Bank> _bankHandler;
		private BankLogic _bankLogic;

		private List<int> _bankAccountSystemCodes;

		public ChequeLogic(
			IDataHandler<Data.Models.Cheque> chequeHandler,
			IDataHandler<Data.BankAccount> bankAccountHandler,
			IDataHandler<Data.Bank> bankHandler,
			BankLogic bankLogic,
			ICurrentProfile currentProfile,
			IDataHandler<Data.ChartOfAccount> chartOfAccountHandler,
			IDataHandler<Data.SystemChartOfAccount> systemChartOfAccountHandler,
			Dallanix.Data.Handlers.BookOfAccountMongoHandler bookOfAccountMongoHandler,
			Logic.Interfaces.IRedisBankingChannelsService redisBankingChannelsService,
			Logic.Interfaces.IRedisExpenseCategoriesService redisExpenseCategoriesService,
			Logic.Interfaces.IRedisChartOfAccountProductService redisChartOfAccountProductService,
			IFeatureToggle featureToggle)
			: base(
				  currentProfile,
				  chartOfAccountHandler,
				  systemChartOfAccountHandler,
				  bookOfAccountMongoHandler,
				  redisBankingChannelsService,
				  redisExpenseCategoriesService,
				  redisChartOfAccountProductService,
				  featureToggle)
		{
			_chequeHandler = chequeHandler;
			_bankAccountHandler = bankAccountHandler;
			_bankHandler = bankHandler;
			_bankLogic = bankLogic;

			// Fixed set of system codes set once here.
			_bankAccountSystemCodes = new List<int> { 111, 112, 144 };
		}

		public IList<BankAccountResult> GetBankAccountForCreatingList()
		{
			// Bank account ids already taken by non-deleted cheques of this company, whatever
			// their status, so a disabled cheque still blocks its account.
			var Ids = _chequeHandler.FindList(b => b.CompanyId == _currentProfile.Company.Id && !b.IsDelete).Select(s => s.BankAccountId).ToList();
			// Keeps the enabled, non-deleted accounts that have a chart-of-account link and no
			// cheque, loading Bank for the names and logos. The result is sorted with type 3
			// first, then 1, then 7, then all others, and the higher BankAccountId comes first
			// within a rank. For example, types 7, 3 and 5 come out as 3, 7, 5.
			return _bankAccountHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && c.ChartOfAccountId.HasValue && !Ids.Contains(c.Id) && !c.IsDelete && (int)c.Status == (int)BankingChannelsStatus.Enable, c => c.Bank).ToList().
				Select(b =>
				{
					// BankUrl and Url both hold the bank logo here, and BankName falls back to the
					// account's own name for custom banks.
					return new BankAccountResult()
					{
						Id = b.Id,
						AccountName = b.AccountName,
						AccountType = b.AccountType,
						AccountNumber = b.AccountNumber,
						BankCode = b.Bank.BankCode,
						BankUrl = _bankLogic.GetLogoUrl(b.Bank),
						Url = _bankLogic.GetLogoUrl(b.Bank),
						BankAccountId = b.Id,
						BankId = b.BankId,
						Branch = b.Branch,
						IsDefault = b.IsDefault,
						ChartOfAccountId = b.ChartOfAccountId,
						Status = b.Status,
						StatusString = b.Status.ToString(),
						BankName = _bankLogic.CheckCustomBank(b.BankId) ? b.BankName : b.Bank.Name,

						IsCustomBank = _bankLogic.CheckCustomBank(b.BankId),
					};
				}).OrderBy(o => (o.AccountType == 3) ? 0 :
								(o.AccountType == 1) ? 1 :
								(o.AccountType == 7) ? 2 :
								3)
								.ThenByDescending(o => o.BankAccountId)
								.ToList();
		}

		/// <summary>
		/// Passing null returns cheques of every status; it uses the same type-then-id ordering as
		/// the creatable-account list.
		/// </summary>
		public IList<ChequeResult> GetChequeList(BankingChannelsStatus? bankingChannelsStatus = null)
		{
			// The status condition is added with a guard that is true only when a status was
			// given. Url is the generic cheque-channel logo, while BankUrl is the bank's own logo.
			return _chequeHandler.GetQuery(b => b.CompanyId == _currentProfile.Company.Id && !b.IsDelete, b => b.ChartOfAccount, b => b.BankAccount, b => b.BankAccount.Bank)
				  .AddCondition(() => bankingChannelsStatus != null, (c => c.Status == bankingChannelsStatus))
				  .ToList()
					.Select(b =>
				new ChequeResult()
				{
					Id = b.Id,
					AccountName = b.BankAccount.AccountName,
					AccountType = b.BankAccount.AccountType,
					AccountNumber = b.BankAccount.AccountNumber,
					BankCode = b.BankAccount.Bank.BankCode,
					BankUrl = _bankLogic.GetLogoUrl(b.BankAccount.Bank),
					Url = GetLogoUrl(BankingChannelType.Cheque),
					BankAccountId = b.BankAccountId,
					BankId = b.BankAccount.BankId,
					Branch = b.BankAccount.Branch,
					IsDefault = b.BankAccount.IsDefault,
					ChartOfAccountId = b.ChartOfAccountId,
					Status = b.Status,
					StatusString = b.Status.ToString(),
					BankName = _bankLogic.CheckCustomBank(b.BankAccount.BankId) ? b.BankAccount.BankName : b.BankAccount.Bank.Name,

					IsCustomBank = _bankLogic.CheckCustomBank(b.BankAccount.BankId),
				})
				.OrderBy(o => (o.AccountType == 3) ? 0 :
								(o.AccountType == 1) ? 1 :
								(o.AccountType == 7) ? 2 :
								3).
				  ThenByDescending(o => o.BankAccountId)
				  .ToList();
		}

		public ChequeResult GetCheque(int id)
		{
			// An unknown, deleted or foreign id throws before the result is used.
			var cheque = _chequeHandler.Find(b => b.CompanyId == _currentProfile.Company.Id && !b.IsDelete && b.Id == id, b => b.ChartOfAccount, b => b.BankAccount, b => b.BankAccount.Bank);
			if (cheque == null)
				throw new Exception("Document does not exists.");
			var bank = cheque.BankAccount.Bank;

			// Id is set after the mapping so the result carries the cheque's id, not the bank
			// account's.
			var result = cheque.BankAccount.MappingData(new ChequeResult());
			result.Id = cheque.Id;
			result.BankCode = bank.BankCode;
			result.BankAccountId = cheque.BankAccountId;
			result.BankUrl = _bankLogic.GetLogoUrl(bank);
			result.Url = _bankLogic.GetLogoUrl(bank);
			result.Status = cheque.Status;
			result.StatusString = cheque.Status.ToString();
			result.BankName = _bankLogic.CheckCustomBank(cheque.BankAccount.BankId) ? cheque.BankAccount.BankName : bank.Name;

			result.IsCustomBank = _bankLogic.CheckCustomBank(cheque.BankAccount.BankId);

			return result;
		}

		/// <summary>
		/// Looks the cheque up by company and id only, so a soft-deleted cheque can still have its
		/// status changed.
		/// </summary>
		public bool ChangeStatus(long Id, BankingChannelsStatus newStatus)
		{
			var model = (Data.Models.Cheque)HandleOwnChannelFindById(Id);
			if (model == null)
			{
				throw new Exception("Document does not exists.");
			}

			model.Status = newStatus;

			var result = _chequeHandler.Save(Data.CreateUpdateMode.Update, model);

			// Drops the company's banking-channel cache entry so later reads do not keep serving
			// the old status.
			_redisBankingChannelsService.Remove(_currentProfile.Company.Id);

			// True when Save reports at least one written row.
			return result > 0;
		}

		protected override void HandleBankChannel(ChartOfAccountTreeResult node, List<long> ChartIds)
		{
			// Loads every matching cheque for the ids in ChartIds, then picks the one belonging to
			// this node in memory; nodes without a cheque stay untouched.
			var model = _chequeHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && c.ChartOfAccountId.HasValue && ChartIds.Contains(c.ChartOfAccountId.Value), c => c.BankAccount, c => c.BankAccount.Bank)
              .ToList().FirstOrDefault(c => c.ChartOfAccountId == node.Id);
			if (model != null)
			{
				node.Cheque = new ChequeModel()
				{
					Id = model.Id,
					BankId = model.BankAccount.BankId,
					BankName = _bankLogic.CheckCustomBank(model.BankAccount.BankId) ? model.BankAccount.BankName : model.BankAccount.Bank.Name,
					AccountName = model.BankAccount.AccountName,
					AccountNumber = model.BankAccount.AccountNumber,
					Branch = model.BankAccount.Branch,
					AccountType = (BankAccountType)model.BankAccount.AccountType,

					IsCustomBank = _bankLogic.CheckCustomBank(model.BankAccount.BankId),
					BankAccountId = model.BankAccount.Id,
				};
				node.BankingChannelType = BankingChannelType.Cheque;
			}
		}

		/// <summary>
		/// The new cheque is only added to the caller's context here; nothing is saved in this
		/// method.
		/// </summary>
		protected override void HandleCreateBankChannel(Dallanix.Data.ChartOfAccount coa, Data.InvoicingEntities context)
		{
			if (coa.Cheque != null)
			{
				if (IsUsedBankAccountId(coa.Cheque.BankAccountId))
					throw new FlowAdvanceException(ExceptionCode.ProductCodeDuplicate, MessageTypes.Warning, "This bank account can't be created, since it has already been created in a cheque setting.");

				var addModel = coa.Cheque;
				addModel = new Data.Models.Cheque();

				// The entity that gets added is coa.Cheque itself, reset to Id 0 with the current
				// company, a fresh timestamp, not deleted, and Enable status.
				addModel = coa.Cheque;
				addModel.Id = 0;
				addModel.CompanyId = _currentProfile.Company.Id;
				addModel.IsDelete = false;
				addModel.ModifiedOn = DateTime.Now;
				addModel.CreatedOn = DateTime.Now;
				addModel.ChartOfAccountId = coa.Id;
				addModel.BankAccountId = coa.Cheque.BankAccountId;
				addModel.Status = BankingChannelsStatus.Enable;
				context.Cheque.Add(addModel);

				// Throws if the bank account is not found in this company. The context then
				// already holds the added cheque.
				var bankName = _getBankName(coa.Cheque.BankAccountId);

				var culture_th = new System.Globalization.CultureInfo("th-TH");
				var culture_en = new System.Globalization.CultureInfo("en-US");

				// Label format is the localized "Cheque" resource, " - ", then the bank name and
				// account number from _getBankName.
				coa.NameLocal = Data.Resources.LblAccountingHubShared.ResourceManager.GetString("Cheque", culture_th) + " - " + bankName.Item1;
				coa.NameForeign = Data.Resources.LblAccountingHubShared.ResourceManager.GetString("Cheque", culture_en) + " - " + bankName.Item2;

				coa.IsBank = true;
			}


		}

		/// <summary>
		/// Returns the number of cheques soft-deleted, or 0 when no cheque points at coa.Id.
		/// </summary>
		protected override int HandleRemoveBankChannel(Dallanix.Data.ChartOfAccount coa, List<long> ChartIds)
		{
			var findCoa = (Data.Models.Cheque)HandleFindCharOfAccountById(coa.Id);
			if (findCoa != null)
			{
				// if un-used payroll in Payroll Preferences
				if (_currentProfile.Company.PayrollPreferences != null)
				{
					if (_currentProfile.Company.PayrollPreferences.PayrollBankAccountId.HasValue)
					{
						if (_currentProfile.Company.PayrollPreferences.PayrollBankAccountId.Value != 0 && findCoa != null)
						{
							// Blocks removal when the cheque's Id equals the payroll preference's
							// account id. A missing or zero preference skips this check.
							if (findCoa.Id == _currentProfile.Company.PayrollPreferences.PayrollBankAccountId.Value)
								throw new FlowAdvanceException(ExceptionCode.CoaAlreadyUsedInAPayroll, MessageTypes.Warning, "This account can't be deleted, since it has already been used in a payroll setting.");
						}
					}
				}

				// Soft-deletes every non-deleted cheque whose chart id is in ChartIds, not only
				// the one found for coa, and saves them in one call.
				var items = _chequeHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && c.ChartOfAccountId.HasValue && ChartIds.Contains(c.ChartOfAccountId.Value) && !c.IsDelete).ToList();
				items.ForEach(c => c.IsDelete = true);
				return _chequeHandler.Save(Data.CreateUpdateMode.Update, items.ToArray());
			}

			return 0;
		}

		protected override void HandleUpdateBankChannel(Dallanix.Data.ChartOfAccount coa)
		{
			// Cheque Id 0 means a new channel and a nonzero Id means an edit. A null Cheque leaves
			// everything unchanged.
			var isCreateBankChannel = coa.Cheque != null && coa.Cheque.Id == 0;
			var isUpdateBankChannel = coa.Cheque != null && coa.Cheque.Id != 0;

			if (isCreateBankChannel)
			{
				if (IsUsedBankAccountId(coa.Cheque.BankAccountId))
					throw new FlowAdvanceException(ExceptionCode.ProductCodeDuplicate, MessageTypes.Warning, "This bank account can't be created, since it has already been created in a cheque setting.");

				var addModel = coa.Cheque;
				addModel = new Data.Models.Cheque();

				addModel = coa.Cheque;
				addModel.Id = 0;
				addModel.CompanyId = _currentProfile.Company.Id;
				addModel.IsDelete = false;
				addModel.ModifiedOn = DateTime.Now;
				addModel.CreatedOn = DateTime.Now;
				addModel.ChartOfAccountId = coa.Id;
				addModel.BankAccountId = coa.Cheque.BankAccountId;
				addModel.Status = BankingChannelsStatus.Enable;
				// Unlike the create hook, this path saves the new cheque at once through the
				// handler.
				_chequeHandler.Save(Data.CreateUpdateMode.Add, addModel);

				var bankName = _getBankName(coa.Cheque.BankAccountId);

				var culture_th = new System.Globalization.CultureInfo("th-TH");
				var culture_en = new System.Globalization.CultureInfo("en-US");

				coa.NameLocal = Data.Resources.LblAccountingHubShared.ResourceManager.GetString("Cheque", culture_th) + " - " + bankName.Item1;
				coa.NameForeign = Data.Resources.LblAccountingHubShared.ResourceManager.GetString("Cheque", culture_en) + " - " + bankName.Item2;

				coa.IsBank = true;

			}
			else if (isUpdateBankChannel)
			{
				// Passing the cheque's own id excludes it from the duplicate check, so keeping the
				// same bank account passes.
				if (IsUsedBankAccountId(coa.Cheque.BankAccountId, coa.Cheque.Id))
					throw new FlowAdvanceException(ExceptionCode.ProductCodeDuplicate, MessageTypes.Warning, "This bank account can't be created, since it has already been created in a cheque setting.");

				// This lookup has no IsDelete filter, so an edit can reach a soft-deleted cheque.
				var chq = _chequeHandler.Find(c => c.CompanyId == _currentProfile.Company.Id && c.Id == coa.Cheque.Id);
				if (chq == null)
				{
					throw new Exception("Document does not exists.");
				}
				// Only the bank account and modified time change; status and chart-of-account link
				// stay as stored.
				chq.BankAccountId = coa.Cheque.BankAccountId;
				chq.ModifiedOn = DateTime.Now;
				_chequeHandler.Save(Data.CreateUpdateMode.Update, chq);

				var bankName = _getBankName(coa.Cheque.BankAccountId);

				var culture_th = new System.Globalization.CultureInfo("th-TH");
				var culture_en = new System.Globalization.CultureInfo("en-US");

				coa.NameLocal = Data.Resources.LblAccountingHubShared.ResourceManager.GetString("Cheque", culture_th) + " - " + bankName.Item1;
				coa.NameForeign = Data.Resources.LblAccountingHubShared.ResourceManager.GetString("Cheque", culture_en) + " - " + bankName.Item2;

				coa.IsBank = true;


			}
		}

		/// <summary>
		/// Returns (Thai label, English label), each built as the bank name plus the account
		/// number; throws when the account is not in this company.
		/// </summary>
		private Tuple<string, string> _getBankName(long bankAccountId)
		{
			var culture_th = new System.Globalization.CultureInfo("th-TH");
			var culture_en = new System.Globalization.CultureInfo("en-US");

			var bankNameTh = string.Empty;
			var bankNameEn = string.Empty;
			var bankAccount = _bankAccountHandler.Find(c => c.CompanyId == _currentProfile.Company.Id && c.Id == bankAccountId, c => c.Bank);
			if (bankAccount == null)
			{
				throw new Exception("Document does not exists.");
			}
			var bank = bankAccount.Bank;
			// Custom banks use the account's own BankName. Other banks use the LblBank resource
			// keyed by Bank.Name for th-TH.
			bankNameTh = bank.IsCustomBank ? bankAccount.BankName : Data.Resources.LblBank.ResourceManager.GetString(bank.Name, culture_th);
			// Removes four fixed Thai substrings from the name. Extra spaces left behind at the
			// edges are trimmed only on the Thai label at return.
			bankNameTh = bankNameTh.Replace("ธนาคาร", string.Empty).Replace("จำกัด", string.Empty).Replace("(ไทย)", string.Empty).Replace("(มหาชน)", string.Empty);

			// For a custom bank the English label reuses the stripped Thai-side name. For example,
			// custom name "Alpha" with account "123" gives ("Alpha 123", "Alpha 123").
			bankNameEn = bank.IsCustomBank ? bankNameTh : bank.Name;
			bankNameTh = string.Format("{0} {1}", bankNameTh, bankAccount.AccountNumber);
			bankNameEn = string.Format("{0} {1}", bank.IsCustomBank ? bankNameEn : Data.Resources.LblBank.ResourceManager.GetString(bankNameEn, culture_en), bankAccount.AccountNumber);

			return new Tuple<string, string>(bankNameTh.Trim(), bankNameEn);
		}

		/// <summary>
		/// Returns the company's non-deleted cheque for that bank account, or null when none uses
		/// it.
		/// </summary>
		public Data.Models.Cheque FindUsedBankAccount(long bankAccountId)
		{
			var chq = _chequeHandler.Find(b => b.CompanyId == _currentProfile.Company.Id && b.BankAccountId == bankAccountId && !b.IsDelete);
			return chq;
		}

		protected override object HandleFindCharOfAccountById(long coaId)
		{
			// Matches on chart-of-account id alone, without company or IsDelete filters; the first
			// match is returned.
			var findCoa = _chequeHandler.Find(b => b.ChartOfAccountId == coaId);
			return findCoa;
		}

		/// <summary>
		/// Public entry to the protected folder lookup.
		/// </summary>
		public long FindCharOfAccountFolder(Data.ChartOfAccount coa)
		{
			return HandleFindCharOfAccountFolder(coa);
		}

		protected override long HandleFindCharOfAccountFolder(Data.ChartOfAccount coa)
		{
			var listCoaTypes = _systemChartOfAccountHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id).ToList();
			// The result is the chart-of-account id of the company's system chart with SystemCode
			// 158, or 0 when there is none. It does not depend on the coa passed in.
			var returnCoaId = _systemChartOfAccountHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && c.SystemCode == 158).Select(s => s.ChartOfAccountId).FirstOrDefault();

			return returnCoaId;
		}

		protected override object HandleOwnChannelFindById(long id)
		{
			// Filtered by company only, so deleted cheques are found too.
			var chequeTransaction = _chequeHandler.Find(b => b.CompanyId == _currentProfile.Company.Id && b.Id == id);
			return chequeTransaction;
		}

		/// <summary>
		/// True when another non-deleted cheque of the company uses the account. The default
		/// chequeId 0 is used on create, where no saved cheque needs excluding.
		/// </summary>
		private bool IsUsedBankAccountId(long bankAccountId, long chequeId = 0)
		{
			var findBankAccountId = _chequeHandler.Find(b => b.CompanyId == _currentProfile.Company.Id && b.BankAccountId == bankAccountId
				  && !b.IsDelete && b.Id != chequeId);

			return findBankAccountId != null;
		}
	}
}
