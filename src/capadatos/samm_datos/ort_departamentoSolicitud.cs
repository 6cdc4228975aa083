using System;
using System.Data;

namespace capadatos.samm_datos
{
    public class ort_departamentoSolicitud : registro
    {
        public ort_departamentoSolicitud(int idUsuario) : base("ort_departamentoSolicitud", idUsuario) { }
        public ort_departamentoSolicitud(int id, int idUsuario) : base("ort_departamentoSolicitud", id, idUsuario) { }

        public string a_str_departamentoSolicitud { get { return f_str_valor("departamentoSolicitud"); } set { s_asignar("departamentoSolicitud", value); } }
        public string a_str_departamentoSolicitud_codigo { get { return f_str_valor("departamentoSolicitud_codigo"); } set { s_asignar("departamentoSolicitud_codigo", value); } }

        public static DataTable f_dttort_departamentoSolicitudes(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("ort_departamentoSolicitud", where, orden, columnas);
        }
    }
}
