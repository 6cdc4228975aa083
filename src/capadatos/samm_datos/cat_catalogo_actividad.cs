namespace capadatos.samm_datos
{
    /// <summary>A catalogue item of kind actividad (a row of cat_catalogo; view view_cat_catalogo_actividad).</summary>
    public class cat_catalogo_actividad : cat_catalogo
    {
        public cat_catalogo_actividad(int idUsuario) : base(idUsuario) { }
        public cat_catalogo_actividad(int id, int idUsuario) : base(id, idUsuario) { }

        public string a_str_catalogo_actividad { get { return f_str_valor("catalogo"); } set { s_asignar("catalogo", value); } }
    }
}
