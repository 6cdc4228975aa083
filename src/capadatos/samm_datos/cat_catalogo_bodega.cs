using System.Data;

namespace capadatos.samm_datos
{
    /// <summary>The stock of a catalogue item in a warehouse.</summary>
    public class cat_catalogo_bodega : registro
    {
        public cat_catalogo_bodega(int idUsuario) : base("cat_catalogo_bodega", idUsuario) { }
        public cat_catalogo_bodega(int id, int idUsuario) : base("cat_catalogo_bodega", id, idUsuario) { }

        public int a_int_id_catalogo { get { return f_int_valor("id_catalogo"); } set { s_asignar("id_catalogo", value); } }
        public int a_int_id_bodega { get { return f_int_valor("id_bodega"); } set { s_asignar("id_bodega", value); } }
        public string a_str_catalogo_bodega { get { return f_str_valor("catalogo_bodega"); } set { s_asignar("catalogo_bodega", value); } }
        public decimal a_dec_existencia { get { return f_dec_valor("existencia"); } set { s_asignar("existencia", value); } }

        public static DataTable f_dttcat_catalogo_bodegas(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("cat_catalogo_bodega", where, orden, columnas);
        }
    }
}
