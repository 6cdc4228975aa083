/*
 * Reads and writes branch (sucursal) records for the web API. f_str_obtenerSucursales lists every
 * branch as a JSON array. The two write methods take a request whose "ter_sucursal" array holds
 * one object per branch, keyed by sucursal_codigo, and pass each item to the Isucursal returned by
 * Fabricasucursal. They return one result object per item, built by MiscelaneaWS.
 */
using System;
using System.Web.Http;
using samcore;
using capadatos;
using capadatos.samm_datos;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Data;
using Microsoft.Win32;
using Controllers.Miscelanea;
using System.Web;
using samm_logica;

namespace Controllers.Maestros
{
    public class Sucursales : Isucursal
    {
        #region Atributos
        /// <summary>
        /// Used only to check whether a branch code already exists.
        /// </summary>
        protected ConsultaBD a_consultaBD = new ConsultaBD();
        public int m_int_idUsuario { get; set; }
        public string m_str_eid { get; set; }
        public string m_str_uid { get; set; }
        #endregion Atributos
        public Sucursales(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            this.m_int_idUsuario = p_int_idUsuario;
            this.m_str_eid = p_str_eid;
            this.m_str_uid = p_str_uid;
        }
        public Sucursales() { }
        /// <summary>
        /// Obtener lista de sucursales
        /// </summary>
        /// <returns></returns>
        public string f_str_obtenerSucursales()
        {
            JArray l_jar_sucursales = new JArray();
                        
            foreach (DataRow l_dtr_item in ter_sucursal.f_dttter_sucursales("", "", "id,sucursal, sucursal_codigo, direccion, ter_tercero_tercero_nombreCorto", this.m_str_eid).Rows)
            {
                JObject l_jso_item = new JObject();
                l_jso_item.Add("id", int.Parse(l_dtr_item["id"].ToString()));
                // The display name appends the owner's short name in brackets, so "Centro" owned
                // by "Dist" becomes "Centro[Dist]"; id is parsed into a number.
                l_jso_item.Add("sucursal", l_dtr_item["sucursal"].ToString() + "[" + l_dtr_item["ter_tercero_tercero_nombreCorto"].ToString() + "]");
                l_jso_item.Add("sucursal_codigo", l_dtr_item["sucursal_codigo"].ToString());
                l_jso_item.Add("direccion", l_dtr_item["direccion"].ToString());
                l_jar_sucursales.Add(l_jso_item);
            }
            return l_jar_sucursales.ToString();
        }

        /// <summary>
        /// Inserts or updates each branch, depending on whether its code already exists.
        /// </summary>
        public string f_str_agregarSucursal(string p_str_request)
        {
            string l_str_respuesta = "";
            string l_str_idSucursal = "sucursal_codigo";

            IMiscelaneaWS l_miscelaneaWS = new MiscelaneaWS(this.m_int_idUsuario, this.m_str_eid, this.m_str_uid);
            JObject l_jso_request = JObject.Parse(p_str_request);
            JArray l_jar_sucursales = new JArray();
            // One record reference is reused across items and passed by ref, so each item's id is
            // whatever the insert or update left in it.
            ter_sucursal l_ter_sucursal = default(ter_sucursal);
            // The request must contain a "ter_sucursal" array; without it SelectToken returns null
            // and the ToString call throws.
            foreach (JObject l_jso_item in JArray.Parse(l_jso_request.SelectToken("ter_sucursal").ToString()))
            {
                int l_int_idRegistro = 0;
                string l_str_sucursal = null;
                // A missing or empty sucursal_codigo gives that item a "schema|" response, and the
                // remaining items are still processed.
                if (l_jso_item.SelectToken(l_str_idSucursal) != null && l_jso_item.SelectToken(l_str_idSucursal).ToString() != "")
                {
                    l_str_sucursal = l_jso_item.SelectToken(l_str_idSucursal).ToString() == null ? null : l_jso_item.SelectToken(l_str_idSucursal).ToString();

                    samcore.Isucursal l_sucursal = Fabricasucursal.obtenerSucursal(this.m_int_idUsuario, this.m_str_eid);

                    // Single quotes in the code are doubled before it goes into the filter; no
                    // existing row means insert, otherwise update.
                    if (a_consultaBD.f_dtt_datosXtabla("ter_sucursal",
                        "sucursal_codigo = '" + l_jso_item.SelectToken(l_str_idSucursal).ToString().Replace("'", "''") + "'", "id", this.m_str_eid).Rows.Count == 0)
                    {
                        l_str_respuesta = l_sucursal.f_str_agregarSucursal(l_jso_item, ref l_ter_sucursal);
                    }
                    else
                    {
                        l_str_respuesta = l_sucursal.f_str_actualizarSucursal(l_jso_item, ref l_ter_sucursal);
                    }

                    // An empty answer, or one starting with "ok|" in any letter case, becomes
                    // "ok|" plus the branch name; any other text is kept as the item's result.
                    if (l_str_respuesta.ToLower().StartsWith("ok|") || l_str_respuesta == "")
                    {
                        l_str_respuesta = "ok|" + l_ter_sucursal.a_str_sucursal;
                    }

                    l_int_idRegistro = l_ter_sucursal.a_int_id;
                }
                else
                {
                    l_str_respuesta = "schema|El campo " + l_str_idSucursal + " es obligatorio";
                }

                // Each item adds one result with its code, response text and record id; the id
                // stays 0 for items without a code.
                l_jar_sucursales.Add(l_miscelaneaWS.f_job_armarRespuesta(l_str_sucursal, l_str_respuesta, l_int_idRegistro));
            }

            return l_jar_sucursales.ToString();
        }


        /// <summary>
        /// Always updates and never inserts, whether or not the code exists.
        /// </summary>
        public string f_str_actualizarSucursal(string p_str_request)
        {
            string l_str_respuesta = "";
            string l_str_idSucursal = "sucursal_codigo";

            IMiscelaneaWS l_miscelaneaWS = new MiscelaneaWS(this.m_int_idUsuario, this.m_str_eid, this.m_str_uid);
            JObject l_jso_request = JObject.Parse(p_str_request);
            JArray l_jar_sucursales = new JArray();
            ter_sucursal l_ter_sucursal = default(ter_sucursal);

            foreach (JObject l_jso_item in JArray.Parse(l_jso_request.SelectToken("ter_sucursal").ToString()))
            {
                int l_int_idRegistro = 0;
                string l_str_sucursal = null;
                if (l_jso_item.SelectToken(l_str_idSucursal) != null && l_jso_item.SelectToken(l_str_idSucursal).ToString() != "")
                {
                    l_str_sucursal = l_jso_item.SelectToken(l_str_idSucursal).ToString() == null ? null : l_jso_item.SelectToken(l_str_idSucursal).ToString();

                    samcore.Isucursal l_sucursal = Fabricasucursal.obtenerSucursal(this.m_int_idUsuario, this.m_str_eid);


                    l_str_respuesta = l_sucursal.f_str_actualizarSucursal(l_jso_item, ref l_ter_sucursal);

                    // Only an empty answer is rewritten here; an "ok|..." answer is kept exactly
                    // as returned, unlike the add path.
                    if (l_str_respuesta == "")
                    {
                        l_str_respuesta = "ok|" + l_ter_sucursal.a_str_sucursal;
                    }

                    l_int_idRegistro = l_ter_sucursal.a_int_id;
                }
                else
                {
                    l_str_respuesta = "schema|El campo " + l_str_idSucursal + " es obligatorio";
                }

                l_jar_sucursales.Add(l_miscelaneaWS.f_job_armarRespuesta(l_str_sucursal, l_str_respuesta, l_int_idRegistro));
            }

            return l_jar_sucursales.ToString();
        }
    }
}
