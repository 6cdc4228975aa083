/*
 * Creates and updates third parties and price lists from JSON, keyed by tercero_nit and
 * listaPrecio_codigo. Each method fills the ref record for the caller and looks up the key with
 * ConsultaBD.f_int_buscarValor where it needs to. The column work is left to
 * GestionRegistro.f_str_insertar or f_str_actualizar, and inserts pass the user's uid and eid.
 */
using capadatos.samm_datos;
using Newtonsoft.Json.Linq;

namespace samcore
{
    /// <summary>Third parties (terceros) and price lists of the business layer.</summary>
    public interface Iclientes
    {
        string f_str_agregarTerceros(JObject p_job_tercero, ref ter_tercero p_ter_tercero);
        string f_str_actualizarTerceros(JObject p_job_tercero, ref ter_tercero p_ter_tercero);
        string f_str_agregarListaPrecio(JObject p_job_lista, ref cat_listaPrecio p_cat_lista);
        string f_str_actualizarListaPrecio(JObject p_job_lista, ref cat_listaPrecio p_cat_lista);
    }

    public static class Fabricacliente
    {
        public static Iclientes obtenerCliente(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            return new GestionCliente(p_int_idUsuario, p_str_eid, p_str_uid);
        }
    }

    /// <summary>A tercero is known by its tercero_nit, a price list by its listaPrecio_codigo.</summary>
    public class GestionCliente : Iclientes
    {
        private readonly int m_int_idUsuario;
        private readonly string m_str_eid;
        private readonly string m_str_uid;

        public GestionCliente(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
        }

        public string f_str_agregarTerceros(JObject p_job_tercero, ref ter_tercero p_ter_tercero)
        {
            // Unlike f_str_agregarListaPrecio, no lookup by tercero_nit is done here before the
            // insert.
            p_ter_tercero = new ter_tercero(m_int_idUsuario);
            return GestionRegistro.f_str_insertar(p_ter_tercero, p_job_tercero, m_str_uid, m_str_eid);
        }

        public string f_str_actualizarTerceros(JObject p_job_tercero, ref ter_tercero p_ter_tercero)
        {
            // An id of 0 means no row has that nit. The ref record is still set to a new one, so
            // the caller never gets it back unassigned.
            int id = new ConsultaBD().f_int_buscarValor("tercero_nit", (string)p_job_tercero["tercero_nit"], "ter_tercero");
            p_ter_tercero = id == 0 ? new ter_tercero(m_int_idUsuario) : new ter_tercero(id, m_int_idUsuario);
            if (id == 0)
                return "noexist|No existe el tercero " + (string)p_job_tercero["tercero_nit"];
            return GestionRegistro.f_str_actualizar(p_ter_tercero, p_job_tercero);
        }

        public string f_str_agregarListaPrecio(JObject p_job_lista, ref cat_listaPrecio p_cat_lista)
        {
            p_cat_lista = new cat_listaPrecio(m_int_idUsuario);
            // Any id above 0 for the code stops the insert with "exist|". The ref record was
            // already created, so the caller gets it either way.
            if (new ConsultaBD().f_int_buscarValor("listaPrecio_codigo", (string)p_job_lista["listaPrecio_codigo"], "cat_listaPrecio") > 0)
                return "exist|La lista de precio " + (string)p_job_lista["listaPrecio_codigo"] + " ya existe";
            return GestionRegistro.f_str_insertar(p_cat_lista, p_job_lista, m_str_uid, m_str_eid);
        }

        public string f_str_actualizarListaPrecio(JObject p_job_lista, ref cat_listaPrecio p_cat_lista)
        {
            int id = new ConsultaBD().f_int_buscarValor("listaPrecio_codigo", (string)p_job_lista["listaPrecio_codigo"], "cat_listaPrecio");
            // A found id builds the record for that row, which f_str_actualizar then updates from
            // the JSON. An id of 0 answers "noexist|" with the code.
            p_cat_lista = id == 0 ? new cat_listaPrecio(m_int_idUsuario) : new cat_listaPrecio(id, m_int_idUsuario);
            if (id == 0)
                return "noexist|No existe la lista de precio " + (string)p_job_lista["listaPrecio_codigo"];
            return GestionRegistro.f_str_actualizar(p_cat_lista, p_job_lista);
        }
    }
}
