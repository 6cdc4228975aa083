/*
 * Creates an expense document with its lines from JSON. The subtype and priority codes are
 * resolved to ids, and the header is inserted through the inherited f_strInsertar. Then one
 * gas_detalleGasto row is written per line under the new id. Every result is text that starts with
 * ok| or error|.
 */
using System;
using System.Data;
using Newtonsoft.Json.Linq;

namespace capadatos.samm_datos
{
    /// <summary>The documents of kind gasto (view doc_documento_gasto of doc_documento).</summary>
    public class doc_documento_gasto : doc_documento
    {
        public doc_documento_gasto(int idUsuario) : base("doc_documento_gasto", idUsuario) { }
        public doc_documento_gasto(int id, int idUsuario) : base("doc_documento_gasto", id, idUsuario) { }

        public string a_str_documento_gasto { get { return f_str_valor("documento"); } set { s_asignar("documento", value); } }
        public DateTime a_dat_fecha_ff { get { return f_dat_valor("fecha_ff"); } set { s_asignar("fecha_ff", value); } }
        public int a_int_id_moneda { get { return f_int_valor("id_moneda"); } set { s_asignar("id_moneda", value); } }
        public int a_int_id_usuario_solicitante { get { return f_int_valor("id_usuario_solicitante"); } set { s_asignar("id_usuario_solicitante", value); } }
        public string a_str_concepto { get { return f_str_valor("concepto"); } set { s_asignar("concepto", value); } }

        /// <summary>
        /// Creates the expense document from its JSON (id_prefijoDocumento is the subtype's code, id_prioridadDocumento the priority's
        /// code) and its lines gas_detalleGasto [{id|id_catalogo, cantidad, valor, descripcion}]. "ok|{id}" when it worked, else "error|…".
        /// </summary>
        public static string f_str_crearGasto(JObject p_job_gasto, string p_str_eid, string p_str_uid, int p_int_idUsuario, int p_int_idDocumentoOrigen)
        {
            string codigoSubtipo = (string)p_job_gasto["id_prefijoDocumento"];
            // The subtype row supplies its id, its prefijo (copied onto the document) and its
            // id_tipoDocumento, which narrows the priority lookup below.
            DataTable subtipo = tablas.f_dtt_ejecutarParametros("select id, prefijo, id_tipoDocumento from doc_subtipoDocumento where subtipoDocumento_codigo = @p0", codigoSubtipo);
            if (subtipo.Rows.Count == 0)
                return "error|No existe el subtipo de documento " + codigoSubtipo;
            int idSubtipo = Convert.ToInt32(subtipo.Rows[0]["id"]);
            string codigoPrioridad = (string)p_job_gasto["id_prioridadDocumento"];
            // A priority code only matches within the subtype's tipoDocumento, so the same code
            // stored under another type still yields the error below.
            DataTable prioridad = tablas.f_dtt_ejecutarParametros("select id from doc_prioridadDocumento where prioridadDocumento_codigo = @p0 and id_tipoDocumento = @p1",
                codigoPrioridad, subtipo.Rows[0]["id_tipoDocumento"]);
            if (prioridad.Rows.Count == 0)
                return "error|No existe la prioridad " + codigoPrioridad;
            // The DateTime and int casts throw when their key is missing. This happens before the
            // try, so such an exception leaves the method instead of becoming an error| result.
            var gasto = new doc_documento_gasto(p_int_idUsuario)
            {
                a_int_id_subtipoDocumento = idSubtipo,
                a_str_prefijo = subtipo.Rows[0]["prefijo"].ToString(),
                a_str_documento_gasto = (string)p_job_gasto["documento_gasto"],
                a_dat_fecha_ff = (DateTime)p_job_gasto["fecha_ff"],
                a_dat_fecha_fh = (DateTime)p_job_gasto["fecha_fh"],
                a_int_id_prioridadDocumento = Convert.ToInt32(prioridad.Rows[0]["id"]),
                a_int_id_moneda = (int)p_job_gasto["id_moneda"],
                a_int_id_usuario_solicitante = (int)p_job_gasto["id_usuario_solicitante"],
                a_str_concepto = (string)p_job_gasto["concepto"],
            };
            // An empty string means the insert worked; the lines and the result below then use
            // gasto.a_int_id as the document's id.
            string error = gasto.f_strInsertar(p_str_uid, p_str_eid);
            if (error != "")
                return "error|" + error;
            try
            {
                // Each line has defaults: id_catalogo falls back to id, cantidad to 1, valor to 0,
                // and descripcion to detalleGasto. For example, {"id":7,"valor":12.5} stores
                // catalogue 7, quantity 1, value 12.5 and a null text. A missing gas_detalleGasto
                // makes the loop throw, and the catch turns that into an error.
                foreach (JObject detalle in (JArray)p_job_gasto["gas_detalleGasto"])
                    tablas.f_lng_ejecutarNoConsulta("insert into gas_detalleGasto (id_documento, id_catalogo, cantidad, valor, detalleGasto, id_usuario_creo) values (@p0, @p1, @p2, @p3, @p4, @p5)",
                        gasto.a_int_id, (int?)(detalle["id_catalogo"] ?? detalle["id"]), (double?)detalle["cantidad"] ?? 1, (double?)detalle["valor"] ?? 0,
                        (string)(detalle["descripcion"] ?? detalle["detalleGasto"]), p_int_idUsuario);
            }
            catch (Exception ex)
            {
                // By now the document, and any lines written before the failing one, are already
                // stored and nothing here deletes them, so an error| from this point does not mean
                // nothing was saved.
                return "error|" + ex.Message;
            }
            return "ok|" + gasto.a_int_id;
        }
    }
}
