using System;
using System.Data;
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
        /// columns of cat_catalogo (idSubTipoCatalogo → id_subTipoCatalogo), the item is matched by its
        /// codigoInventario and inserted or updated. One "result|id|" line per item, as its siblings.
        /// </summary>
        private string f_str_getRepuestos()
        {
            string l_str_manejoRespuesta = string.Empty;
            JObject l_jrq_request = JObject.Parse(m_webService.m_str_bodyResponse);
            bool l_bol_rta;

            if (l_jrq_request["state"] != null && Boolean.TryParse(l_jrq_request["state"].ToString(), out l_bol_rta) && l_bol_rta
                && l_jrq_request["data"] is JArray l_jry_datos)
            {
                var l_lst_columnas = tablas.f_lst_columnas("cat_catalogo");

                foreach (JObject l_job_repuesto in l_jry_datos)
                {
                    try
                    {
                        var l_dic_valores = l_job_repuesto.Properties()
                            .Select(p => new { columna = Regex.Replace(Regex.Replace(p.Name, "^id([A-Z])", "id_$1"), "([a-z])Codigo$", "$1_codigo"), valor = p.Value.Type == JTokenType.Null ? null : p.Value.ToString() })
                            .Select(x => new { columna = l_lst_columnas.FirstOrDefault(c => c.Equals(x.columna, StringComparison.OrdinalIgnoreCase)), x.valor })
                            .Where(x => x.columna != null && x.columna != "id")
                            .ToDictionary(x => x.columna, x => (object)x.valor);
                        object l_obj_codigo;
                        l_dic_valores.TryGetValue("codigoInventario", out l_obj_codigo);
                        DataTable l_dtt = tablas.f_dtt_ejecutarParametros("select id from cat_catalogo where codigoInventario = @p0", l_obj_codigo);
                        var l_lst_nombres = l_dic_valores.Keys.ToList();
                        long l_lng_id;

                        if (l_dtt.Rows.Count == 0)
                        {
                            l_lng_id = tablas.f_lng_ejecutarNoConsulta("insert into cat_catalogo (" + string.Join(", ", l_lst_nombres.Select(n => "[" + n + "]")) + ") values ("
                                + string.Join(", ", l_lst_nombres.Select((n, i) => "@p" + i)) + ")", l_lst_nombres.Select(n => l_dic_valores[n]).ToArray());
                        }
                        else
                        {
                            l_lng_id = Convert.ToInt64(l_dtt.Rows[0]["id"]);
                            tablas.f_lng_ejecutarNoConsulta("update cat_catalogo set " + string.Join(", ", l_lst_nombres.Select((n, i) => "[" + n + "] = @p" + i)) + " where id = @p" + l_lst_nombres.Count,
                                l_lst_nombres.Select(n => l_dic_valores[n]).Concat(new object[] { l_lng_id }).ToArray());
                        }
                        l_str_manejoRespuesta += "|" + l_lng_id + "|" + Environment.NewLine;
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
