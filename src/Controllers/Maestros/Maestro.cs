/*
 * Lists rows of a master table through samcore.Miscelanea and returns the JSON array as text. Both
 * overloads apply one rule: for the tables equipo and sucursal, when the authenticated user
 * resolves to a third party with a positive id, the filter is narrowed to that party. One overload
 * takes the table and filter directly. The other reads them, plus a one-character indenter, from a
 * JSON body.
 */
using System;
using System.Web;
using Newtonsoft.Json.Linq;
using samm_logica;
using capadatos;
using samcore;

namespace Controllers.Maestros
{
    public class Maestro : IMaestro
    {
        public int m_int_idUsuario { get; set; }
        public string m_str_eid { get; set; }
        public string m_str_uid { get; set; }
        public int idTercero { get; set; }

        public Maestro(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
        }

        /// <summary>
        /// Here the Miscelanea is built without the user's identity, unlike in the JSON overload.
        /// </summary>
        public string f_str_listarMaestro(string p_str_tabla, string filtro)
        {
            samcore.Miscelanea m_mis = new samcore.Miscelanea();
            if (p_str_tabla == "equipo" || p_str_tabla == "sucursal")
            {
                int idTercero = samm_logica.Seguridad.f_int_terceroClienteAutenticado(m_int_idUsuario, "01");
                if (idTercero > 0)
                {
                    // Example: filtro "activo=1" with idTercero 7 gives "id_tercero=7 and
                    // activo=1"; an empty filtro gives just "id_tercero=7".
                    filtro = "id_tercero=" + idTercero.ToString() + (filtro == "" ? "" : " and " + filtro);
                }
            }
            return m_mis.f_jar_listarForanea(p_str_tabla, filtro).ToString();

        }
        public string f_str_listarMaestro(string p_str_request)
        {
            // The keys tabla, filtro and identador must all be present; a missing one ends the
            // call with an exception before any query runs.
            JObject request = JObject.Parse(p_str_request);
            samcore.Miscelanea m_mis = new samcore.Miscelanea(m_int_idUsuario, m_str_eid, m_str_uid);
            string table = request["tabla"].ToString();
            string filter = request["filtro"].ToString();
            char indenter;
            // char.TryParse accepts exactly one character, so "-" passes while "" or "--" raise
            // the schema error.
            if (!char.TryParse(request["identador"].ToString(), out indenter))
                throw new ApplicationException("schema|El identador debe ser de un solo caracter");
            if (table == "equipo" || table == "sucursal")
            {
                int idTercero = samm_logica.Seguridad.f_int_terceroClienteAutenticado(m_int_idUsuario, "01");
                if (idTercero > 0)
                {
                    // Same narrowing as the other overload: an empty filter becomes just the
                    // id_tercero condition.
                    filter = "id_tercero=" + idTercero.ToString() + (filter == string.Empty ? string.Empty : " and " + filter);
                }
            }
            return m_mis.f_jar_listarForanea(table, filter, indenter).ToString();


        }
    }

}
