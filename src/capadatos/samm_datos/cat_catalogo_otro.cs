namespace capadatos.samm_datos
{
    /// <summary>A catalogue item of kind otro (a row of cat_catalogo; view view_cat_catalogo_otro).</summary>
    public class cat_catalogo_otro : cat_catalogo
    {
        public cat_catalogo_otro(int idUsuario) : base(idUsuario) { }
        public cat_catalogo_otro(int id, int idUsuario) : base(id, idUsuario) { }
    }
}
