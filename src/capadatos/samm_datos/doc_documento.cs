using System;
using System.Data;

namespace capadatos.samm_datos
{
    public class doc_documento : registro
    {
        public doc_documento(int idUsuario) : base("doc_documento", idUsuario) { }
        public doc_documento(int id, int idUsuario) : base("doc_documento", id, idUsuario) { }

        public string a_str_documento_codigo { get { return f_str_valor("documento_codigo"); } set { s_asignar("documento_codigo", value); } }
        public string a_str_prefijo { get { return f_str_valor("prefijo"); } set { s_asignar("prefijo", value); } }
        public int a_int_documento_numero { get { return f_int_valor("documento_numero"); } set { s_asignar("documento_numero", value); } }
        public DateTime a_dat_fecha_fh { get { return f_dat_valor("fecha_fh"); } set { s_asignar("fecha_fh", value); } }
        public int a_int_id_subtipoDocumento { get { return f_int_valor("id_subtipoDocumento"); } set { s_asignar("id_subtipoDocumento", value); } }
        public int a_int_id_estadoTipoDocumento { get { return f_int_valor("id_estadoTipoDocumento"); } set { s_asignar("id_estadoTipoDocumento", value); } }
        public int a_int_id_prioridadDocumento { get { return f_int_valor("id_prioridadDocumento"); } set { s_asignar("id_prioridadDocumento", value); } }
        public int a_int_id_tercero_cliente { get { return f_int_valor("id_tercero_cliente"); } set { s_asignar("id_tercero_cliente", value); } }
        public int a_int_id_sucursal { get { return f_int_valor("id_sucursal"); } set { s_asignar("id_sucursal", value); } }
        public int a_int_id_equipo { get { return f_int_valor("id_equipo"); } set { s_asignar("id_equipo", value); } }
        public string a_str_telefono { get { return f_str_valor("telefono"); } set { s_asignar("telefono", value); } }
        public string a_str_direccion { get { return f_str_valor("direccion"); } set { s_asignar("direccion", value); } }

        public static DataTable f_dttdoc_documentos(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("doc_documento", where, orden, columnas);
        }
    }
}
