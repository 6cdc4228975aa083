/*
 * Creates and updates cat_atributo rows from JSON and lists the attributes of an equipment
 * catalogue. FabricaAtributo builds a GestionAtributo holding the caller's user id, eid and uid.
 * Creation and updates hand the JSON to GestionRegistro, and updates first locate the row by
 * atributo_codigo.
 */
using capadatos.samm_datos;
using Newtonsoft.Json.Linq;

namespace samcore
{
    /// <summary>Attributes (cat_atributo), known by their atributo_codigo.</summary>
    public partial interface IAtributo
    {
        string f_str_crearAtributo(JObject p_job_atributo, out cat_atributo p_cat_atributo);
        string f_str_actualizarAtributo(JObject p_job_atributo, out cat_atributo p_cat_atributo);
    }

    public static class FabricaAtributo
    {
        public static IAtributo f_obj_obtenerAtributo(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            return new GestionAtributo(p_int_idUsuario, p_str_eid, p_str_uid);
        }
    }

    public partial class GestionAtributo : IAtributo
    {
        private readonly int m_int_idUsuario;
        private readonly string m_str_eid;
        private readonly string m_str_uid;

        public GestionAtributo(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
        }

        public string f_str_crearAtributo(JObject p_job_atributo, out cat_atributo p_cat_atributo)
        {
            // The out row is assigned before inserting, so the caller gets it whatever the result.
            p_cat_atributo = new cat_atributo(m_int_idUsuario);
            return GestionRegistro.f_str_insertar(p_cat_atributo, p_job_atributo, m_str_uid, m_str_eid);
        }

        public string f_str_actualizarAtributo(JObject p_job_atributo, out cat_atributo p_cat_atributo)
        {
            // An id of 0 means no cat_atributo row has that atributo_codigo.
            int id = new ConsultaBD().f_int_buscarValor("atributo_codigo", (string)p_job_atributo["atributo_codigo"], "cat_atributo");
            // Even when nothing is found, the out value is a fresh row rather than null.
            p_cat_atributo = id == 0 ? new cat_atributo(m_int_idUsuario) : new cat_atributo(id, m_int_idUsuario);
            if (id == 0)
                return "noexist|No existe el atributo " + (string)p_job_atributo["atributo_codigo"];
            return GestionRegistro.f_str_actualizar(p_cat_atributo, p_job_atributo);
        }
    }

    public partial interface IAtributo
    {
        JArray f_jar_listarAtributosEquipo(int p_int_idCatalogo);
    }

    public partial class GestionAtributo
    {
        /// <summary>The attributes of an equipment catalogue (its technical sheet), in their order.</summary>
        public JArray f_jar_listarAtributosEquipo(int p_int_idCatalogo)
        {
            // Unlike the equipment checklist in Servicios, variables are included here, along with
            // their valorMinimo and ValorMaximo. Both the link and the attribute must be active.
            return JArray.FromObject(tablas.f_dtt_ejecutarParametros(
                "select a.id, a.atributo, a.atributo_codigo, a.tipo, a.esVariable, a.esObligatorio, a.valorMinimo, a.ValorMaximo, ca.orden "
                + "from cat_catalogo_atributo ca join cat_atributo a on a.id = ca.id_atributo "
                + "where ca.id_catalogo = @p0 and ca.active = 1 and a.active = 1 order by ca.orden, a.id", p_int_idCatalogo));
        }
    }
}
