/*
 * Class with no members, so its instances carry no data.
 */
namespace Dallanix.Data
{
    public class ReportTypes
    {
    }
}
