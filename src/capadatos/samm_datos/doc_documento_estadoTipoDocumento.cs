using System;
using System.Data;

namespace capadatos.samm_datos
{
    public class doc_documento_estadoTipoDocumento : registro
    {
        public doc_documento_estadoTipoDocumento(int idUsuario) : base("doc_documento_estadoTipoDocumento", idUsuario) { }
        public doc_documento_estadoTipoDocumento(int id, int idUsuario) : base("doc_documento_estadoTipoDocumento", id, idUsuario) { }

        public int a_int_id_documento { get { return f_int_valor("id_documento"); } set { s_asignar("id_documento", value); } }
        public int a_int_id_estadoTipoDocumento { get { return f_int_valor("id_estadoTipoDocumento"); } set { s_asignar("id_estadoTipoDocumento", value); } }
        public string a_str_notas { get { return f_str_valor("notas"); } set { s_asignar("notas", value); } }
        public DateTime a_dat_fecha_creo { get { return f_dat_valor("fecha_creo"); } set { s_asignar("fecha_creo", value); } }

        public static DataTable f_dttdoc_documento_estadoTipoDocumentos(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("doc_documento_estadoTipoDocumento", where, orden, columnas);
        }
    }
}
