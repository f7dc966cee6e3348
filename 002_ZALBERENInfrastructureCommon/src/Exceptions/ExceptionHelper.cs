/*
 * Builds readable text from exception chains and hands exceptions to configured Enterprise Library
 * exception policies. ProcessException runs a policy by name, typically one of the PolicyName
 * constants. GetExceptionDescription is also used by the file logging handler to format what it
 * writes.
 */
using System;
using System.Text;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using System.Diagnostics;
using System.Windows.Forms;

namespace ZALBEREN.Infrastructure.Common.Exceptions
{
    public class ExceptionHelper
    {
        /// <summary>
        /// Returns the policy's verdict: in Enterprise Library, true means the caller should
        /// rethrow the original exception.
        /// </summary>
        public static bool ProcessException(Exception ex, string PolicyName)
        {
            try
            {
                return ExceptionPolicy.HandleException(ex, PolicyName);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Walks the exception and every inner exception, outermost first, appending each message
        /// and stack trace after one dashed header line. For example, an exception with one inner
        /// exception yields two message and stack-trace blocks.
        /// </summary>
        public static string GetExceptionDescription(Exception exception)
        {
            Exception e = exception;
            
            StringBuilder sb = new StringBuilder();

            sb.Append("---------------------------------------------------------------------------------------------------------------------------\n");

            while (e != null)
            {
                sb.AppendLine();

                StackTrace t = new StackTrace(e);
            
                sb.Append(string.Format("Message: {0} \n", e.Message));

                sb.AppendLine();

                sb.Append(string.Format("StackTrace:\n {0} \n", e.StackTrace));

                sb.AppendLine();

                // Moving to the inner exception ends the loop once the innermost exception has
                // been written.
                e = e.InnerException;

            }

            return sb.ToString();

        }

    }


    /// <summary>
    /// Policy names passed to ProcessException; each must match a policy name in configuration.
    /// </summary>
    public static class PolicyName
    {
        public const string Presentation = "Presentation";
        public const string BusinessLogic = "BusinessLogic";
        public const string DataAccess = "DataAccess";
        public const string Services = "Services";
        public const string View = "View";
    }

}
