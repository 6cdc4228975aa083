namespace capadatos.samm_datos
{
    /// <summary>A catalogue item of kind repuesto (a row of cat_catalogo; view view_cat_catalogo_repuesto).</summary>
    public class cat_catalogo_repuesto : cat_catalogo
    {
        public cat_catalogo_repuesto(int idUsuario) : base(idUsuario) { }
        public cat_catalogo_repuesto(int id, int idUsuario) : base(id, idUsuario) { }
    }
}
