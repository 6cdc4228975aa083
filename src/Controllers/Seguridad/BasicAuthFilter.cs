/*
 * Authorizes calls made with a Basic identity by checking either a session token or the user's
 * stored password against the database. An authenticated identity of another kind passes only when
 * the controller carries this filter and the action opts into bearer auth with BearerAuthFilter.
 * This lets single actions accept tokens inside a Basic-protected controller.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;

namespace Controllers.Seguridad
{
    public class BasicAuthFilter : AuthorizeAttribute
    {
        protected override bool IsAuthorized(HttpActionContext actionContext)
        {
            // The thread principal is used first; HttpContext is consulted only when the thread
            // principal has no identity.
            IIdentity identity = Thread.CurrentPrincipal.Identity;
            if (identity == null && HttpContext.Current != null)
            {
                identity = HttpContext.Current.User.Identity;
            }

            if (identity != null && identity.IsAuthenticated)
            {
                BasicAuthenticationIdentity basicAuthenticationIdentity = identity
                    as BasicAuthenticationIdentity;

                if (basicAuthenticationIdentity == null && f_bol_esActionBearerAndControllerBasic(actionContext))
                    return true;

                if (basicAuthenticationIdentity == null)
                    return false;

                string str_codExec = "01";

                // A name starting with "token@" marks a session login. The password then holds the
                // session value, and any matching seg_sesion row authorizes the call.
                if (basicAuthenticationIdentity.Name.StartsWith("token@"))
                {
                    DataTable dtt_token = capadatos.samm_datos.seg_sesion.f_dttseg_sesiones("sesion='" + samcore.MiscelaneaBD.f_str_AsegurarSQL(basicAuthenticationIdentity.Password, false) + "'", "", "id,id_usuario_creo", str_codExec);
                    return dtt_token.Rows.Count > 0;
                }

                // Any exception during the lookup or the validation denies access instead of
                // propagating.
                try
                {
                    // obtiene la clave entrante
                    DataTable dt = new samcore.ConsultaBD().f_dtt_datosXtabla("seg_usuario", "usuario='" + samcore.MiscelaneaBD.f_str_AsegurarSQL(basicAuthenticationIdentity.Name, false) + "'", "clave", str_codExec);

                    // evita algun problema si no encuentra registros del usuario
                    if (dt.Rows.Count == 0)
                        return false;

                    // The validator receives the name, the supplied password and the stored clave,
                    // and its bln_autenticado flag alone decides the result.
                    return samcore.FabricaUsuario.f_obtenerUsuario().f_est_validarUsuario(basicAuthenticationIdentity.Name, basicAuthenticationIdentity.Password, str_codExec, dt.Rows[0]["clave"].ToString()).bln_autenticado;

                }
                catch (Exception e)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// True only when the controller type has BasicAuthFilter and the action has
        /// BearerAuthFilter.
        /// </summary>
        private bool f_bol_esActionBearerAndControllerBasic(HttpActionContext actionContext)
        {
            HttpControllerDescriptor o_cont = actionContext.ControllerContext.ControllerDescriptor;
            HttpActionDescriptor o_action = actionContext.ActionDescriptor;

            return Attribute.GetCustomAttributes(o_cont.ControllerType).OfType<Controllers.Seguridad.BasicAuthFilter>().Any()
                    && o_action.GetCustomAttributes<Controllers.Seguridad.BearerAuthFilter>().Any();
        }
    }
}
