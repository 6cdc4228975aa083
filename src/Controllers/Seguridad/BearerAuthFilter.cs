/*
 * Decides, per action, whether a federated or a Basic identity is expected, then admits only an
 * authenticated identity of that kind.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.Http;

namespace Controllers.Seguridad
{
    public class BearerAuthFilter : AuthorizeAttribute
    {
        protected override bool IsAuthorized(System.Web.Http.Controllers.HttpActionContext actionContext)
        {
            IIdentity identity = Thread.CurrentPrincipal.Identity;
            if (identity == null && HttpContext.Current != null)
            {
                identity = HttpContext.Current.User.Identity;
            }

            bool esBasic = false;

            {
                var ctrl = actionContext.ControllerContext.ControllerDescriptor;
                var action = actionContext.ActionDescriptor;

                // When the controller has BasicAuthFilter and the action has BearerAuthFilter,
                // Basic is expected only if the caller already used Basic, so either scheme
                // passes. Otherwise, a BasicAuthFilter on the controller or the action requires
                // Basic.
                if (Attribute.GetCustomAttributes(ctrl.ControllerType).OfType<Controllers.Seguridad.BasicAuthFilter>().Any()
                    && action.GetCustomAttributes<Controllers.Seguridad.BearerAuthFilter>().Any())
                {
                    esBasic = identity.AuthenticationType == "Basic";
                }
                else if (Attribute.GetCustomAttributes(ctrl.ControllerType).OfType<Controllers.Seguridad.BasicAuthFilter>().Any()
                    || action.GetCustomAttributes<Controllers.Seguridad.BasicAuthFilter>().Any())
                    esBasic = true;
            }

            // Example: a federated identity passes on an action with no BasicAuthFilter anywhere,
            // but fails on a Basic-only controller.
            return identity != null && identity.IsAuthenticated
                && ((identity.AuthenticationType == "AuthenticationTypes.Federation" && !esBasic)
                || (identity.AuthenticationType == "Basic" && esBasic));
        }
    }
}
