using System.Data;

namespace capadatos.samm_datos
{
    /// <summary>One state change of a document (its history).</summary>
    public class doc_documento_estadoTipoDocumento : registro
    {
        public doc_documento_estadoTipoDocumento(int idUsuario) : base("doc_documento_estadoTipoDocumento", idUsuario) { }

        public int a_int_id_documento { get { return f_int_valor("id_documento"); } set { s_asignar("id_documento", value); } }
        public int a_int_id_estadoTipoDocumento { get { return f_int_valor("id_estadoTipoDocumento"); } set { s_asignar("id_estadoTipoDocumento", value); } }
        public int a_int_id_motivoestado { get { return f_int_valor("id_motivoestado"); } set { s_asignar("id_motivoestado", value); } }
        public string a_str_mensaje { get { return f_str_valor("mensaje"); } set { s_asignar("mensaje", value); } }
        public System.DateTime a_dat_fecha { get { return f_dat_valor("fecha"); } set { s_asignar("fecha", value); } }

        public static DataTable f_dttdoc_documento_estadoTipoDocumentos(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("doc_documento_estadoTipoDocumento", where, orden, columnas);
        }
    }
}
