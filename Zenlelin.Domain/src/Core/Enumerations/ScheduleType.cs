/*
 * Schedule repeat kinds Daily, Weekly, ByDate numbered from 1; zero matches none.
 */
namespace Zenlelin.Domain.Core.Enumerations
{
    public enum ScheduleType
    {
        Daily = 1,
        Weekly = 2,
        ByDate = 3
    }
}
