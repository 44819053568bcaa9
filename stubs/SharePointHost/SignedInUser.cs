// Stand-in for SharePoint's Windows sign-in: every request runs as one signed-in user, the account the host runs
// under in DOMAIN\user form, on the request's HttpContext.User and its thread's principal.
using System;
using System.Security.Principal;
using System.Threading;
using System.Web;

namespace SharePointHost
{
    public class SignedInUser : IHttpModule
    {
        static readonly IPrincipal mUser = new GenericPrincipal(new GenericIdentity(Environment.UserDomainName + "\\" + Environment.UserName, "Windows"), new string[0]);

        public void Init(HttpApplication application)
        {
            application.AuthenticateRequest += new EventHandler(Application_AuthenticateRequest);
        }

        void Application_AuthenticateRequest(object sender, EventArgs e)
        {
            ((HttpApplication)sender).Context.User = mUser;
            Thread.CurrentPrincipal = mUser;
        }

        public void Dispose()
        {
        }
    }
}
