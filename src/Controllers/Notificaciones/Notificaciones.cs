/*
 * Sends email and push notifications for the current caller. Email requests are mapped onto a
 * samcore CorreoModel and passed to the notification backend chosen in the constructor. Push
 * messages go through a Firebase app kept in static properties, which are set up at most once
 * while DefaultApp stays set. For each request, NotificacionesController resolves the caller's id,
 * eid and uid and builds a Notificaciones from them. Each email action logs the call in the usage
 * service first, then marks that log entry as succeeded or failed.
 */
using samcore;
using System;
using System.Linq;
using System.Web;
using System.Web.Http;

namespace Controllers.Notificaciones
{
    public class Notificaciones : INotificaciones

    {
        public Notificaciones(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
            a_miscelaneaWS = new Controllers.Miscelanea.MiscelaneaWS();
            // The backend is picked from the caller's id, eid and uid. The parameterless
            // constructor skips this and leaves a_notificacion and a_miscelaneaWS null, so an
            // instance built that way may only be used for the Firebase setup.
            a_notificacion = samcore.Notificacion.FabricaNotificacion.obtenerDatosNotificacion(m_int_idUsuario, m_str_eid, m_str_uid);
        }

        public Notificaciones() { }

        public int m_int_idUsuario { get; set; }

        public string m_str_eid { get; set; }

        public string m_str_uid { get; set; }

        public Controllers.Miscelanea.MiscelaneaWS a_miscelaneaWS { get; }
        private samcore.Notificacion.INotificacion a_notificacion { get; }

        /// <summary>
        /// These statics are shared across all instances and requests. Once DefaultApp is set,
        /// FirebaseAppCreate returns early, and the push action reads DefaultApp directly to get
        /// its messaging client.
        /// </summary>
        public static FirebaseAdmin.FirebaseApp DefaultApp { get; set; }

        public static FirebaseAdmin.Auth.FirebaseAuth DefaultAuth { get; set; }

        /// <summary>
        /// Builds the Firebase app from a service-account file under the site root and stores it
        /// together with its auth client. It needs HttpContext.Current, because the file path comes
        /// from Server.MapPath.
        /// </summary>
        public void FirebaseAppCreate()
        {
            if (DefaultApp != null)
                return;

            string path = HttpContext.Current.Server.MapPath("~/") + "plantillas/seguridad/FIREBASE_SERVICE_ACCOUNT_PLACEHOLDER.json";

            DefaultApp = FirebaseAdmin.FirebaseApp.Create(new FirebaseAdmin.AppOptions()
            {
                Credential = Google.Apis.Auth.OAuth2.GoogleCredential.FromFile(path),
            });

            Console.WriteLine(DefaultApp.Name);

            DefaultAuth = FirebaseAdmin.Auth.FirebaseAuth.GetAuth(DefaultApp);



        }

        /// <summary>
        /// Returns JSON built by f_job_armarRespuesta and tagged with the request's IdEnvioCorreo.
        /// The message is "ok|" on success and "error|Error al enviar correo" otherwise. Exceptions
        /// thrown by the backend are not caught here.
        /// </summary>
        public string f_str_enviarCorreo(BRIVINEX.Models.Request.EnviarCorreoRequest request)
        {
            samcore.respuesta enu_resultado = a_notificacion.f_enviarCorreo(f_obj_obtenerCorreoModel(request));
            return a_miscelaneaWS.f_job_armarRespuesta(null, enu_resultado == respuesta.ok ? respuesta.ok + "|" : respuesta.error + "|Error al enviar correo", request.IdEnvioCorreo).ToString();
        }

        /// <summary>
        /// Same mapping and response shape as f_str_enviarCorreo, but it calls the backend's
        /// f_enviarCorreoGSuite.
        /// </summary>
        public string f_str_enviarCorreoGSuite(BRIVINEX.Models.Request.EnviarCorreoRequest request)
        {
            samcore.respuesta enu_resultado = a_notificacion.f_enviarCorreoGSuite(f_obj_obtenerCorreoModel(request));
            return a_miscelaneaWS.f_job_armarRespuesta(null, enu_resultado == respuesta.ok ? respuesta.ok + "|" : respuesta.error + "|Error al enviar correo", request.IdEnvioCorreo).ToString();
        }

        /// <summary>
        /// Archivos and Receptores are enumerated here, so a null list in either throws before
        /// anything is sent. Receptores is copied into a new list, so the model does not share the
        /// request's collection.
        /// </summary>
        private samcore.Modelos.CorreoModel f_obj_obtenerCorreoModel(BRIVINEX.Models.Request.EnviarCorreoRequest request)
        {
            return new samcore.Modelos.CorreoModel()
            {
                m_int_idEnvioCorreo = request.IdEnvioCorreo,
                m_str_archivos = request.Archivos.Select(x => new samcore.Modelos.ArchivoCorreoModel()
                {
                    m_str_nombre = x.Nombre,
                    m_str_base64 = x.Base64
                }).ToList(),
                m_str_asunto = request.Asunto,
                m_str_cuerpo = request.Cuerpo,
                m_str_receptores = request.Receptores.Select(x => x).ToList(),
                m_str_responderA = request.ResponderA,
                m_str_bcc = request.Bcc
            };
        }
    }

    /// <summary>
    /// Every action must pass both Authorize and BasicAuthFilter. BearerAuthFilter also looks for
    /// this controller-level BasicAuthFilter when it decides which scheme an action expects.
    /// </summary>
    [Authorize]
    [Controllers.Seguridad.BasicAuthFilter]
    [RoutePrefix("api/notificaciones")]
    public class NotificacionesController : ApiController
    {
        private readonly Controllers.Miscelanea.IMiscelaneaWS a_miscelanea;
        private readonly INotificaciones a_notificaciones;
        private readonly samcore.IUtilizacionServicios a_utilizacion;

        private readonly int a_int_idUsuario;
        private readonly string a_str_eid;
        private readonly string a_str_uid;

        /// <summary>
        /// Web API creates a controller per request, so these identity lookups query the database
        /// on each call. a_int_idUsuario is 0 when no user or session row matches.
        /// </summary>
        public NotificacionesController()
        {
            a_miscelanea = new Controllers.Miscelanea.MiscelaneaWS();

            Controllers.Seguridad.IUsuario obj_usuario = new Controllers.Seguridad.Usuario();
            this.a_int_idUsuario = obj_usuario.f_int_obtenerIdUsuario();
            this.a_str_eid = obj_usuario.f_str_obtenerEid();
            this.a_str_uid = obj_usuario.f_str_obtenerUid();

            a_notificaciones = new Notificaciones(a_int_idUsuario, a_str_eid, a_str_uid);
            a_utilizacion = samcore.FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
        }

        /// <summary>
        /// Pushes a title and body to the single device token in To, then echoes the message back.
        /// The send blocks synchronously, and a Firebase failure is not caught here. This action
        /// writes no usage-service log.
        /// </summary>
        [HttpPost, Route("notificacion")]

        public IHttpActionResult Notification([FromBody] BRIVINEX.Controllers.Notificaciones.NotificacionesRequest notificacion)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            Notificaciones notificaiones = new Notificaciones();

            notificaiones.FirebaseAppCreate();

            var message = new FirebaseAdmin.Messaging.Message()
            {
                Token = notificacion.To,
                Notification = new FirebaseAdmin.Messaging.Notification()
                {
                    Title = notificacion.Title,
                    Body = notificacion.Body
                }
            };

            // Send a message to the device corresponding to the provided
            // registration token.
            FirebaseAdmin.Messaging.FirebaseMessaging.GetMessaging(Notificaciones.DefaultApp).SendAsync(message).GetAwaiter().GetResult();

            return Ok(message);
        }

        /// <summary>
        /// Logs the serialized request with the caller's IP and URL before sending, then records
        /// the outcome against that log id. On an exception the response carries the exception
        /// message and id 0.
        /// </summary>
        [HttpPost, Route("correo/basic")]
        public IHttpActionResult f_enviarCorreo([FromBody] BRIVINEX.Models.Request.EnviarCorreoRequest p_obj_request)
        {
            string str_result;

            string str_url = HttpContext.Current.Request.Url.AbsoluteUri;
            int int_idUtilizacionServicio = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + str_url + "]", "gen", "f_enviarCorreo", Newtonsoft.Json.JsonConvert.SerializeObject(p_obj_request));
            try
            {
                str_result = a_notificaciones.f_str_enviarCorreo(p_obj_request);
                a_utilizacion.s_marcarRespuestaPeticion(int_idUtilizacionServicio, true, string.Format("{0}|{1}", respuesta.ok, str_result));
            }
            catch (Exception e)
            {
                // The inner message is appended after "-//-". For example, outer "Fallo" with
                // inner "timeout" gives "Fallo-//-timeout".
                str_result = e.InnerException == null ? string.Empty : String.Concat("-//-" + e.InnerException.Message);
                str_result = a_miscelanea.f_job_armarRespuesta(null, e.Message + str_result, 0).ToString();
                a_utilizacion.s_marcarRespuestaPeticion(int_idUtilizacionServicio, false, string.Format("{0}|{1}|{2}", respuesta.error, e.Message, e.StackTrace));
            }
            // The string is parsed again so the response body is a JSON object rather than a
            // quoted string.
            return Ok(Newtonsoft.Json.Linq.JObject.Parse(str_result));
        }

        /// <summary>
        /// Same logging and response flow as f_enviarCorreo, except the error response carries only
        /// the outer exception's message.
        /// </summary>
        [HttpPost, Route("correo/GSuite")]
        public IHttpActionResult f_enviarCorreoGSuite([FromBody] BRIVINEX.Models.Request.EnviarCorreoRequest p_obj_request)
        {
            string str_result;
            string str_url = HttpContext.Current.Request.Url.AbsoluteUri;
            int int_idUtilizacionServicio = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + str_url + "]", "gen", "f_enviarCorreoGSuite", Newtonsoft.Json.JsonConvert.SerializeObject(p_obj_request));
            try
            {
                str_result = a_notificaciones.f_str_enviarCorreoGSuite(p_obj_request);
                a_utilizacion.s_marcarRespuestaPeticion(int_idUtilizacionServicio, true, string.Format("{0}|{1}", respuesta.ok, str_result));
            }
            catch (Exception e)
            {
                str_result = a_miscelanea.f_job_armarRespuesta(null, e.Message, 0).ToString();
                a_utilizacion.s_marcarRespuestaPeticion(int_idUtilizacionServicio, false, string.Format("{0}|{1}|{2}", respuesta.error, e.Message, e.StackTrace));
            }
            return Ok(Newtonsoft.Json.Linq.JObject.Parse(str_result));
        }



    }
}
