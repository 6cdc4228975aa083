/*
 * Checks the licence endpoints. Activation is refused by the licence server, and a user other than
 * the superadministrator is refused before that. validarVersion is called with no credentials; its
 * path carries a Base64 "key|client version" segment. The reply holds the latest released client
 * version, the licence's hours and the change lists from the caller's version up to the released
 * one, with the text fields in Base64.
 */
using System;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRIVINEX.Tests.Seguridad
{
    [Collection("sitio")]
    public class LicenciaTests
    {
        private readonly Sitio m_sitio;
        public LicenciaTests(Sitio sitio) { m_sitio = sitio; }

        [Fact]
        public void ActivarLicencia_ElServidorRechazaYSoloElSuperadministradorPuedePedirla()
        {
            // The licence server refuses the activation: the reply has respuesta 401 and a
            // description containing "rechaz".
            var r = m_sitio.Enviar("PATCH", "api/lic/activar", new JObject { { "SerialAnterior", "" }, { "Serial", "S-1" }, { "swl", "x" } }, m_sitio.Token());
            Assert.Equal(401, (int)r.Json["respuesta"]);
            Assert.Contains("rechaz", (string)r.Json["descripcion"]);

            string usuario = "lic" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The new user is created with only a name and password, so it is not the
            // superadministrator.
            m_sitio.Enviar("POST", "api/seg/usuario", new JObject { { "seg_usuario", new JArray(new JObject { { "usuario", usuario }, { "clave", "c" } }) } }, m_sitio.Token());
            var otro = m_sitio.Enviar("PATCH", "api/lic/activar", new JObject { { "Serial", "S-1" } }, m_sitio.Token(usuario, "c"));
            Assert.Equal("acción permitida solo al superadministrador", (string)otro.Json["descripcion"]);
        }

        [Fact]
        public void ValidarVersion_DetalleDeLaLlaveYCambiosHastaLaLiberada()
        {
            // Two released versions each get one change row, and licence K1 is given 40 hours.
            m_sitio.Sql("insert into act_version (version, versionCliente, liberada, fechaLiberacion) values ('1.2', '1.1.2', 1, '2026-01-01'), ('1.3', '1.1.3', 1, '2026-02-01');"
                + "insert into act_solicitudAcerca (id_version, cambio) select id, concat('cambio ', version) from act_version;"
                + "insert into lic_licencia (llave, horas, fechaVencimiento, soporteActivo) values ('K1', '40', '2027-01-31', 'SI');");
            // The path segment is the Base64 of "key|client version", here K1 at 1.1.2.
            string segmento = Convert.ToBase64String(Encoding.ASCII.GetBytes("K1|1.1.2"));
            var r = m_sitio.Enviar("GET", "api/actualizacion/validarVersion/" + segmento);
            Assert.Equal("1.1.3", (string)r.Json["VersionLiberada"]);
            // The hours are sent Base64-encoded and decode to "40".
            Assert.Equal("40", Encoding.UTF8.GetString(Convert.FromBase64String((string)r.Json["DetalleVersionCliente"]["descripcionHorasDisponibles"])));
            var versiones = (JArray)r.Json["SolicitudesAcercaIDAE"];
            // The list runs from the released version down to the caller's own version, newest
            // first, with both ends included.
            Assert.Equal(new[] { "1.1.3", "1.1.2" }, new[] { (string)versiones[0]["version"], (string)versiones[1]["version"] });
            Assert.Equal("cambio 1.3", Encoding.UTF8.GetString(Convert.FromBase64String((string)versiones[0]["cambio"][0])));
            // a tenth minor release comes after the ninth: from the client's 2.9 up to the released 2.10
            m_sitio.Sql("insert into act_version (version, versionCliente, liberada, fechaLiberacion) values ('2.9', '2.2.9', 1, '2026-03-01'), ('2.10', '2.2.2', 1, '2026-04-01');"
                + "insert into act_solicitudAcerca (id_version, cambio) select id, concat('cambio ', version) from act_version where version like '2.%';");
            // From client 2.2.9 the list holds two entries. Version 2.10, whose client version is
            // 2.2.2, comes first, so the order follows the release number read as numbers and not
            // the client version text.
            var decima = (JArray)m_sitio.Enviar("GET", "api/actualizacion/validarVersion/" + Convert.ToBase64String(Encoding.ASCII.GetBytes("K1|2.2.9"))).Json["SolicitudesAcercaIDAE"];
            Assert.Equal(2, decima.Count);
            Assert.Equal(new[] { "2.2.2", "2.2.9" }, new[] { (string)decima[0]["version"], (string)decima[1]["version"] });

            // A segment without the '|' separator gives respuesta 402.
            var invalido = m_sitio.Enviar("GET", "api/actualizacion/validarVersion/" + Convert.ToBase64String(Encoding.ASCII.GetBytes("sinSeparador")));
            Assert.Equal(402, (int)invalido.Json["respuesta"]);
        }
    }
}
