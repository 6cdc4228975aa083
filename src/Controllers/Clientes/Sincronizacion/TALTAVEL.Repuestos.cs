using System;
using System.Linq;
using System.Text.RegularExpressions;
using capadatos.samm_datos;
using Newtonsoft.Json.Linq;

namespace Controllers.Clientes.Sincronizacion
{
    public partial class TALTAVEL
    {
        /// <summary>
        /// Loads spare parts from the reply {state, data:[…]}: each item's camelCase keys become the snake_case
        /// columns of cat_catalogo (idSubTipoCatalogo → id_subTipoCatalogo), and the item, matched by its
        /// codigoInventario, is added or updated by the catalogue service (samcore.ICatalogo), as
        /// Controllers.Inventario.Catalogo does. One "result|id|" line per item, as the handlers in TALTAVEL.cs.
        /// </summary>
        private string f_str_getRepuestos()
        {
            string l_str_manejoRespuesta = string.Empty;
            JObject l_job_respuesta = JObject.Parse(m_webService.m_str_bodyResponse);
            bool l_bol_rta;

            if (l_job_respuesta["state"] != null && Boolean.TryParse(l_job_respuesta["state"].ToString(), out l_bol_rta) && l_bol_rta
                && l_job_respuesta["data"] is JArray l_jry_datos)
            {
                samcore.ICatalogo l_ica_catalogo = samcore.FabricaCatalogo.f_obj_crearcata(m_int_idUsuario, m_str_eid, m_str_uid);

                foreach (JObject l_job_repuesto in l_jry_datos)
                {
                    try
                    {
                        JObject l_job_item = new JObject(l_job_repuesto.Properties().Select(p =>
                            new JProperty(Regex.Replace(Regex.Replace(p.Name, "^id([A-Z])", "id_$1"), "([a-z])Codigo$", "$1_codigo"), p.Value)));
                        cat_catalogo_repuesto l_obj_repuesto;
                        string l_str_rta = new samcore.ConsultaBD().f_int_buscarValor("codigoInventario", l_job_item["codigoInventario"]?.ToString(), "cat_catalogo") == 0
                            ? l_ica_catalogo.f_str_agregarRepuesto(l_job_item, out l_obj_repuesto)
                            : l_ica_catalogo.f_str_actualizarRepuesto(l_job_item, out l_obj_repuesto);
                        l_str_manejoRespuesta += l_str_rta + "|" + l_obj_repuesto.a_int_id + "|" + Environment.NewLine;
                    }
                    catch (Exception l_exc_excepcion)
                    {
                        l_str_manejoRespuesta += l_exc_excepcion.Message + "|" + l_exc_excepcion.StackTrace + Environment.NewLine;
                    }
                }
            }

            return l_str_manejoRespuesta;
        }
    }
}
