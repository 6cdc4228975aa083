/*
 * Issues HMAC-SHA256-signed JWTs that carry the user name and, when given, app and version claims.
 * It validates incoming tokens back into a principal and reads claims of whoever is authenticated
 * on the current thread or request. Issuing and validating both rebuild the key from jwtKey and
 * read issuer and audience from the same appSettings. A token therefore validates only while those
 * settings stay unchanged.
 */
using System;
using System.Configuration;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using System.Threading;
using System.Web;
using Microsoft.IdentityModel.Tokens;

namespace Controllers.Seguridad
{
    /// <summary>Issues and reads the bearer JWTs; key, issuer, audience and minutes from appSettings.</summary>
    public static class TokenGenerator
    {
        /// <summary>
        /// The key is rebuilt from the UTF-8 bytes of jwtKey on every call, so a key change applies
        /// at once to both signing and validation.
        /// </summary>
        private static SymmetricSecurityKey f_key_llave()
        {
            return new SymmetricSecurityKey(Encoding.UTF8.GetBytes(ConfigurationManager.AppSettings["jwtKey"]));
        }

        public static string f_str_generarToken(string p_str_usuario, string p_str_app, string p_str_version)
        {
            var identidad = new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, p_str_usuario) });
            // App and version claims are added only when non-empty, so a login without them yields
            // a token with just the name claim.
            if (!string.IsNullOrEmpty(p_str_app))
                identidad.AddClaim(new Claim("app", p_str_app));
            if (!string.IsNullOrEmpty(p_str_version))
                identidad.AddClaim(new Claim("version", p_str_version));

            var manejador = new JwtSecurityTokenHandler();
            // Expiry is now plus jwtMinutosExpiracion minutes; for example, 60 gives one hour. A
            // missing setting converts to 0, and the token expires at issue.
            var token = manejador.CreateJwtSecurityToken(
                issuer: ConfigurationManager.AppSettings["jwtIssuer"],
                audience: ConfigurationManager.AppSettings["jwtAudience"],
                subject: identidad,
                notBefore: DateTime.UtcNow,
                expires: DateTime.UtcNow.AddMinutes(Convert.ToInt32(ConfigurationManager.AppSettings["jwtMinutosExpiracion"])),
                signingCredentials: new SigningCredentials(f_key_llave(), SecurityAlgorithms.HmacSha256Signature));
            return manejador.WriteToken(token);
        }

        /// <summary>The principal of a valid token (AuthenticationType "AuthenticationTypes.Federation"), else null.</summary>
        public static ClaimsPrincipal f_prn_validarToken(string p_str_token)
        {
            // A ClockSkew of zero removes the library's default tolerance, so a token is rejected
            // as soon as its expiry passes.
            var parametros = new TokenValidationParameters
            {
                ValidIssuer = ConfigurationManager.AppSettings["jwtIssuer"],
                ValidAudience = ConfigurationManager.AppSettings["jwtAudience"],
                IssuerSigningKey = f_key_llave(),
                ValidateLifetime = true,
                ClockSkew = TimeSpan.Zero
            };
            try
            {
                SecurityToken token;
                return new JwtSecurityTokenHandler().ValidateToken(p_str_token, parametros, out token);
            }
            catch (Exception)
            {
                // Any failure, such as a bad signature, wrong issuer or audience, expiry or
                // malformed text, yields null instead of an exception.
                return null;
            }
        }

        /// <summary>The value of a claim of the current bearer principal, or "" when it has none.</summary>
        public static string f_str_getClaimValue(string p_str_claim)
        {
            var principal = Thread.CurrentPrincipal as ClaimsPrincipal;
            // The HTTP context user is consulted only when the thread principal is missing or
            // unauthenticated and a request context exists.
            if ((principal == null || !principal.Identity.IsAuthenticated) && HttpContext.Current != null)
                principal = HttpContext.Current.User as ClaimsPrincipal;
            // A missing principal and a missing claim both give "", so callers cannot tell them
            // apart from an empty claim value.
            return principal?.FindFirst(p_str_claim)?.Value ?? "";
        }
    }
}
