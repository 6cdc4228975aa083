/*
 * Builds a JSON array of the families whose id_familia is 0, each with its id, name and main image
 * as base64. The family rows come from the data layer for the current eid, and an Archivo helper
 * built with the same user context supplies each image.
 */
using capadatos;
using Newtonsoft.Json.Linq;
using samcore;
using System.Data;
using System.Web;
using System.Web.Configuration;

namespace Controllers.Maestros
{
    public class Familia : IFamilia
    {
        public int m_int_idUsuario { get; set; }
        public string m_str_eid { get; set; }
        public string m_str_uid { get; set; }
        protected ConsultaBD a_consultaBD = new ConsultaBD();

        public Familia(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            this.m_int_idUsuario = p_int_idUsuario;
            this.m_str_eid = p_str_eid;
            this.m_str_uid = p_str_uid;
        }

        public string f_str_obtenerFamilias()
        {
            JArray aJsonFinal = new JArray();
            DataTable familias = capadatos.samm_datos.gen_familia.f_dttgen_familias("id_familia=0", "familia_codigo", "id,familia", m_str_eid);

            Archivo objArchivo = new Archivo(this.m_int_idUsuario, this.m_str_eid, this.m_str_uid);
            // The site path comes from the ubicacionSitioPrincipal app setting and is set before
            // the loop, because every image lookup below relies on it.
            objArchivo.PathSammweb = WebConfigurationManager.AppSettings["ubicacionSitioPrincipal"];

            foreach (DataRow familia in familias.Rows)
            {
                JObject jsonJobAux = new JObject();

                // int.Parse throws if an id cell is not an integer, which aborts the whole list
                // rather than skipping that family.
                jsonJobAux.Add("id", int.Parse(familia["id"].ToString()));
                jsonJobAux.Add("familia", familia["familia"].ToString());
                jsonJobAux.Add("imagen", objArchivo.f_str_base64ArchivoPrincipal("gen_familia", int.Parse(familia["id"].ToString())));

                aJsonFinal.Add(jsonJobAux);
            }

            return aJsonFinal.ToString();
        }
    }
}
