/*
 * Turns the expense catalog for one user context into a JSON string. The user id, eid and uid
 * passed to the constructor go to the catalog factory. Each row of the DataTable it returns
 * becomes an object with gasto, codigoInventario and id, all as strings, and the objects are
 * gathered in an array under "cat_catalogo_gasto".
 */
using capadatos;
using Controllers.Miscelanea;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using samcore;
using System;
using System.Data;

namespace Controllers.Servicio
{
    public class Gasto : IGasto
    {
        public int m_int_idUsuario { get; set; }
        public string m_str_eid { get; set; }
        public string m_str_uid { get; set; }

        public Gasto(int p_int_idUsuario, String p_str_eid, String p_str_uid)
        {
            this.m_int_idUsuario = p_int_idUsuario;
            this.m_str_eid = p_str_eid;
            this.m_str_uid = p_str_uid;
        }

        public string f_str_obtenerCatalogoGasto()
        {
            JArray jArray = new JArray();
            DataTable lt_dttCatalogosGasto = FabricaCatalogo.f_obj_crearcata(m_int_idUsuario, m_str_eid, m_str_uid).f_dtt_obtenerCatalogosGasto();

            // An empty table still yields a valid result, {"cat_catalogo_gasto": []}, rather than
            // an error.
            foreach (DataRow dr in lt_dttCatalogosGasto.Rows)
            {               
                JObject jCatalogoGasto = new JObject();
                // ToString turns a DBNull column value into an empty string, so missing data shows
                // up as "" and never as JSON null.
                jCatalogoGasto.Add("gasto", dr["catalogo.otro"].ToString());
                jCatalogoGasto.Add("codigoInventario", dr["cat_catalogo_otro_codigoInventario"].ToString());
                jCatalogoGasto.Add("id", dr["id"].ToString());

                jArray.Add(jCatalogoGasto);
            }

            JObject jsonCons = new JObject();
            jsonCons.Add("cat_catalogo_gasto", jArray);

            return jsonCons.ToString();
        }
    }
}
