/*
 * Declares getting a PeriodSetting, either with no arguments or for a given companyId.
 */
using Dallanix.Data;

namespace Dallanix.Logic.GeneralLedger.Interfaces
{
    public interface IPeriodSettingLogic
    {
        PeriodSetting Get();

        PeriodSetting Get(long companyId);
    }
}
