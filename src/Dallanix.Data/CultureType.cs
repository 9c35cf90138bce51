/*
 * Culture codes in which each spelling (EN, En, en) is its own value, numbered from 0 upward.
 */
namespace Dallanix.Data
{
    public enum CultureType
    {
        EN,
        En,
        EnUS,
        English,
        ForeignLanguage,
        LocalLanguage,
        TH,
        TN,
        Th,
        ThTH,
        Thai,
        en,
        th
    }
}
