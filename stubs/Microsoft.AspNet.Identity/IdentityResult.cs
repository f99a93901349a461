// Stand-in for ASP.NET Identity's IdentityResult (not served).
using System.Collections.Generic;

namespace Microsoft.AspNet.Identity
{
    public class IdentityResult
    {
        private IdentityResult(bool succeeded, string[] errors)
        {
            Succeeded = succeeded;
            Errors = errors;
        }

        public bool Succeeded { get; }

        public IEnumerable<string> Errors { get; }

        public static IdentityResult Success { get; } = new IdentityResult(true, new string[0]);

        public static IdentityResult Failed(params string[] errors)
        {
            return new IdentityResult(false, errors == null || errors.Length == 0 ? new[] { "An unknown failure has occurred." } : errors);
        }
    }
}
