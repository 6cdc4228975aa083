/*
 * Binds registro to gen_tipoServicio with typed name, code, tieneGarantia and diasGarantia
 * columns; unset or null values read as null, false and 0. Unlike its neighbours, it offers no
 * static query of the table.
 */
namespace capadatos.samm_datos
{
    public class gen_tipoServicio : registro
    {
        public gen_tipoServicio(int idUsuario) : base("gen_tipoServicio", idUsuario) { }
        public gen_tipoServicio(int id, int idUsuario) : base("gen_tipoServicio", id, idUsuario) { }

        public string a_str_tipoServicio { get { return f_str_valor("tipoServicio"); } set { s_asignar("tipoServicio", value); } }
        public string a_str_tipoServicio_codigo { get { return f_str_valor("tipoServicio_codigo"); } set { s_asignar("tipoServicio_codigo", value); } }
        public bool a_bol_tieneGarantia { get { return f_bol_valor("tieneGarantia"); } set { s_asignar("tieneGarantia", value); } }
        public int a_int_diasGarantia { get { return f_int_valor("diasGarantia"); } set { s_asignar("diasGarantia", value); } }
    }
}
