/*
 * Checks login through api/login/authenticate and the Swagger document, both called without
 * credentials. A good login gives a JWT bearer token. A wrong password is refused with 401, and an
 * empty user name with 400 and no token in the reply.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRIVINEX.Tests.Seguridad
{
    [Collection("sitio")]
    public class LoginTests
    {
        private readonly Sitio m_sitio;
        public LoginTests(Sitio sitio) { m_sitio = sitio; }

        [Fact]
        public void Login_DaUnTokenQueElSitioAcepta_YLaDocumentacionLoLista()
        {
            // The named argument sets the application the token is issued for.
            string token = m_sitio.Token(app: "web");
            Assert.StartsWith("Bearer eyJ", token);
            // The Swagger document is served without a token and must list the login operation.
            var docs = m_sitio.Enviar("GET", "swagger/docs/v1");
            Assert.Equal(HttpStatusCode.OK, docs.Estado);
            Assert.NotNull(docs.Json["paths"]["/api/login/authenticate"]["post"]);
        }

        [Fact]
        public void Login_RechazaClaveErradaYUsuarioVacio()
        {
            Assert.Equal(HttpStatusCode.Unauthorized, m_sitio.Enviar("POST", "api/login/authenticate", new JObject { { "Username", "admin" }, { "Password", "otra" } }).Estado);
            // An empty user name is a bad request (400) rather than 401, and the reply must hold
            // no token text.
            var vacio = m_sitio.Enviar("POST", "api/login/authenticate", new JObject { { "Username", "" }, { "Password", "admin" } });
            Assert.Equal(HttpStatusCode.BadRequest, vacio.Estado);
            Assert.DoesNotContain("eyJ", vacio.Texto);
        }
    }
}
