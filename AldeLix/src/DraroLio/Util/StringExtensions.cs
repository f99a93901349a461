using System.Linq;

namespace AldeLix.DraroLio.Util
{
    public static class StringExtensions
    {
        /// <summary>
        /// Appends the parts, each after one space; empty parts are skipped. E.g. "a.mp4" with
        /// "--x" and "--y" gives "a.mp4 --x --y".
        /// </summary>
        public static string ConcatWithSpace(this string value, params string[] parts)
        {
            return string.Join(" ", new[] { value }.Concat(parts).Where(part => !string.IsNullOrEmpty(part)));
        }
    }
}
