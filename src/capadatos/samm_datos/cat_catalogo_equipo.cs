using System.Data;

namespace capadatos.samm_datos
{
    /// <summary>A catalogue item of kind equipo (a row of cat_catalogo; view view_cat_catalogo_equipo).</summary>
    public class cat_catalogo_equipo : cat_catalogo
    {
        public cat_catalogo_equipo(int idUsuario) : base(idUsuario) { }
        public cat_catalogo_equipo(int id, int idUsuario) : base(id, idUsuario) { }

        public static DataTable f_dttcat_catalogo_equipos(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("cat_catalogo_equipo", where, orden, columnas);
        }
    }
}
