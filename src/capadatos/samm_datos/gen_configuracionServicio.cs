/*
 * Maps a service setting that ties a catalogue entry, a third party and a service type, read and
 * written through the base registro. No static query is offered, so rows are loaded one at a time
 * by id.
 */
namespace capadatos.samm_datos
{
    public class gen_configuracionServicio : registro
    {
        public gen_configuracionServicio(int idUsuario) : base("gen_configuracionServicio", idUsuario) { }
        public gen_configuracionServicio(int id, int idUsuario) : base("gen_configuracionServicio", id, idUsuario) { }

        public int a_int_id_catalogo { get { return f_int_valor("id_catalogo"); } set { s_asignar("id_catalogo", value); } }
        public int a_int_id_tercero { get { return f_int_valor("id_tercero"); } set { s_asignar("id_tercero", value); } }
        public int a_int_id_tipoServicio { get { return f_int_valor("id_tipoServicio"); } set { s_asignar("id_tipoServicio", value); } }
    }
}
