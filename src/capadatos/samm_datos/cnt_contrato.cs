/*
 * Maps a cnt_contrato row: its name, a tercero id, and two subtype ids, one plain and one for
 * solicitudes. Each is read and written by column name through the registro base.
 */
namespace capadatos.samm_datos
{
    public class cnt_contrato : registro
    {
        public cnt_contrato(int idUsuario) : base("cnt_contrato", idUsuario) { }
        public cnt_contrato(int id, int idUsuario) : base("cnt_contrato", id, idUsuario) { }

        public string a_str_contrato { get { return f_str_valor("contrato"); } set { s_asignar("contrato", value); } }
        public int a_int_id_tercero { get { return f_int_valor("id_tercero"); } set { s_asignar("id_tercero", value); } }
        public int a_int_id_subtipoDocumento { get { return f_int_valor("id_subtipoDocumento"); } set { s_asignar("id_subtipoDocumento", value); } }
        public int a_int_id_subtipoDocumento_solicitud { get { return f_int_valor("id_subtipoDocumento_solicitud"); } set { s_asignar("id_subtipoDocumento_solicitud", value); } }
    }
}
