/*
 * Each test instance seeds a report flagged as an indicator, whose query takes an @usuario
 * parameter. The tests check that obtenerIndicadores lists "usuario" as that report's only
 * parameter and that ejecutarIndicadores runs the query with the given values. They also check
 * that a missing parameter set or an unknown code is rejected.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRIVINEX.Tests.Reporte
{
    [Collection("sitio")]
    public class IndicadoresTests
    {
        private readonly Sitio m_sitio;
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own code and its own
        /// report row.
        /// </summary>
        private readonly string m_codigo = "IND" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public IndicadoresTests(Sitio sitio)
        {
            m_sitio = sitio;
            m_sitio.Sql($"insert into rep_reporte (reporte, reporte_codigo, consulta, esIndicador) values ('Usuarios', '{m_codigo}', 'select count(*) as total from seg_usuario where usuario = @usuario', 1)");
        }

        [Fact]
        public void ObtenerIndicadores_ListaLosIndicadoresConSusParametros()
        {
            // The request body is an empty string.
            var r = (JArray)m_sitio.Enviar("POST", "api/rep/obtenerIndicadores", "", m_sitio.Token()).Json;
            Assert.Equal("usuario", (string)r.Single(i => (string)i["reporte_codigo"] == m_codigo)["parametros"].Single());
        }

        [Fact]
        public void EjecutarIndicador_CorreLaConsultaConSusParametros()
        {
            string token = m_sitio.Token();
            var r = m_sitio.Enviar("POST", "api/rep/ejecutarIndicadores", new JObject { { "reporte_codigo", m_codigo }, { "parametros", new JObject { { "usuario", "admin" } } } }, token).Json;
            // The count is 1 because exactly one user is named admin.
            Assert.Equal(1, (int)r["datos"][0]["total"]);
            // Without 'parametros' the call gives 400; an unknown code gives 404.
            var falta = m_sitio.Enviar("POST", "api/rep/ejecutarIndicadores", new JObject { { "reporte_codigo", m_codigo } }, token).Json;
            Assert.Equal(400, (int)falta["respuesta"]);
            var no = m_sitio.Enviar("POST", "api/rep/ejecutarIndicadores", new JObject { { "reporte_codigo", "NO" + m_codigo } }, token).Json;
            Assert.Equal(404, (int)no["respuesta"]);
        }
    }
}
