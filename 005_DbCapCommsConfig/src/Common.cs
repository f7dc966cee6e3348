/*
 * Checks a username and password against a domain with a Negotiate bind through a
 * PrincipalContext. It returns true only when the directory accepts them, and errors reaching the
 * domain go to the caller.
 */
using System;
using System.DirectoryServices.AccountManagement;

namespace DbCapCommsConfig
{
    public class Common
    {

        public static bool Validate(string domain, string username, string password)
        {
            bool valid = false;
            try
            {
                using (PrincipalContext context = new PrincipalContext(ContextType.Domain, domain))
                {
                    valid = context.ValidateCredentials(username, password, ContextOptions.Negotiate);
                }
                return valid;
            }
            catch(Exception e)
            {
                throw e;
            }
        }
    }
}
