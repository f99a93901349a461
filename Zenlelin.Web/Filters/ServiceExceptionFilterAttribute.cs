using System;
using System.Net;
using System.Net.Http;
using System.Web.Http.Filters;

namespace Zenlelin.Web.Filters
{
    /// <summary>
    /// A wrong input that a service refuses (its own exception types in Zenlelin.Domain.Core.Exceptions,
    /// or a plain ArgumentException) comes back as 400 with the service's message.
    /// </summary>
    public class ServiceExceptionFilterAttribute : ExceptionFilterAttribute
    {
        public override void OnException(HttpActionExecutedContext context)
        {
            var exception = context.Exception;
            if (exception.GetType() == typeof(ArgumentException) || exception.GetType().Namespace == "Zenlelin.Domain.Core.Exceptions")
            {
                context.Response = context.Request.CreateErrorResponse(HttpStatusCode.BadRequest, exception.Message);
            }
        }
    }
}
