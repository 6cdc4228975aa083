/*
 * Checks the mail and push notification endpoints, which take Basic credentials from Sitio.Basic
 * instead of a bearer token. EnviaYEntrega posts a message built by Correo with a unique subject.
 * It then finds that message in the SMTP server's log under Sitio.Raiz and checks the envelope,
 * headers, body and attachment, and finally the request's row in seg_registroPeticion. The push
 * test only gets as far as Firebase asking for an OAuth token.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRIVINEX.Tests.Notificaciones
{
    [Collection("sitio")]
    public class NotificacionesTests
    {
        private readonly Sitio m_sitio;
        public NotificacionesTests(Sitio sitio) { m_sitio = sitio; }

        /// <summary>
        /// The message has two direct recipients, one blind copy, a reply-to address and one
        /// attachment; IdEnvioCorreo is expected back as the reply's id.
        /// </summary>
        private static JObject Correo(string asunto, string adjunto)
        {
            return new JObject
            {
                { "Asunto", asunto }, { "Cuerpo", "<p>Orden lista</p>" },
                { "Receptores", new JArray("tecnico@cliente.local", "jefe@cliente.local") },
                { "Bcc", new JArray("auditor@cliente.local") }, { "ResponderA", "mesa@brivinex.local" },
                { "Archivos", new JArray(new JObject { { "Nombre", "informe.txt" }, { "Base64", adjunto } }) },
                { "IdEnvioCorreo", 4321 }
            };
        }

        /// <summary>The message of the SMTP stand-in's log that carries the subject, with the envelope printed before it.</summary>
        private static string Mensaje(string asunto)
        {
            // The code first finds the subject, then the next END MESSAGE after it, then goes back
            // to the last "===> MAIL" before that end, so the slice starts at the envelope. If the
            // subject is not in the log, IndexOf gives -1 and the second IndexOf throws instead of
            // returning an empty string.
            string log = File.ReadAllText(Path.Combine(Sitio.Raiz, "var", "log", "smtp.log"));
            int fin = log.IndexOf("END MESSAGE", log.IndexOf("Subject: " + asunto));
            int inicio = log.LastIndexOf("===> MAIL", fin);
            return log.Substring(inicio, fin - inicio);
        }

        private void EnviaYEntrega(string ruta, string metodo, string remitente)
        {
            string clave = Guid.NewGuid().ToString("N"), asunto = metodo + "-" + clave;
            string adjunto = Convert.ToBase64String(Encoding.UTF8.GetBytes("informe " + clave));
            var r = m_sitio.Enviar("POST", ruta, Correo(asunto, adjunto), Sitio.Basic());
            Assert.Equal(HttpStatusCode.OK, r.Estado);
            Assert.Equal(200, (int)r.Json["respuesta"]);
            Assert.Equal(4321, (int)r.Json["id"]);

            string mensaje = Mensaje(asunto);
            Assert.Contains("sender: " + remitente, mensaje);
            // The blind-copy address must be among the envelope recipients but must not appear as
            // a header, as the next assertions check.
            Assert.Contains("recips: ['tecnico@cliente.local', 'jefe@cliente.local', 'auditor@cliente.local']", mensaje);
            Assert.Contains("To: tecnico@cliente.local, jefe@cliente.local", mensaje);
            Assert.DoesNotContain("Bcc:", mensaje);
            Assert.Contains("Reply-To: mesa@brivinex.local", mensaje);
            Assert.Contains("<p>Orden lista</p>", mensaje);
            Assert.Contains("filename=informe.txt", mensaje);
            Assert.Contains(adjunto, mensaje);
            // The request log row is found by the method name in aplicacion and by the subject in
            // the logged request.
            Assert.Equal("1", m_sitio.Sql($"select esExitosa from seg_registroPeticion where aplicacion = '{metodo}' and registroPeticion like '%{asunto}%'"));
        }

        [Fact]
        public void CorreoBasic_EntregaAlServidorSmtp()
        {
            // The Basic route must send from its own sender.
            EnviaYEntrega("api/notificaciones/correo/basic", "f_enviarCorreo", "brivinex@localhost");
        }

        [Fact]
        public void CorreoGSuite_EntregaAlServidorDeWorkspace()
        {
            // The GSuite route must send from a different sender than the Basic route.
            EnviaYEntrega("api/notificaciones/correo/GSuite", "f_enviarCorreoGSuite", "brivinex-gsuite@localhost");
        }

        [Fact]
        public void Notificacion_ArmaElMensajeYLoEnviaPorFirebaseHastaPedirElTokenOAuth()
        {
            var r = m_sitio.Enviar("POST", "api/notificaciones/notificacion", new JObject { { "To", "dispositivo-1" }, { "Title", "Orden 15" }, { "Body", "Asignada" } }, Sitio.Basic());
            // Google's servers can't be reached here: FirebaseAdmin signs the service account's JWT and fails posting it for a token.
            Assert.Equal(HttpStatusCode.InternalServerError, r.Estado);
            // The exception type is read from the error body's ExceptionType field.
            Assert.Equal("FirebaseAdmin.Messaging.FirebaseMessagingException", (string)r.Json["ExceptionType"]);
            Assert.Contains("ServiceAccountCredential.RequestAccessTokenAsync", r.Texto);
        }

        [Fact]
        public void CuerposInvalidosYCredencialesRechazados()
        {
            // A push without a 'To' is refused at the HTTP level with 400.
            Assert.Equal(HttpStatusCode.BadRequest, m_sitio.Enviar("POST", "api/notificaciones/notificacion", new JObject { { "Title", "Sin destino" } }, Sitio.Basic()).Estado);
            // A 31-character title is too long, and the error text names the Title field.
            var largo = m_sitio.Enviar("POST", "api/notificaciones/notificacion", new JObject { { "To", "d" }, { "Title", new string('t', 31) } }, Sitio.Basic());
            Assert.Equal(HttpStatusCode.BadRequest, largo.Estado);
            Assert.Contains("Title", largo.Texto);
            // A bearer token on this Basic-only endpoint gets HTTP 401.
            Assert.Equal(HttpStatusCode.Unauthorized, m_sitio.Enviar("POST", "api/notificaciones/notificacion", new JObject { { "To", "d" } }, m_sitio.Token()).Estado);

            // A mail with no Receptores is refused in the body with respuesta 402.
            var sinReceptores = m_sitio.Enviar("POST", "api/notificaciones/correo/basic", new JObject { { "Asunto", "x" }, { "Archivos", new JArray() } }, Sitio.Basic());
            Assert.Equal(402, (int)sinReceptores.Json["respuesta"]);
            // An attachment that is not valid Base64 also gives 402, and the reply's id is 0
            // instead of the 4321 that was sent.
            var adjuntoMalo = Correo("malo", "no es base64!");
            var malo = m_sitio.Enviar("POST", "api/notificaciones/correo/GSuite", adjuntoMalo, Sitio.Basic());
            Assert.Equal(402, (int)malo.Json["respuesta"]);
            Assert.Equal(0, (int)malo.Json["id"]);
        }
    }
}
