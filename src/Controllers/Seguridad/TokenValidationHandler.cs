using System;
using System.Net.Http;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;

namespace Controllers.Seguridad
{
    /// <summary>
    /// Turns the Authorization header into the request's principal: Basic credentials become a
    /// BasicAuthenticationIdentity (BasicAuthFilter checks them), a valid bearer JWT the token's identity.
    /// A request without the header, or with a token that is not valid, goes on with no identity.
    /// </summary>
    public class TokenValidationHandler : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var autorizacion = request.Headers.Authorization;
            IPrincipal principal = null;
            if (autorizacion != null && !string.IsNullOrEmpty(autorizacion.Parameter))
            {
                if (autorizacion.Scheme.Equals("Basic", StringComparison.OrdinalIgnoreCase))
                {
                    string credenciales;
                    try
                    {
                        credenciales = Encoding.GetEncoding("ISO-8859-1").GetString(Convert.FromBase64String(autorizacion.Parameter));
                    }
                    catch (FormatException)
                    {
                        credenciales = "";
                    }
                    int separador = credenciales.IndexOf(':');
                    if (separador > 0)
                        principal = new GenericPrincipal(new BasicAuthenticationIdentity(credenciales.Substring(0, separador), credenciales.Substring(separador + 1)), null);
                }
                else if (autorizacion.Scheme.Equals("Bearer", StringComparison.OrdinalIgnoreCase))
                {
                    principal = TokenGenerator.f_prn_validarToken(autorizacion.Parameter);
                }
            }

            if (principal != null)
            {
                Thread.CurrentPrincipal = principal;
                if (HttpContext.Current != null)
                    HttpContext.Current.User = principal;
                request.GetRequestContext().Principal = principal;
            }
            return base.SendAsync(request, cancellationToken);
        }
    }
}
