/*
 * Sends a point's extracted DataSet to the remote service as a JSON array. For points coded
 * cambioestado, it then passes the raw response body and the success flag to the shared
 * document-state handler. f_manejarRespuesta must run after f_enviarInformacion, because it reads
 * the response that the send left in m_webService. The handling outcome is logged under a name
 * built from the system code.
 */
using capadatos.samm_datos;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data;

namespace Controllers.Clientes.Sincronizacion
{
    public class Netsuite : SistemaIntegrar
    {
        /// <summary>
        /// Set by f_manejarRespuesta before f_str_cambiarEstadodocumento runs, which reads it;
        /// nothing else here sets it.
        /// </summary>
        private int a_int_idPuntoIntegracion { get; set; }

        public Netsuite (syn_sistemaIntegrar p_obj_sistemaIntegrar, int p_int_idUsuario, string p_str_eid, string p_str_uid, string p_str_urlConsumir, int p_int_idObjetoSAMM, string p_str_metodo) : base (p_obj_sistemaIntegrar, p_int_idUsuario, p_str_eid, p_str_uid, p_str_urlConsumir, p_int_idObjetoSAMM, p_str_metodo)
        {
        }

        public void f_autenticar ()
        {
        }

        /// <summary>
        /// Wraps the single JSON value built from the whole DataSet in a one-element array, so one
        /// object goes out as a one-item array, then hands that text to the string overload.
        /// </summary>
        public override void f_enviarInformacion (DataSet p_dts_datos)
        {
            JArray l_jry_datos = new JArray();
            l_jry_datos.Add (JToken.Parse(f_str_armarJSON(p_dts_datos)));

            f_enviarInformacion(l_jry_datos.ToString());
        }
        
        public override void f_manejarRespuesta(int p_int_idPuntoIntegracion)
        {
            a_int_idPuntoIntegracion = p_int_idPuntoIntegracion;
            string l_str_manejoRespuesta;
            syn_puntoIntegracion l_obj_puntoIntegracion = new syn_puntoIntegracion (p_int_idPuntoIntegracion, m_int_idUsuario);

            // Unlike TALTAVEL, this runs even when the call failed, so a failed send still updates
            // document state.
            if (l_obj_puntoIntegracion.a_str_puntoIntegracion_codigo.ToLower () == "cambioestado")
            {
                l_str_manejoRespuesta = f_str_cambiarEstadodocumento ();
            }
            else
            {
                l_str_manejoRespuesta = "No tiene manejo";
            }

            f_generarLog("logManejoResp_" + m_obj_sistemaIntegrar.a_str_sistemaIntegrar_codigo, l_str_manejoRespuesta);
        }

        /// <summary>
        /// Returns an empty string on success or the exception message, which the caller logs
        /// instead of rethrowing. The response body is copied into m_str_resultadoEnvioDatos before
        /// the state handler is called.
        /// </summary>
        private string f_str_cambiarEstadodocumento()
        {
            try
            {
                m_str_resultadoEnvioDatos = m_webService.m_str_bodyResponse;
                f_manejarRespuestaEstadoDocumento (a_int_idPuntoIntegracion, m_webService.m_bol_consumoExitoso);
                return string.Empty;
            }
            catch (Exception l_exc_exception)
            {
                return l_exc_exception.Message;
            }
        }
    }
}
