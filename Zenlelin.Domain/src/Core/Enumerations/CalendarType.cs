/*
 * Fifteen calendar kinds named like the System.Globalization calendar classes; no values are
 * given, so they number from 0 with GregorianCalendar first, and reordering shifts every stored
 * number.
 */
namespace Zenlelin.Domain.Core.Enumerations
{
    public enum CalendarType
    {
        GregorianCalendar,
        ChineseLunisolarCalendar,
        EastAsianLunisolarCalendar,
        HebrewCalendar,
        HijriCalendar,
        JapaneseCalendar,
        JapaneseLunisolarCalendar,
        JulianCalendar,
        KoreanCalendar,
        KoreanLunisolarCalendar,
        PersianCalendar,
        TaiwanCalendar,
        TaiwanLunisolarCalendar,
        ThaiBuddhistCalendar,
        UmAlQuraCalendar
    }
}
