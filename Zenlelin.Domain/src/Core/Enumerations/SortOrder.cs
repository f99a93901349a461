/*
 * Sort choices numbered implicitly from 0: Asc, Desc, then Date as 2.
 */
namespace Zenlelin.Domain.Core.Enumerations
{
    public enum SortOrder
    {
        Asc,
        Desc,
        Date
    }

}
