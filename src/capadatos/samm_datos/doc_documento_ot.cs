using System.Data;

namespace capadatos.samm_datos
{
    public class doc_documento_ot : registro
    {
        public doc_documento_ot(int idUsuario) : base("doc_documento_ot", idUsuario) { }
        public doc_documento_ot(int id, int idUsuario) : base("doc_documento_ot", id, idUsuario) { }

        public int a_int_id_contrato { get { return f_int_valor("id_contrato"); } set { s_asignar("id_contrato", value); } }

        public static DataTable f_dttdoc_documento_otes(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("doc_documento_ot", where, orden, columnas);
        }
    }
}
