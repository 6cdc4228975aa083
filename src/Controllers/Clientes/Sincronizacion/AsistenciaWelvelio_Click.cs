/*
 * Turns a five-table DataSet into one nested JSON document and sends it through the base class's
 * string overload of f_enviarInformacion with an Accept-Encoding header. Row i of the second table
 * is combined with row i of the third, fourth and fifth tables. Any other number of tables
 * produces an empty object, so "{}" is sent.
 */
using capadatos.samm_datos;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Data;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Controllers.Clientes.Sincronizacion
{
    public class AsistenciaWelvelio_Click : SistemaIntegrar
    {
        public AsistenciaWelvelio_Click(
            syn_sistemaIntegrar p_obj_sistemaIntegrar
            , int p_int_idUsuario
            , string p_str_eid
            , string p_str_uid
            , string p_str_urlConsumir, int p_int_idObjetoSAMM, string p_str_metodo) : base(p_obj_sistemaIntegrar, p_int_idUsuario, p_str_eid, p_str_uid, p_str_urlConsumir, p_int_idObjetoSAMM, p_str_metodo)
        {
        }


        public override void f_enviarInformacion(DataSet p_dts_datos)
        {
            string s_json = this.f_jtk_armarJSON(p_dts_datos).ToString();
            IDictionary<string, string> headers = new Dictionary<string, string>
            {
               { "Accept-Encoding", "gzip, deflate" }
            };

            this.f_enviarInformacion(s_json, headers);
        }

        private JToken f_jtk_armarJSON(
            DataSet p_dts_datos)
        {
            JObject jobSalida = new JObject();

            // Only exactly five tables build a body; otherwise jobSalida stays the empty JObject
            // created above.
            if (p_dts_datos.Tables.Count==5)//hay 5 tablas nadamas ojooooo
            {

                DataTable dt1 = p_dts_datos.Tables[0];
                DataTable dt2 = p_dts_datos.Tables[1];
                DataTable dt3 = p_dts_datos.Tables[2];
                DataTable dt4 = p_dts_datos.Tables[3];
                DataTable dt5 = p_dts_datos.Tables[4];
                jobSalida = f_job_armarObject(dt1);
                JArray jar = new JArray();

                // The second table drives the loop, so the array has one entry per row of the
                // second table.
                for (int i = 0; i < dt2.Rows.Count; i++)
                {

                    JObject jobDatos = f_job_armarObject(dt2,i);
                    JObject jobTipoTrabajo = f_job_armarObject(dt3, i);
                    JObject jobImgPOS = f_job_armarObject(dt4, i);

                    JObject jobImagenCliente = f_job_armarObject(dt5, i);

                    // Tables four and five are nested inside the third table's object under their
                    // table names; JObject.Add throws if that object already has a property with
                    // one of those names.
                    jobTipoTrabajo.Add(dt4.TableName, jobImgPOS);
                    jobTipoTrabajo.Add(dt5.TableName, jobImagenCliente);


                    jobDatos.Add(dt3.TableName, jobTipoTrabajo);
                    jar.Add(jobDatos);
                }

                // Result shape with tables named A..E: the fields from A plus "B":[{..., "C":{...,
                // "D":{...}, "E":{...}}}].
                jobSalida.Add(dt2.TableName, jar);
            }






            return jobSalida;

        }
    }
}
