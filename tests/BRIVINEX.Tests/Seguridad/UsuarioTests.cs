/*
 * Checks user management and password changes. f_str_crearUsuario creates a user with a random
 * name through the API and checks that it was accepted. Later steps log in as that user with both
 * Bearer and Basic credentials. The permission test uses the application carried in the token. The
 * last test checks that the global filters refuse missing credentials, the wrong scheme for an
 * endpoint and a malformed token with HTTP 401.
 */
using System;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRIVINEX.Tests.Seguridad
{
    [Collection("sitio")]
    public class UsuarioTests
    {
        private readonly Sitio m_sitio;
        public UsuarioTests(Sitio sitio) { m_sitio = sitio; }

        private string f_str_crearUsuario(string clave)
        {
            // The name is "u" plus 10 hex digits, 11 characters in all, so it is unique in the
            // shared database.
            string usuario = "u" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var r = m_sitio.Enviar("POST", "api/seg/usuario", new JObject { { "seg_usuario", new JArray(new JObject { { "usuario", usuario }, { "clave", clave }, { "nombre", "Prueba" } }) } }, m_sitio.Token());
            Assert.Equal(200, (int)r.Json[0]["respuesta"]);
            return usuario;
        }

        [Fact]
        public void CrearYActualizarUsuario_ElCreadoEntraPorTokenYPorBasic()
        {
            string usuario = f_str_crearUsuario("clave1");
            Assert.StartsWith("Bearer ", m_sitio.Token(usuario, "clave1"));
            // Only the HTTP status is checked: 200 shows the Basic filter accepted the new user's
            // password.
            Assert.Equal(HttpStatusCode.OK, m_sitio.Enviar("PATCH", "api/seg/cambiarClave", new JObject { { "ClaveAntigua", "x" } }, Sitio.Basic(usuario, "clave1")).Estado);

            var repetido = m_sitio.Enviar("POST", "api/seg/usuario", new JObject { { "seg_usuario", new JArray(new JObject { { "usuario", usuario }, { "clave", "y" } }) } }, m_sitio.Token());
            // Creating a user whose name already exists gives 403 for that element.
            Assert.Equal(403, (int)repetido.Json[0]["respuesta"]);

            var actualizado = m_sitio.Enviar("PUT", "api/seg/usuario", new JObject { { "seg_usuario", new JArray(new JObject { { "usuario", usuario }, { "nombre", "Otro nombre" } }) } }, m_sitio.Token());
            Assert.Equal(200, (int)actualizado.Json[0]["respuesta"]);
            Assert.Equal("Otro nombre", m_sitio.Sql($"select nombre from seg_usuario where usuario='{usuario}'"));
            // The update is logged exactly once as successful, with the user name in the logged
            // request.
            Assert.Equal("1", m_sitio.Sql($"select count(*) from seg_registroPeticion where aplicacion='f_str_actualizarUsuario' and esExitosa=1 and registroPeticion like '%{usuario}%'"));
        }

        [Fact]
        public void CambiarClavePorBasic_LaNuevaEntraYLaViejaNo_ErroresRechazados()
        {
            string usuario = f_str_crearUsuario("vieja");
            var errada = m_sitio.Enviar("PATCH", "api/seg/cambiarClave", new JObject { { "ClaveAntigua", "otra" }, { "ClaveNueva", "n1" }, { "ClaveNuevaConfirmacion", "n1" } }, Sitio.Basic(usuario, "vieja"));
            // A wrong old password gives respuesta 401, and so does a confirmation that does not
            // match.
            Assert.Equal(401, (int)errada.Json["respuesta"]);
            var distinta = m_sitio.Enviar("PATCH", "api/seg/cambiarClave", new JObject { { "ClaveAntigua", "vieja" }, { "ClaveNueva", "n1" }, { "ClaveNuevaConfirmacion", "n2" } }, Sitio.Basic(usuario, "vieja"));
            Assert.Equal(401, (int)distinta.Json["respuesta"]);

            var bien = m_sitio.Enviar("PATCH", "api/seg/cambiarClave", new JObject { { "ClaveAntigua", "vieja" }, { "ClaveNueva", "nueva" }, { "ClaveNuevaConfirmacion", "nueva" } }, Sitio.Basic(usuario, "vieja"));
            Assert.Equal(200, (int)bien.Json["respuesta"]);
            // After the change, the old password is refused by the filter itself with HTTP 401.
            Assert.Equal(HttpStatusCode.Unauthorized, m_sitio.Enviar("PATCH", "api/seg/cambiarClave", new JObject(), Sitio.Basic(usuario, "vieja")).Estado);
            Assert.StartsWith("Bearer ", m_sitio.Token(usuario, "nueva"));
        }

        [Fact]
        public void CambiarClavePorBearer()
        {
            string usuario = f_str_crearUsuario("b1");
            // The /Bearer route takes the same body but authenticates with the user's token
            // instead of Basic.
            var r = m_sitio.Enviar("PATCH", "api/seg/cambiarClave/Bearer", new JObject { { "ClaveAntigua", "b1" }, { "ClaveNueva", "b2" }, { "ClaveNuevaConfirmacion", "b2" } }, m_sitio.Token(usuario, "b1"));
            Assert.Equal(200, (int)r.Json["respuesta"]);
            Assert.StartsWith("Bearer ", m_sitio.Token(usuario, "b2"));
        }

        [Fact]
        public void ObtenerPermisos_DeLaAplicacionDelToken()
        {
            // Profile 1 gets one permission in each of two applications; only the one for the
            // token's application should be returned.
            m_sitio.Sql("insert into seg_permiso (id_perfil, aplicacion, permiso, permiso_codigo) values (1, 'appSamm', 'Ver equipos', 'equ_ver'), (1, 'web', 'Ver web', 'web_ver');");
            var r = m_sitio.Enviar("GET", "api/seg/obtenerPermisos", null, m_sitio.Token(app: "appSamm", version: "1.0.0.1-1"));
            var permisos = (JArray)r.Json["permisos"];
            Assert.Contains(permisos, p => (string)p["codigo"] == "equ_ver");
            Assert.DoesNotContain(permisos, p => (string)p["codigo"] == "web_ver");
            // A token issued without an application gets respuesta 401 in the body.
            var sinApp = m_sitio.Enviar("GET", "api/seg/obtenerPermisos", null, m_sitio.Token());
            Assert.Equal(401, (int)sinApp.Json["respuesta"]);
        }

        [Fact]
        public void FiltrosGlobales_SinCredencialesYConElEsquemaEquivocado()
        {
            // Requests with no credentials, Basic on a bearer endpoint, a bearer token on a Basic
            // endpoint, or a malformed token all get HTTP 401.
            Assert.Equal(HttpStatusCode.Unauthorized, m_sitio.Enviar("GET", "api/seg/obtenerPermisos").Estado);
            Assert.Equal(HttpStatusCode.Unauthorized, m_sitio.Enviar("GET", "api/seg/obtenerPermisos", null, Sitio.Basic()).Estado);
            Assert.Equal(HttpStatusCode.Unauthorized, m_sitio.Enviar("PATCH", "api/seg/cambiarClave", new JObject(), m_sitio.Token()).Estado);
            Assert.Equal(HttpStatusCode.Unauthorized, m_sitio.Enviar("GET", "api/seg/obtenerPermisos", null, "Bearer x.y.z").Estado);
        }
    }
}
