/*
 * Maps the link between a document subtype and an attribute, and finds which of those attributes
 * an attribute option brings into work orders.
 */
using System.Data;

namespace capadatos.samm_datos
{
    /// <summary>A field (attribute) that the documents of a subtype carry.</summary>
    public class doc_subtipoDocumento_atributo : registro
    {
        public doc_subtipoDocumento_atributo(int idUsuario) : base("doc_subtipoDocumento_atributo", idUsuario) { }
        public doc_subtipoDocumento_atributo(int id, int idUsuario) : base("doc_subtipoDocumento_atributo", id, idUsuario) { }

        public int a_int_id_subtipoDocumento { get { return f_int_valor("id_subtipoDocumento"); } set { s_asignar("id_subtipoDocumento", value); } }
        public int a_int_id_atributo { get { return f_int_valor("id_atributo"); } set { s_asignar("id_atributo", value); } }

        /// <summary>
        /// The attributes of the work-order subtypes (tipoDocumento 2) that the option of that code makes show
        /// (cat_atributo_opcionAtributo), for an equipment that exists.
        /// </summary>
        public static DataTable f_dtt_atributosSubtipoDoc(int idEquipo, string codOpcionAtributo)
        {
            // The equipment id only gates the result: with no equ_equipo row of that id the table
            // is empty, and otherwise the rows do not depend on which equipment it is. Both the
            // subtype link and the option link must have active = 1. Rows come grouped by subtype
            // id, then by the link's orden. An attribute tied to the option through several rows
            // still appears once per subtype, since the in test does not multiply rows.
            return tablas.f_dtt_ejecutarParametros(
                "select sa.id, sa.id_subtipoDocumento, s.subtipoDocumento, a.id id_atributo, a.atributo, a.atributo_codigo, sa.obligatorio "
                + "from doc_subtipoDocumento_atributo sa join cat_atributo a on a.id = sa.id_atributo "
                + "join doc_subtipoDocumento s on s.id = sa.id_subtipoDocumento and s.id_tipoDocumento = 2 "
                + "where sa.active = 1 and exists (select 1 from equ_equipo e where e.id = @p0) and sa.id_atributo in (select ao.id_atributo "
                + "from cat_atributo_opcionAtributo ao join equ_opcionAtributo o on o.id = ao.id_opcionAtributo where ao.active = 1 and o.opcionAtributo_codigo = @p1) "
                + "order by s.id, sa.orden",
                idEquipo, codOpcionAtributo);
        }
    }
}
