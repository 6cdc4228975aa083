using System.Data;

namespace capadatos.samm_datos
{
    /// <summary>An asset survey checklist (a branch's list has the code PLA-&lt;tercero_codigo&gt;).</summary>
    public class cat_pruebaCheckList : registro
    {
        public cat_pruebaCheckList(int idUsuario) : base("cat_pruebaCheckList", idUsuario) { }
        public cat_pruebaCheckList(int id, int idUsuario) : base("cat_pruebaCheckList", id, idUsuario) { }

        /// <summary>
        /// The checklist items a work order's report fills: the rows of mob_plantillaListaChequeo for the OT's subtype (or for every
        /// subtype), as id (the attribute), id_lista (the checklist) and esDependiente.
        /// </summary>
        public static DataTable f_dtt_itemsListaALlenar(int p_int_idOT)
        {
            return tablas.f_dtt_ejecutarParametros("select p.id_atributo id, p.id_pruebaCheckList id_lista, p.esDependiente from mob_plantillaListaChequeo p "
                + "join doc_documento d on d.id = @p0 where p.active = 1 and (p.id_subtipoDocumento is null or p.id_subtipoDocumento = d.id_subtipoDocumento) order by p.orden, p.id", p_int_idOT);
        }

        public bool a_bol_activo { get { return f_bol_valor("activo"); } set { s_asignar("activo", value); } }

        public static DataTable f_dttcat_pruebaCheckListes(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("cat_pruebaCheckList", where, orden, columnas);
        }

        /// <summary>The items of the checklist of the branch of a work order: id_lista, id (attribute), seccion_codigo,
        /// id_seccionAtributo, id_familia, familia.</summary>
        public static DataTable f_dtt_itemsListaAllenar_ot(int idOT)
        {
            return tablas.f_dtt_ejecutarParametros("call cat_pruebaCheckList_itemsListaAllenar_ot(@p0)", idOT);
        }

        /// <summary>The items of the checklist of a branch (same columns).</summary>
        public static DataTable f_dtt_itemsListaAllenar_sucursal(int idSucursal)
        {
            return tablas.f_dtt_ejecutarParametros("call cat_pruebaCheckList_itemsListaAllenar_sucursal(@p0)", idSucursal);
        }
    }
}
