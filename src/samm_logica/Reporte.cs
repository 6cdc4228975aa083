using System;
using System.Data;
using capadatos.samm_datos;

namespace samm_logica
{
    /// <summary>The rules of technical reports: the work order's state and the times of the report's rows.</summary>
    public static class Reporte
    {
        /// <summary>Puts the OT in the active state of that code for its document type (Documento.f_int_estadoDocumento); nothing when there is no such state.</summary>
        public static void s_cambiarEstado(int p_int_idOT, string p_str_codigoEstado, int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            var documento = new doc_documento(p_int_idOT, p_int_idUsuario);
            int estado = Documento.f_int_estadoDocumento(p_str_codigoEstado, documento.a_int_id_tipodocumento(), p_str_eid);
            if (estado == 0)
                return;
            string error = new Documento().f_str_cambiarEstadoDocumento(ref documento, estado, p_str_eid, p_str_uid, p_int_idUsuario,
                p_str_eid, p_str_eid, "Reporte técnico", DateTime.Now, false, null);
            if (error != "")
                throw new Exception(error);
        }

        /// <summary>
        /// Writes the times of the grid (id, cantidad = hours, id_catalogoActividad, hasta_h "HH:mm") to its ort_programacion rows, one after
        /// another from p_dat_desde; with p_bol_todosTecnicos the report's rows of the other technicians get the same times. "" when it worked.
        /// </summary>
        public static string f_str_guardarTiempos(ort_programacion p_obj_primera, DataTable p_dtt_grilla, DateTime p_dat_desde, int p_int_idUsuario, string p_str_eid, string p_str_uid, bool p_bol_todosTecnicos)
        {
            if (p_dtt_grilla.Rows.Count == 0)
                return "No hay tiempos para guardar";
            DataTable filas = p_bol_todosTecnicos
                ? tablas.f_dtt_ejecutarParametros("select id from ort_programacion where id_reportetecnico = @p0 order by id", p_obj_primera.a_int_id_reporteTecnico)
                : p_dtt_grilla;
            DateTime desde = p_dat_desde;
            for (int i = 0; i < filas.Rows.Count; i++)
            {
                DataRow tiempo = p_dtt_grilla.Rows[i % p_dtt_grilla.Rows.Count];
                if (i % p_dtt_grilla.Rows.Count == 0)
                    desde = p_dat_desde;
                var programacion = new ort_programacion(Convert.ToInt32(filas.Rows[i]["id"]), p_int_idUsuario)
                {
                    a_int_id_catalogo_actividad = Convert.ToInt32(tiempo["id_catalogoActividad"]),
                    a_dbl_duracion = Convert.ToDouble(tiempo["cantidad"]),
                    a_dat_desde_fh = desde,
                    a_str_hasta_h = tiempo["hasta_h"].ToString(),
                };
                string error = programacion.f_strActualizar();
                if (error != "")
                    return error;
                desde = desde.AddHours(programacion.a_dbl_duracion);
            }
            return "";
        }
    }
}
