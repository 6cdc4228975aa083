using System;
using System.Collections;
using System.Data;
using capadatos.samm_datos;

namespace samcore
{
    /// <summary>The technician's daily report: technical reports (ort_reporteTecnico) and their time rows (ort_programacion).</summary>
    public interface IDiarioTecnico
    {
        string f_str_crearReporteTecnico(ArrayList p_arr_idsOT, ArrayList p_arr_actividades, ArrayList p_arr_tecnicos, DateTime p_dat_desde, double p_dbl_horas,
            string p_str_trabajos, string p_str_recomendaciones, string p_str_compromisos, bool p_bol_1, bool p_bol_2, string p_str_idmob, string p_str_numero,
            string p_str_comentario, string p_str_latitud, string p_str_longitud);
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
            if (p_arr_idsOT.Count == 0 || p_arr_actividades.Count == 0)
                return "El reporte necesita una OT y una actividad";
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
            reporte.a_str_reporteTecnico_codigo = "RT-" + reporte.a_int_id;
            error = reporte.f_strActualizar();
            double duracion = p_dbl_horas / p_arr_actividades.Count;
            foreach (object ot in p_arr_idsOT)
                foreach (object tecnico in p_arr_tecnicos)
                {
                    DateTime desde = p_dat_desde;
                    foreach (object actividad in p_arr_actividades)
                    {
                        if (error != "")
                            return error;
                        error = new ort_programacion(m_int_idUsuario)
                        {
                            a_int_id_reporteTecnico = reporte.a_int_id,
                            a_int_id_documento_ot = Convert.ToInt32(ot),
                            a_int_id_catalogo_actividad = f_int_idActividad(actividad.ToString()),
                            a_dat_desde_fh = desde,
                            a_dbl_duracion = duracion,
                            a_int_id_tipoProgramacion = (int)ort_programacion.e_int_tipoProgramacion.Trabajo,
                            a_int_id_usuario = f_int_idTecnico(tecnico.ToString()),
                        }.f_strInsertar(m_str_uid, m_str_eid);
                        desde = desde.AddHours(duracion);
                    }
                }
            return error == "" ? "ok|" + reporte.a_int_id : error;
        }

        /// <summary>An activity given by its catalogue id or its codigoInventario (0 when it does not exist).</summary>
        private static int f_int_idActividad(string p_str_actividad)
        {
            int id;
            if (int.TryParse(p_str_actividad, out id))
                return id;
            DataTable cat = tablas.f_dtt_ejecutarParametros("select id from cat_catalogo where codigoInventario = @p0 order by id", p_str_actividad);
            return cat.Rows.Count == 0 ? 0 : Convert.ToInt32(cat.Rows[0]["id"]);
        }

        /// <summary>A technician given by the user id or the user name (0 when it does not exist).</summary>
        private static int f_int_idTecnico(string p_str_tecnico)
        {
            int id;
            if (int.TryParse(p_str_tecnico, out id))
                return id;
            DataTable usuario = tablas.f_dtt_ejecutarParametros("select id from seg_usuario where usuario = @p0 or nombre = @p0 order by id", p_str_tecnico);
            return usuario.Rows.Count == 0 ? 0 : Convert.ToInt32(usuario.Rows[0]["id"]);
        }
    }
}
