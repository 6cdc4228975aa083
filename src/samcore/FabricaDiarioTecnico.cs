/*
 * Records a technician's field work against work orders and serves it back to the app.
 * FabricaDiarioTecnico binds a DiarioTecnico to a user id, eid and uid. f_str_crearReporteTecnico
 * writes an ort_reporteTecnico and splits its hours into ort_programacion rows per OT, technician
 * and activity, resolving activities and technicians from ids or names. The other methods record
 * spare parts used on an OT, list the user's scheduled rows that still have no report, assemble a
 * report with its schedule, attributes and signatures as JSON, and read the configured report
 * sections. Results and errors come back as text.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using capadatos.samm_datos;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace samcore
{
    /// <summary>The technician's daily report: technical reports (ort_reporteTecnico) and their time rows (ort_programacion).</summary>
    public interface IDiarioTecnico
    {
        string f_str_crearReporteTecnico(ArrayList p_arr_idsOT, ArrayList p_arr_actividades, ArrayList p_arr_tecnicos, DateTime p_dat_desde, double p_dbl_horas,
            string p_str_trabajos, string p_str_recomendaciones, string p_str_compromisos, bool p_bol_1, bool p_bol_2, string p_str_idmob, string p_str_numero,
            string p_str_comentario, string p_str_latitud, string p_str_longitud);
        string f_str_entregarElementos(int p_int_idOT, JArray p_jar_elementos);
        DataTable f_dtt_serviciosCliente();
        string f_job_reporteApp(int p_int_idReporte);
        string f_str_seccionesReporte();
    }

    public static class FabricaDiarioTecnico
    {
        public static IDiarioTecnico f_obj_obtenerDiario(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            return new DiarioTecnico(p_int_idUsuario, p_str_eid, p_str_uid);
        }
    }

    public class DiarioTecnico : IDiarioTecnico
    {
        private readonly int m_int_idUsuario;
        private readonly string m_str_eid;
        private readonly string m_str_uid;

        public DiarioTecnico(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
        }

        /// <summary>
        /// Creates the technical report and, per technician, one ort_programacion row per activity (in the activities' order, the hours
        /// shared evenly and one after another from p_dat_desde). "ok|{idReporte}" when it worked, else the error text.
        /// </summary>
        public string f_str_crearReporteTecnico(ArrayList p_arr_idsOT, ArrayList p_arr_actividades, ArrayList p_arr_tecnicos, DateTime p_dat_desde, double p_dbl_horas,
            string p_str_trabajos, string p_str_recomendaciones, string p_str_compromisos, bool p_bol_1, bool p_bol_2, string p_str_idmob, string p_str_numero,
            string p_str_comentario, string p_str_latitud, string p_str_longitud)
        {
            // Empty OT or activity lists are rejected before anything is written. An empty
            // technician list is allowed and writes no schedule rows.
            if (p_arr_idsOT.Count == 0 || p_arr_actividades.Count == 0)
                return "El reporte necesita una OT y una actividad";
            // Only the first OT is checked, and it becomes the report's OT. The other OTs only
            // receive schedule rows.
            int idOT = Convert.ToInt32(p_arr_idsOT[0]);
            if (tablas.f_dtt_ejecutarParametros("select id from doc_documento where id = @p0", idOT).Rows.Count == 0)
                return "No existe la OT " + idOT;
            var reporte = new ort_reporteTecnico(m_int_idUsuario)
            {
                a_int_id_documento_ot = idOT,
                a_str_trabajos = p_str_trabajos,
                a_str_recomendaciones = p_str_recomendaciones,
                a_str_compromisos = p_str_compromisos,
                a_str_comentario = p_str_comentario,
                a_str_numero = p_str_numero,
                a_str_idmob = p_str_idmob,
                a_str_latitud = p_str_latitud,
                a_str_longitud = p_str_longitud,
                a_dat_desde_fh = p_dat_desde,
                a_dbl_horas = p_dbl_horas,
            };
            string error = reporte.f_strInsertar(m_str_uid, m_str_eid);
            if (error != "")
                return error;
            // The code needs the id assigned by the insert, hence a second write: an id of 57
            // gives "RT-57".
            reporte.a_str_reporteTecnico_codigo = "RT-" + reporte.a_int_id;
            // This error is not returned at once. The check at the top of the activity loop, or
            // the final return, reports it, and in that case no schedule row is written.
            error = reporte.f_strActualizar();
            // The hours are split evenly across activities, not across technicians. 3 hours and 2
            // activities give 1.5 hours each, so from 08:00 the rows run 08:00–09:30 and
            // 09:30–11:00.
            double duracion = p_dbl_horas / p_arr_actividades.Count;
            foreach (object ot in p_arr_idsOT)
                foreach (object tecnico in p_arr_tecnicos)
                {
                    // Each technician on each OT starts again at p_dat_desde, so all of them get
                    // the same time slots.
                    DateTime desde = p_dat_desde;
                    foreach (object actividad in p_arr_actividades)
                    {
                        // This is checked before each insert, so the first failure ends the
                        // method. Rows already inserted stay.
                        if (error != "")
                            return error;
                        // An unknown technician name resolves to 0, and the row is still inserted
                        // with that id.
                        error = new ort_programacion(m_int_idUsuario)
                        {
                            a_int_id_reporteTecnico = reporte.a_int_id,
                            a_int_id_documento_ot = Convert.ToInt32(ot),
                            a_int_id_catalogo_actividad = f_int_idActividad(actividad.ToString()),
                            a_dat_desde_fh = desde,
                            a_dbl_duracion = duracion,
                            a_str_hasta_h = desde.AddHours(duracion).ToString("HH:mm"),
                            a_int_id_tipoProgramacion = (int)ort_programacion.e_int_tipoProgramacion.Trabajo,
                            a_int_id_usuario = f_int_idTecnico(tecnico.ToString()),
                        }.f_strInsertar(m_str_uid, m_str_eid);
                        // The next activity begins where this one ends.
                        desde = desde.AddHours(duracion);
                    }
                }
            // An error from the last insert is only seen here.
            return error == "" ? "ok|" + reporte.a_int_id : error;
        }

        /// <summary>An activity given by its catalogue id or its codigoInventario (0 when it does not exist).</summary>
        private static int f_int_idActividad(string p_str_actividad)
        {
            int id;
            // Any text that parses as an integer is used as the id, without checking that the
            // catalogue row exists.
            if (int.TryParse(p_str_actividad, out id))
                return id;
            // Otherwise the text is looked up as the catalogue's codigoInventario.
            return new ConsultaBD().f_int_buscarValor("codigoInventario", p_str_actividad, "cat_catalogo");
        }

        /// <summary>A technician given by the user id or the user name (0 when it does not exist).</summary>
        private static int f_int_idTecnico(string p_str_tecnico)
        {
            int id;
            if (int.TryParse(p_str_tecnico, out id))
                return id;
            // The text may match the login (usuario) or the display name. When several users
            // match, the lowest id wins.
            DataTable usuario = tablas.f_dtt_ejecutarParametros("select id from seg_usuario where usuario = @p0 or nombre = @p0 order by id", p_str_tecnico);
            return usuario.Rows.Count == 0 ? 0 : Convert.ToInt32(usuario.Rows[0]["id"]);
        }

        /// <summary>Records the spare parts used in the OT [{id (catalogue), cantidad, elemento}] as executed items (doc_itemDocumento). "" when it worked.</summary>
        public string f_str_entregarElementos(int p_int_idOT, JArray p_jar_elementos)
        {
            // Each element is validated and inserted in turn, so an element missing a field stops
            // the loop with the earlier elements already saved.
            foreach (JObject elemento in p_jar_elementos)
            {
                if (elemento["id"] == null || elemento["cantidad"] == null)
                    return "schema|Se requieren los campos id y cantidad en repuestosEjecutados";
                // The casts throw when a JSON value does not convert, and the exception leaves
                // this method. An absent elemento is stored as null.
                tablas.f_lng_ejecutarNoConsulta("insert into doc_itemDocumento (id_documento, id_catalogo, item, cantidadEjecutado, id_usuario_creo) values (@p0, @p1, @p2, @p3, @p4)",
                    p_int_idOT, (int)elemento["id"], (string)elemento["elemento"], (double)elemento["cantidad"], m_int_idUsuario);
            }
            // An empty array records nothing and also returns "".
            return "";
        }

        /// <summary>The user's scheduled services without a report yet: one row per ort_programacion with its work order.</summary>
        public DataTable f_dtt_serviciosCliente()
        {
            // Lists only active rows for this user whose id_reportetecnico is null or 0, soonest
            // first. coalesce hands the app 0 or "" instead of nulls for the work-order fields.
            return tablas.f_dtt_ejecutarParametros("select d.id, coalesce(d.prefijo, '') prefijo, coalesce(d.documento_numero, 0) documento_numero, coalesce(d.id_equipo, 0) id_equipo, "
                + "coalesce(e.equipo, '') equipo, coalesce(d.motivoServicio, '') motivoServicio, coalesce(d.id_estadoTipoDocumento, 0) id_estadoTipoDocumento, p.id id_programacion, "
                + "p.desde_fh, coalesce(p.duracion, 0) duracion, coalesce(p.id_catalogo_actividad, 0) id_catalogo_actividad "
                + "from ort_programacion p join doc_documento d on d.id = p.[id_documento.ot] left join equ_equipo e on e.id = d.id_equipo "
                + "where p.id_usuario = @p0 and coalesce(p.id_reportetecnico, 0) = 0 and p.active = 1 order by p.desde_fh, p.id", m_int_idUsuario);
        }

        /// <summary>The report as the app shows it: {reporte:{…}, programacion:[…], atributos:[…], firmas:[…]}; "" when it does not exist.</summary>
        public string f_job_reporteApp(int p_int_idReporte)
        {
            // select * keeps every report column, so new columns reach the app without changes
            // here.
            DataTable reporte = tablas.f_dtt_ejecutarParametros("select * from ort_reporteTecnico where id = @p0", p_int_idReporte);
            if (reporte.Rows.Count == 0)
                return "";
            // DBNull becomes null so the report row serializes as JSON null. The three lists go
            // through Json.NET's DataTable serialization, one object per row, and become empty
            // arrays when nothing matches.
            var resultado = new JObject
            {
                { "reporte", JObject.FromObject(reporte.Rows[0].Table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => reporte.Rows[0][c] == DBNull.Value ? null : reporte.Rows[0][c])) },
                { "programacion", JArray.Parse(JsonConvert.SerializeObject(tablas.f_dtt_ejecutarParametros("select p.id, p.id_catalogo_actividad id_catalogo_actividad, p.desde_fh, p.duracion, p.hasta_h, p.id_usuario, u.nombre tecnico from ort_programacion p left join seg_usuario u on u.id = p.id_usuario where p.id_reportetecnico = @p0 order by p.id", p_int_idReporte))) },
                { "atributos", JArray.Parse(JsonConvert.SerializeObject(tablas.f_dtt_ejecutarParametros("select id, id_atributo, equipoAtributo, id_opcionAtributo, id_pruebaCheckList from equ_equipoAtributo where id_reporteTecnico = @p0 and id_atributo <> 0 order by id", p_int_idReporte))) },
                { "firmas", JArray.Parse(JsonConvert.SerializeObject(tablas.f_dtt_ejecutarParametros("select id, archivo, origen, formato, fecha from gen_firma where tabla = 'ort_reporteTecnico' and idObjeto = @p0 order by id", p_int_idReporte))) },
            };
            // Serialized in JObject's default indented format.
            return resultado.ToString();
        }

        /// <summary>The sections the mobile technical report shows: the general parameter seccionesReporte of module mobile.</summary>
        public string f_str_seccionesReporte()
        {
            // The parameter is read per eid, so each eid can configure its own sections.
            return Aplicacion.f_str_parametroGeneral("seccionesReporte", "mobile", m_str_eid);
        }
    }
}
