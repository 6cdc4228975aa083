/*
 * Lists and runs the indicators, report rows whose query text runs with values the client sends.
 * Listing reads the active indicator rows for the eid and derives each one's parameter names from
 * its query with the shared regex. Running one finds the row by its code, binds every name that
 * regex finds from the request's parametros, runs the query on its own connection and returns the
 * rows as JSON. The eid held by Indicador reaches only the listing query.
 */
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using capadatos.samm_datos;
using MySqlConnector;
using Newtonsoft.Json.Linq;

namespace samcore.Utilitario.Reportes
{
    /// <summary>The indicators: the active rep_reporte rows marked esIndicador, whose consulta takes named parameters (@nombre).</summary>
    public static class FabricaReportes
    {
        public static IIndicador f_obj_obtenerReportes(string eid, int idUsuario) { return new Indicador(eid, idUsuario); }
    }

    public interface IIndicador
    {
        /// <summary>The indicators: id, reporte, reporte_codigo, descripcion and the names of their parametros.</summary>
        JArray f_jar_obtenerListadoIndicadores();
        /// <summary>Runs the indicator {"reporte_codigo", "parametros": {nombre: valor}}: {reporte_codigo, reporte, datos: [rows]}.</summary>
        JObject f_jar_ejecutarIndicador(JObject request);
    }

    public class Indicador : IIndicador
    {
        private static readonly Regex m_rgx_parametro = new Regex(@"(?<!@)@(\w+)");
        private readonly string m_str_eid;
        private readonly int m_int_idUsuario;

        public Indicador(string p_str_eid, int p_int_idUsuario)
        {
            m_str_eid = p_str_eid;
            m_int_idUsuario = p_int_idUsuario;
        }

        private static string[] f_arr_parametros(string p_str_consulta)
        {
            // Names come in order of first use, and repeats differing only in case collapse to the
            // first spelling: "@Desde ... @desde ... @hasta" gives [Desde, hasta].
            return m_rgx_parametro.Matches(p_str_consulta).Cast<Match>().Select(m => m.Groups[1].Value).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        }

        public JArray f_jar_obtenerListadoIndicadores()
        {
            var lista = new JArray();
            // consulta is read only to list its parameter names; it is not put in the output.
            foreach (DataRow fila in rep_reporte.f_dttrep_reportes("esIndicador = 1 and active = 1", "reporte", "id, reporte, reporte_codigo, descripcion, consulta", m_str_eid).Rows)
                lista.Add(new JObject {
                    { "id", Convert.ToInt32(fila["id"]) }, { "reporte", fila["reporte"].ToString() }, { "reporte_codigo", fila["reporte_codigo"].ToString() },
                    { "descripcion", fila["descripcion"].ToString() }, { "parametros", new JArray(f_arr_parametros(fila["consulta"].ToString())) } });
            return lista;
        }

        public JObject f_jar_ejecutarIndicador(JObject request)
        {
            string codigo = request["reporte_codigo"]?.ToString();
            if (string.IsNullOrEmpty(codigo))
                throw new Exception("schema|Es obligatorio el campo reporte_codigo");
            // The code must belong to an active indicator; when several rows share it, the first
            // row returned is used.
            DataTable indicador = tablas.f_dtt_ejecutarParametros("select id from rep_reporte where reporte_codigo = @p0 and esIndicador = 1 and active = 1", codigo);
            if (indicador.Rows.Count == 0)
                throw new Exception("noexist|No existe el indicador " + codigo);
            var reporte = new rep_reporte(Convert.ToInt32(indicador.Rows[0][0]));
            // A missing or non-object parametros counts as empty, so then only a query without
            // parameters can run.
            JObject parametros = request["parametros"] as JObject ?? new JObject();
            using (var conexion = tablas.f_con_abrir())
            using (var comando = new MySqlCommand(tablas.f_str_adaptarSQL(reporte.a_str_consulta), conexion))
            {
                foreach (string nombre in f_arr_parametros(reporte.a_str_consulta))
                {
                    // Matched case-insensitively, so "ID" in the request fills @Id.
                    JToken valor = parametros.Properties().FirstOrDefault(p => p.Name.Equals(nombre, StringComparison.OrdinalIgnoreCase))?.Value;
                    if (valor == null)
                        throw new Exception("schema|Falta el parámetro " + nombre + " del indicador " + codigo);
                    // Primitive values are bound as their CLR value, so {"id": 5} binds the Int64
                    // 5; arrays and objects are bound as their JSON text.
                    comando.Parameters.AddWithValue("@" + nombre, (valor as JValue)?.Value ?? valor.ToString());
                }
                var datos = new DataTable();
                using (var lector = comando.ExecuteReader())
                    datos.Load(lector);
                // The return sits inside the usings, so the connection and command are disposed
                // once the rows are loaded; each row becomes an object keyed by column name.
                return new JObject { { "reporte_codigo", reporte.a_str_reporte_codigo }, { "reporte", reporte.a_str_reporte }, { "datos", JArray.FromObject(datos) } };
            }
        }
    }
}
