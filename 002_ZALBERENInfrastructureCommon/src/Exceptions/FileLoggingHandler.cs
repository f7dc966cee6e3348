/*
 * Formats each exception as the full message and stack-trace chain and writes it to the error log,
 * then passes the same exception on unchanged.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.Configuration;
using System.Collections.Specialized;
using System.Security.Principal;
using ZALBEREN.Infrastructure.Common.Logging;

namespace ZALBEREN.Infrastructure.Common.Exceptions
{
    [ConfigurationElementType(typeof(CustomHandlerData))]
    class FileLoggingHandler : IExceptionHandler
    {
       /// <summary>
       /// Custom Enterprise Library handlers are built through a constructor taking a
       /// NameValueCollection, so this overload must exist even though it is empty.
       /// </summary>
       public FileLoggingHandler(NameValueCollection ignore){}

        public Exception HandleException(Exception exception, Guid handlingInstanceId)
        {
            String exceptionDescription = ExceptionHelper.GetExceptionDescription(exception);

            LoggingHelper.WriteError(exceptionDescription);

            // Returning the input unchanged lets later handlers in the policy see the original
            // exception.
            return exception;
        }
    }
}
