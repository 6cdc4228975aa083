namespace capadatos.samm_datos
{
    /// <summary>The stock of a catalogue item in a warehouse.</summary>
    public class cat_catalogo_bodega : registro
    {
        public cat_catalogo_bodega(int idUsuario) : base("cat_catalogo_bodega", idUsuario) { }
        public cat_catalogo_bodega(int id, int idUsuario) : base("cat_catalogo_bodega", id, idUsuario) { }

        public int a_int_id_catalogo { get { return f_int_valor("id_catalogo"); } set { s_asignar("id_catalogo", value); } }
    }
}
