/*
 * Creates or updates attribute records in bulk from a JSON request and returns a JSON array with
 * one result object per entry. The user id, eid and uid given to the constructor are passed on to
 * the attribute factory, the database lookup and the response helper, so all work runs under that
 * context. Each cat_atributo entry is keyed by its atributo_codigo: a code not yet stored leads to
 * a creation, an existing one to an update.
 */
using Newtonsoft.Json.Linq;
using samcore;
using System;
using System.Web;
using capadatos;
using Controllers.Miscelanea;

namespace Controllers.Maestros
{
    public class Atributo : IAtributo
    {
        public int m_int_idUsuario { get; set; }
        public string m_str_eid { get; set; }
        public string m_str_uid { get; set; }
        /// <summary>
        /// Lookup object used to test whether a code already exists before choosing between create
        /// and update.
        /// </summary>
        protected ConsultaBD a_consultaBD = new ConsultaBD();

        public Atributo(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            this.m_int_idUsuario = p_int_idUsuario;
            this.m_str_eid = p_str_eid;
            this.m_str_uid = p_str_uid;
        }

        /// <summary>
        /// Crea o edita un atributo
        /// </summary>
        /// <param name="p_str_request">El cogigo de atributo es identificador unico para la creacion y edición</param>
        public string f_str_crearAtributo(string p_str_request)
        {
            string strRespuesta = "";
            string aJsonFinalAux;
            string campoUnico = "atributo_codigo";
            IMiscelaneaWS objMiscelanea = new MiscelaneaWS(m_int_idUsuario, m_str_eid, m_str_uid);
            JObject peticionJson = JObject.Parse(p_str_request);
            JArray aJsonFinal = new JArray();
            capadatos.samm_datos.cat_atributo oObjData;
            int intIdGuardado;

            // The request must be a JSON object holding a cat_atributo array; each element is
            // handled on its own.
            foreach (JObject jsonHijo in JArray.Parse(peticionJson.SelectToken("cat_atributo").ToString()))
            {
                // Both values are reset per entry so an id or code from the previous entry never
                // reaches this entry's response.
                intIdGuardado = 0;
                aJsonFinalAux = null;
                if (jsonHijo.SelectToken(campoUnico) != null && jsonHijo.SelectToken(campoUnico).ToString() != "")
                {
                    aJsonFinalAux = jsonHijo.SelectToken(campoUnico) == null ? null : jsonHijo.SelectToken(campoUnico).ToString();
                    samcore.IAtributo oObjeto = FabricaAtributo.f_obj_obtenerAtributo(m_int_idUsuario, m_str_eid, m_str_uid);

                    // Single quotes in the code are doubled before it goes inside the SQL literal,
                    // so A'B becomes atributo_codigo = 'A''B'. Zero matching rows means create,
                    // any match means update.
                    if (a_consultaBD.f_dtt_datosXtabla("cat_atributo", campoUnico + " = '" + jsonHijo.SelectToken(campoUnico).ToString().Replace("'", "''") + "'", "id", m_str_eid).Rows.Count == 0)
                        strRespuesta = oObjeto.f_str_crearAtributo(jsonHijo, out oObjData);
                    else
                        strRespuesta = oObjeto.f_str_actualizarAtributo(jsonHijo, out oObjData);

                    // A reply that starts with ok| (any case) or is empty becomes ok| plus the
                    // stored attribute name; other replies pass through unchanged.
                    if (strRespuesta.ToLower().StartsWith("ok|") || strRespuesta == "")
                        strRespuesta = "ok|" + oObjData.a_str_atributo;
                    intIdGuardado = oObjData.a_int_id;
                }
                else
                    strRespuesta = "schema|El campo " + campoUnico + " es obligatorio";

                // Every entry adds one response object; an entry with a missing or empty code gets
                // a null code, id 0 and the schema| message.
                aJsonFinal.Add(objMiscelanea.f_job_armarRespuesta(aJsonFinalAux, strRespuesta, intIdGuardado));
            }
            return aJsonFinal.ToString();
        }
    }
}
