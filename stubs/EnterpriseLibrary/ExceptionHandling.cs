// Stands in for Microsoft Enterprise Library 3.x (Exception Handling block): a named policy from the
// "exceptionHandling" config section runs the handlers configured for the exception's type.
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.ExceptionHandling
{
    public interface IExceptionHandler
    {
        Exception HandleException(Exception exception, Guid handlingInstanceId);
    }

    public static class ExceptionPolicy
    {
        /// <summary>
        /// Runs the handlers of the policy's entry for the closest type the exception derives from,
        /// each getting the exception the last returned. Returns true when the caller should rethrow
        /// (postHandlingAction NotifyRethrow, or no entry matches); ThrowNewException throws the
        /// handlers' result.
        /// </summary>
        public static bool HandleException(Exception exceptionToHandle, string policyName)
        {
            ExceptionHandlingSettings settings = (ExceptionHandlingSettings)new SystemConfigurationSource().GetSection(ExceptionHandlingSettings.SectionName);
            XElement policy = settings == null ? null : settings.Xml.Elements("exceptionPolicies").Elements("add")
                .FirstOrDefault(p => (string)p.Attribute("name") == policyName);
            if (policy == null)
                throw new ConfigurationErrorsException("The exception policy '" + policyName + "' is not configured.");

            XElement entry = null;
            for (Type t = exceptionToHandle.GetType(); t != null && entry == null; t = t.BaseType)
            {
                entry = policy.Elements("exceptionTypes").Elements("add")
                    .FirstOrDefault(e => Type.GetType((string)e.Attribute("type"), true) == t);
            }
            if (entry == null)
                return true;

            Exception result = exceptionToHandle;
            Guid id = Guid.NewGuid();
            foreach (XElement h in entry.Elements("exceptionHandlers").Elements("add"))
            {
                // Custom handlers (CustomHandlerData) get their other attributes.
                NameValueCollection attributes = new NameValueCollection();
                foreach (XAttribute a in h.Attributes().Where(a => a.Name != "type" && a.Name != "name"))
                    attributes[a.Name.LocalName] = a.Value;
                IExceptionHandler handler = (IExceptionHandler)Activator.CreateInstance(Type.GetType((string)h.Attribute("type"), true), attributes);
                result = handler.HandleException(result, id);
            }

            switch ((string)entry.Attribute("postHandlingAction"))
            {
                case "None": return false;
                case "ThrowNewException": throw result;
                default: return true;
            }
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.Configuration
{
    /// <summary>Marks a handler built with the NameValueCollection of its config attributes.</summary>
    public class CustomHandlerData
    {
    }

    public class ExceptionHandlingSettings : XmlSection
    {
        public const string SectionName = "exceptionHandling";
    }
}
