using System.Data;

namespace capadatos.samm_datos
{
    /// <summary>A field (attribute) that the documents of a subtype carry.</summary>
    public class doc_subtipoDocumento_atributo : registro
    {
        public doc_subtipoDocumento_atributo(int idUsuario) : base("doc_subtipoDocumento_atributo", idUsuario) { }
        public doc_subtipoDocumento_atributo(int id, int idUsuario) : base("doc_subtipoDocumento_atributo", id, idUsuario) { }

        public int a_int_id_subtipoDocumento { get { return f_int_valor("id_subtipoDocumento"); } set { s_asignar("id_subtipoDocumento", value); } }
        public int a_int_id_atributo { get { return f_int_valor("id_atributo"); } set { s_asignar("id_atributo", value); } }

        public static DataTable f_dttdoc_subtipoDocumento_atributos(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("doc_subtipoDocumento_atributo", where, orden, columnas);
        }
    }
}
