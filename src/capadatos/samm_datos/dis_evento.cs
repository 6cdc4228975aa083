/*
 * Maps a dis_evento row with its event text and a failure id, each read and written by column name
 * through the registro base.
 */
namespace capadatos.samm_datos
{
    public class dis_evento : registro
    {
        public dis_evento(int idUsuario) : base("dis_evento", idUsuario) { }
        public dis_evento(int id, int idUsuario) : base("dis_evento", id, idUsuario) { }
        public string a_str_evento { get { return f_str_valor("evento"); } set { s_asignar("evento", value); } }
        public int a_int_id_falla { get { return f_int_valor("id_falla"); } set { s_asignar("id_falla", value); } }
    }
}
