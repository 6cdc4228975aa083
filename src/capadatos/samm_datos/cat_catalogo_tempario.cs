namespace capadatos.samm_datos
{
    /// <summary>A catalogue item of kind tempario (a row of cat_catalogo; view view_cat_catalogo_tempario).</summary>
    public class cat_catalogo_tempario : cat_catalogo
    {
        public cat_catalogo_tempario(int idUsuario) : base(idUsuario) { }
        public cat_catalogo_tempario(int id, int idUsuario) : base(id, idUsuario) { }
    }
}
