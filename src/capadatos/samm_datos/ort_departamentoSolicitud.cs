/*
 * Binds registro to ort_departamentoSolicitud: a new row or one loaded by id, plus a static query
 * of the table through tablas.f_dtt_consultar.
 */
using System.Data;

namespace capadatos.samm_datos
{
    public class ort_departamentoSolicitud : registro
    {
        public ort_departamentoSolicitud(int idUsuario) : base("ort_departamentoSolicitud", idUsuario) { }
        public ort_departamentoSolicitud(int id, int idUsuario) : base("ort_departamentoSolicitud", id, idUsuario) { }

        public static DataTable f_dttort_departamentoSolicitudes(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("ort_departamentoSolicitud", where, orden, columnas);
        }
    }
}
