namespace capadatos.samm_datos
{
    /// <summary>A catalogue item of kind producto (a row of cat_catalogo; view view_cat_catalogo_producto).</summary>
    public class cat_catalogo_producto : cat_catalogo
    {
        public cat_catalogo_producto(int idUsuario) : base(idUsuario) { }
        public cat_catalogo_producto(int id, int idUsuario) : base(id, idUsuario) { }
    }
}
