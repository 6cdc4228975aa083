using System.Data;

namespace capadatos.samm_datos
{
    public class cat_catalogo_bodega : registro
    {
        public cat_catalogo_bodega(int idUsuario) : base("cat_catalogo_bodega", idUsuario) { }
        public cat_catalogo_bodega(int id, int idUsuario) : base("cat_catalogo_bodega", id, idUsuario) { }

        public int a_int_id_catalogo { get { return f_int_valor("id_catalogo"); } set { s_asignar("id_catalogo", value); } }
        public int a_int_id_bodega { get { return f_int_valor("id_bodega"); } set { s_asignar("id_bodega", value); } }
        public string a_str_catalogo_bodega { get { return f_str_valor("catalogo_bodega"); } set { s_asignar("catalogo_bodega", value); } }
        public double a_dbl_existencia { get { return f_dbl_valor("existencia"); } set { s_asignar("existencia", value); } }
        public double a_dbl_costo { get { return f_dbl_valor("costo"); } set { s_asignar("costo", value); } }
        public double a_dbl_existenciaMaxima { get { return f_dbl_valor("existenciaMaxima"); } set { s_asignar("existenciaMaxima", value); } }
        public double a_dbl_existenciaMinima { get { return f_dbl_valor("existenciaMinima"); } set { s_asignar("existenciaMinima", value); } }
        public double a_dbl_disponible { get { return f_dbl_valor("disponible"); } set { s_asignar("disponible", value); } }
        public double a_dbl_enOrdenes { get { return f_dbl_valor("enOrdenes"); } set { s_asignar("enOrdenes", value); } }
        public double a_dbl_reservado { get { return f_dbl_valor("reservado"); } set { s_asignar("reservado", value); } }

        public static DataTable f_dttcat_catalogo_bodegas(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("cat_catalogo_bodega", where, orden, columnas);
        }
    }
}
