/*
 * Holds the current profile, transaction and book-of-account data handlers, and book-of-account
 * and fiscal-year logic objects. Each is supplied through the constructor and kept in a private
 * field. The class declares no members besides that constructor.
 */
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Data.Interfaces;

namespace Dallanix.Logic.GeneralLedger
{
    public class TransactionLogic
    {
        #region Dependencies

        private ICurrentProfile _currentProfile;

        private ITransactionDataHandler _transactionHandler;

        private IBookOfAccountDataHandler _bookOfAccountHandler;

        private BookOfAccountLogic _bookOfAccountLogic;

        private FiscalYearLogic _fiscalYearLogic;

        #endregion

        #region Constructor

        public TransactionLogic(
            ICurrentProfile currentProfile,
            ITransactionDataHandler transactionHandler,
            IBookOfAccountDataHandler bookOfAccountHandler,
            BookOfAccountLogic bookOfAccountLogic,
            FiscalYearLogic fiscalYearLogic)
        {
            // The fields are assigned in a different order from the parameters, but each parameter
            // goes to its matching field.
            _currentProfile = currentProfile;
            _transactionHandler = transactionHandler;
            _bookOfAccountLogic = bookOfAccountLogic;
            _bookOfAccountHandler = bookOfAccountHandler;
            _fiscalYearLogic = fiscalYearLogic;
        }

        #endregion
    }
}
