/*
 * Processes the TALTAVEL service's reply after a send, picking a handler by the integration
 * point's code. The codes cover warehouse catalog inventory, terceros, repuestos and document
 * state changes. Only a successful call with a non-empty body is processed; otherwise nothing is
 * imported, but an empty result is still logged. The catalog and terceros handlers expect a body
 * whose state is true and whose data holds an array. They copy camelCase fields into the
 * snake_case names the SAMM services take, and process each item in its own try, so one failure is
 * recorded and the rest continue.
 */
using capadatos.samm_datos;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using samcore;
using samcore.Modelos.Documentos;
using System;
using System.Data;
using System.Globalization;

namespace Controllers.Clientes.Sincronizacion
{
    public partial class TALTAVEL : SistemaIntegrar
    {
        /// <summary>
        /// Set at the start of f_manejarRespuesta because f_str_documentos reads it.
        /// </summary>
        private int a_int_idPuntoIntegracion { get; set; }

        public TALTAVEL (syn_sistemaIntegrar p_obj_sistemaIntegrar, int p_int_idUsuario, string p_str_eid, string p_str_uid, string p_str_urlConsumir, int p_int_idObjetoSAMM, string p_str_metodo) : base (p_obj_sistemaIntegrar, p_int_idUsuario, p_str_eid, p_str_uid, p_str_urlConsumir, p_int_idObjetoSAMM, p_str_metodo)
        {
        }

        public void f_autenticar ()
        {
        }

        public void f_enviarInformacion (DataSet p_dts_datos)
        {
            
        }

        /// <summary>
        /// Code matching ignores case; unknown codes log "No tiene manejo".
        /// </summary>
        public override void f_manejarRespuesta(int p_int_idPuntoIntegracion)
        {
            string l_str_manejoRespuesta = String.Empty;
            a_int_idPuntoIntegracion = p_int_idPuntoIntegracion;

            // Without this check, a failed or empty reply would reach JObject.Parse in the
            // handlers and throw.
            if (m_webService.m_bol_consumoExitoso && !String.IsNullOrEmpty(m_webService.m_str_bodyResponse))
            {
                syn_puntoIntegracion l_obj_puntoIntegracion = new syn_puntoIntegracion (p_int_idPuntoIntegracion, m_int_idUsuario);

                switch (l_obj_puntoIntegracion.a_str_puntoIntegracion_codigo.ToLower())
                {
                    case "getcatalogobodega":
                        l_str_manejoRespuesta = f_str_getcatalogoBodega();
                        break;
                    case "getterceros":
                        l_str_manejoRespuesta = f_str_getTerceros();
                        break;
                    case "getrepuestos":
                        l_str_manejoRespuesta = f_str_getRepuestos();
                        break;
                    case "cambioestado":
                        l_str_manejoRespuesta = f_str_documentos();
                        break;
                    default:
                        l_str_manejoRespuesta = "No tiene manejo";
                        break;
                }
            }

            // Written in every case, with an empty message when the reply was not processed.
            f_generarLog("logManejoResp_" + m_obj_sistemaIntegrar.a_str_sistemaIntegrar_codigo, l_str_manejoRespuesta);
        }

        /// <summary>
        /// Returns an empty string when state is not true or data is missing or empty. For each
        /// item, it copies id_catalogo, id_bodega and catalogo_bodega from the camelCase keys,
        /// trimming spaces from the ids. It then turns every quantity and cost into a double before
        /// f_str_agregarInventario stores the item. Each log line reads result|catalogo_bodega id|.
        /// </summary>
        private string f_str_getcatalogoBodega ()
        {
            string l_str_manejoRespuesta = string.Empty;
            string l_str_rta = string.Empty;
            JObject l_job_respuesta = JObject.Parse(m_webService.m_str_bodyResponse);
            bool l_bol_rta;

            // Boolean.TryParse accepts true in any letter case, so a JSON true or text like "True"
            // passes; anything else skips the import.
            if (l_job_respuesta["state"] != null && Boolean.TryParse(l_job_respuesta["state"].ToString(), out l_bol_rta) && l_bol_rta)
            {
                if (l_job_respuesta["data"] == null || l_job_respuesta["data"].ToString () == String.Empty)
                {
                    return l_str_manejoRespuesta;
                }

                // data is re-parsed from its text, so it must be a JSON array; anything else
                // throws out of the handler, outside the per-item catch.
                JArray l_jry_datos = JArray.Parse (l_job_respuesta["data"].ToString ());
                IBodega l_ibo_bodega = FabricaBodega.f_obj_obtenerBodega(m_int_idUsuario, m_str_eid, m_str_uid);
                cat_catalogo_bodega l_obj_catalogo_bodega = null;

                foreach (JObject l_job_inventario in l_jry_datos)
                {
                    try
                    {
                        // JObject.Add throws if the item already has the key, and the per-item
                        // catch records that as the item's failure.
                        l_job_inventario.Add ("id_catalogo", l_job_inventario["idCatalogo"] != null ? l_job_inventario["idCatalogo"].ToString().TrimStart(' ').TrimEnd(' ') : string.Empty);
                        l_job_inventario.Add ("id_bodega", l_job_inventario["idBodega"] != null ? l_job_inventario["idBodega"].ToString().TrimStart(' ').TrimEnd(' ') : string.Empty);
                        l_job_inventario.Add("catalogo_bodega", l_job_inventario["catalogoBodega"] != null ? l_job_inventario["catalogoBodega"].ToString() : string.Empty);

                        // A dot is swapped for the current culture's decimal separator before
                        // parsing, so "12.5" reads as 12.5 under a culture that uses a comma.
                        // Unparsable text becomes 0, and a missing key throws, failing only this
                        // item.
                        if (!double.TryParse(l_job_inventario["existencia"].ToString().Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), out double l_dbl_data))
                        {
                            l_job_inventario["existencia"] = 0;
                        }
                        else
                        {
                            l_job_inventario["existencia"] = l_dbl_data;
                        }

                        if (!double.TryParse(l_job_inventario["costo"].ToString().Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), out double l_dbl_costo))
                        {
                            l_job_inventario["costo"] = 0;
                        }
                        else
                        {
                            l_job_inventario["costo"] = l_dbl_costo;
                        }

                        if (!double.TryParse(l_job_inventario["existenciaMaxima"].ToString().Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), out double l_dbl_existenciaMax))
                        {
                            l_job_inventario["existenciaMaxima"] = 0;
                        }
                        else
                        {
                            l_job_inventario["existenciaMaxima"] = l_dbl_existenciaMax;
                        }

                        if (!double.TryParse(l_job_inventario["existenciaMinima"].ToString().Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), out double l_dbl_existenciaMin))
                        {
                            l_job_inventario["existenciaMinima"] = 0;
                        }
                        else
                        {
                            l_job_inventario["existenciaMinima"] = l_dbl_existenciaMin;
                        }

                        if (!double.TryParse(l_job_inventario["disponible"].ToString().Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), out double l_dbl_disponible))
                        {
                            l_job_inventario["disponible"] = 0;
                        }
                        else
                        {
                            l_job_inventario["disponible"] = l_dbl_disponible;
                        }

                        if (!double.TryParse(l_job_inventario["enOrdenes"].ToString().Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), out double l_dbl_enOrdenes))
                        {
                            l_job_inventario["enOrdenes"] = 0;
                        }
                        else
                        {
                            l_job_inventario["enOrdenes"] = l_dbl_enOrdenes;
                        }

                        if (!double.TryParse(l_job_inventario["reservado"].ToString().Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), out double l_dbl_reservado))
                        {
                            l_job_inventario["reservado"] = 0;
                        }
                        else
                        {
                            l_job_inventario["reservado"] = l_dbl_reservado;
                        }

                        // The out catalogo_bodega supplies the id written to the log line.
                        l_str_rta = l_ibo_bodega.f_str_agregarInventario (l_job_inventario, out l_obj_catalogo_bodega);
                        l_str_manejoRespuesta += l_str_rta + "|" + l_obj_catalogo_bodega.a_int_id + "|" + Environment.NewLine;
                    }
                    catch (Exception l_exc_excepcion)
                    {
                        // A failure logs the message and stack trace instead of stopping the loop.
                        l_str_manejoRespuesta += l_exc_excepcion.Message + "|" + l_exc_excepcion.StackTrace + Environment.NewLine;
                    }
                }
            }

            return l_str_manejoRespuesta;
        }

        /// <summary>
        /// Same response checks as the catalog handler. Each tercero is inserted when no
        /// ter_tercero row has its tercero_nit, and updated otherwise; quotes in the nit are
        /// doubled for the lookup. A missing terceroNit becomes an empty nit.
        /// </summary>
        private string f_str_getTerceros()
        {
            string l_str_manejoRespuesta = string.Empty;
            string l_str_rta = string.Empty;
            JObject l_job_respuesta = JObject.Parse(m_webService.m_str_bodyResponse);
            bool l_bol_rta;

            if (l_job_respuesta["state"] != null && Boolean.TryParse(l_job_respuesta["state"].ToString(), out l_bol_rta) && l_bol_rta)
            {
                if (l_job_respuesta["data"] == null || l_job_respuesta["data"].ToString () == String.Empty)
                {
                    return l_str_manejoRespuesta;
                }

                JArray l_jry_datos = JArray.Parse (l_job_respuesta["data"].ToString ());
                Iclientes l_icl_cliente = Fabricacliente.obtenerCliente(m_int_idUsuario, m_str_eid, m_str_uid);
                ConsultaBD l_cbd_consultaBD = new ConsultaBD();
                // One instance is passed by ref to every add or update, and its id is written to
                // each item's log line.
                ter_tercero l_obj_tercero = null;

                foreach (JObject l_job_cliente in l_jry_datos)
                {
                    try
                    {
                        l_job_cliente.Add ("tercero_nit", l_job_cliente["terceroNit"] != null ? l_job_cliente["terceroNit"].ToString() : string.Empty);
                        l_job_cliente.Add ("id_estadoTercero", l_job_cliente["idEstadoTercero"] != null ? l_job_cliente["idEstadoTercero"].ToString() : string.Empty);
                        l_job_cliente.Add ("tercero_codigo", l_job_cliente["terceroCodigo"] != null ? l_job_cliente["terceroCodigo"].ToString() : string.Empty);
                        l_job_cliente.Add ("id_naturalezaTercero", l_job_cliente["idNaturalezaTercero"] != null ? l_job_cliente["idNaturalezaTercero"].ToString() : string.Empty);
                        l_job_cliente.Add ("tercero_nombreCorto", l_job_cliente["terceroNombreCorto"] != null ? l_job_cliente["terceroNombreCorto"].ToString() : string.Empty);
                        l_job_cliente.Add ("id_zona", l_job_cliente["idZona"] != null ? l_job_cliente["idZona"].ToString() : string.Empty);

                        if (l_cbd_consultaBD.f_dtt_datosXtabla("ter_tercero", "tercero_nit ='" + l_job_cliente["tercero_nit"].ToString ().Replace("'", "''") + "'", "id", m_str_eid).Rows.Count == 0)
                        {
                            l_str_rta = l_icl_cliente.f_str_agregarTerceros (l_job_cliente, ref l_obj_tercero);                            
                        }
                        else
                        {
                            l_str_rta = l_icl_cliente.f_str_actualizarTerceros(l_job_cliente, ref l_obj_tercero);
                        }
                        l_str_manejoRespuesta += l_str_rta + "|" + l_obj_tercero.a_int_id + "|" + Environment.NewLine;
                    }
                    catch (Exception l_exc_excepcion)
                    {
                        l_str_manejoRespuesta += l_exc_excepcion.Message + "|" + l_exc_excepcion.StackTrace + Environment.NewLine;
                    }
                }
            }

            return l_str_manejoRespuesta;
        }

        /// <summary>
        /// Reads state, defaulting to false when it is missing or unparsable, and copies message
        /// into m_str_resultadoEnvioDatos before calling the shared state handler with the point id
        /// and that flag. Returns an empty string, or the exception message when the body is not a
        /// JSON object or the handler throws.
        /// </summary>
        private string f_str_documentos ()
        {
            string l_str_manejoRespuesta = string.Empty;
            bool l_bol_rta = false;

            try
            {
                JObject l_job_data = JObject.Parse(m_webService.m_str_bodyResponse);

                if (l_job_data["state"] != null)
                {
                    Boolean.TryParse(l_job_data["state"].ToString (), out l_bol_rta);
                }

                if (l_job_data["message"] != null)
                {
                    m_str_resultadoEnvioDatos = l_job_data["message"].ToString ();
                }

                f_manejarRespuestaEstadoDocumento (a_int_idPuntoIntegracion, l_bol_rta);
            }
            catch (Exception l_exc_exception)
            {
                l_str_manejoRespuesta = l_exc_exception.Message;
            }

            return l_str_manejoRespuesta;
        }
    }
}
