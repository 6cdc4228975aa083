/*
 * Activates a new license serial for the superadministrator. The samcore licensing object
 * validates the serial first. On success the serial is written as the licencia appSetting into two
 * web.config files: the main site's and the current application's. Usuario.f_str_obtenerUid reads
 * that same setting back as the uid.
 */
using BRIVINEX.Models.Request;
using System;
using System.Web;
using System.Xml;

namespace Controllers.Seguridad
{
    public class LicenciaAPI : ILicenciaApi
    {
        public int m_int_idUsuario { get; set; }

        public LicenciaAPI()
        {
            m_int_idUsuario = new Usuario().f_int_obtenerIdUsuario();
        }

        Newtonsoft.Json.Linq.JObject ILicenciaApi.f_job_activarLicencia(ActivarLicenciaRequest request)
        {
            // Only user ids of 1 or less get past this check.
            if (m_int_idUsuario > 1)
                throw new ArgumentException("acción permitida solo al superadministrador");

            string mensaje = samcore.FabricaLicencia.f_obj_obtenerLicencia().f_str_activarLicencia(request.SerialAnterior, request.Serial, request.swl);

            // An empty message means success. Any other message is returned as an error response,
            // and no config file is written.
            if (mensaje != "")
                return Controllers.Miscelanea.MiscelaneaWS.f_job_armarRespuestaError("error|" + mensaje);

            s_editarConfig(request.Serial, System.Configuration.ConfigurationManager.AppSettings["ubicacionSitioPrincipal"]);
            s_editarConfig(request.Serial, HttpContext.Current.Request.ApplicationPath);

            return Controllers.Miscelanea.MiscelaneaWS.f_job_armarRespuestaExitosa("activación completa");
        }

        /// <summary>
        /// The file name is appended with no separator, so p_str_path must already end with one.
        /// </summary>
        private void s_editarConfig(string p_str_licencia, string p_str_path)
        {
            WriteSetting("licencia", p_str_licencia, p_str_path + "web.config");
        }
        private XmlDocument loadConfigDocument(string path)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(path);
                return doc;
            }
            catch (System.IO.FileNotFoundException e)
            {
                throw new Exception("No configuration file found.", e);
            }
        }

        private void WriteSetting(string key, string value, string path)
        {
            XmlDocument xmlDoc = loadConfigDocument(path);
            XmlNode appSettingsNode = xmlDoc.SelectSingleNode("//appSettings");

            if (appSettingsNode == null)
            {
                throw new InvalidOperationException(
                   "appSettings section not found in config file.");
            }

            try
            {
                // The XPath starts with //, so it matches the first add element with this key
                // anywhere in the document. If none exists, a new entry is appended under
                // appSettings. The file is saved in both cases.
                XmlElement addElem =
                   (XmlElement)appSettingsNode.SelectSingleNode(
                   string.Format("//add[@key='{0}']", key));

                if (addElem != null)
                {
                    addElem.SetAttribute("value", value);
                }
                else
                {
                    addElem = xmlDoc.CreateElement("add");
                    addElem.SetAttribute("key", key);
                    addElem.SetAttribute("value", value);
                    appSettingsNode.AppendChild(addElem);
                }
                xmlDoc.Save(path);
            }
            catch
            {
                throw;
            }
        }
    }
}
