/*
 * Batch entry points that sync several objects through Sincronizacion and report a result for each
 * item. Each method parses a JSON array, reuses one Sincronizacion for every item, and catches
 * failures per item so one bad item does not stop the rest. An item's rta is "OK" or the exception
 * message; messages not starting with "error|" also get the stack trace after a "|". Ids that
 * synced are returned as a comma-separated list through an out or ref parameter.
 */
using samcore;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using samcore.Modelos.Documentos;
using Controllers.Miscelanea;

namespace Controllers.Clientes.Sincronizacion
{
    public class Sincronizador: ISincronizador
    {
        public int m_int_idUsuario { get; set; }

        public string m_str_eid { get; set; }

        public string m_str_uid { get; set; }

        private ConsultaBD a_consultaBD { get; }

        public Sincronizador(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
            a_consultaBD = new ConsultaBD();
        }

        /// <summary>
        /// Función que sincroniza los documentos cambiados por estado
        /// </summary>
        public string f_str_cambiarEstado(string p_str_request, out string p_str_cod)
        {
            // Expects objects carrying id_documento and id_puntoIntegracion; each object is echoed
            // back with an added rta. If documents 5 and 9 succeed and 7 fails, the out code is
            // "5,9"; if none succeed, it is an empty string.
            JArray l_jry_codigos = JArray.Parse(p_str_request);
            JArray l_jry_respuesta = new JArray();
            Sincronizacion l_cls_sincronizacion = new Sincronizacion(m_int_idUsuario, m_str_eid, m_str_uid);
            p_str_cod = "";
            string l_str_rta;

            foreach (JObject l_job_codigo in l_jry_codigos)
            {
                try
                {
                    l_cls_sincronizacion.m_int_idObjetoSAMM = int.Parse(l_job_codigo["id_documento"].ToString());
                    l_cls_sincronizacion.m_int_idPuntoIntegracion = int.Parse(l_job_codigo["id_puntoIntegracion"].ToString());
                    l_cls_sincronizacion.f_sincronizar();
                    p_str_cod = p_str_cod + l_cls_sincronizacion.m_int_idObjetoSAMM.ToString() + ",";
                    l_str_rta = "OK";
                }
                catch (Exception l_exc_exception)
                {
                    l_str_rta = l_exc_exception.Message;

                    if (!l_exc_exception.Message.StartsWith("error|"))
                    {
                        l_str_rta += "|" + l_exc_exception.StackTrace;
                    }
                }

                l_job_codigo.Add("rta", l_str_rta);
                l_jry_respuesta.Add(l_job_codigo);
            }

            if (p_str_cod != "")
            {
                // Drops the trailing comma added after each success.
                p_str_cod = p_str_cod.Substring(0, p_str_cod.Length - 1);
            }

            return l_jry_respuesta.ToString();
        }

        /// <summary>
        /// Same loop as f_str_cambiarEstado, but it reads the object id from idObjeto and builds
        /// the id list with String.Join, so no trailing comma needs trimming.
        /// </summary>
        public string f_str_sincronizar(string p_str_request, ref string p_str_codigos)
        {
            string l_str_rta = string.Empty;
            JArray l_jry_respuesta = new JArray();
            List<String> l_lis_codigos = new List<string>();
            JArray l_jry_codigos = JArray.Parse(p_str_request);
            Sincronizacion l_cls_sincronizacion = new Sincronizacion(m_int_idUsuario, m_str_eid, m_str_uid);

            foreach (JObject l_job_codigo in l_jry_codigos)
            {
                try
                {
                    l_cls_sincronizacion.m_int_idObjetoSAMM = int.Parse(l_job_codigo["idObjeto"].ToString());
                    l_cls_sincronizacion.m_int_idPuntoIntegracion = int.Parse(l_job_codigo["id_puntoIntegracion"].ToString());
                    l_cls_sincronizacion.f_sincronizar();
                    l_lis_codigos.Add(l_cls_sincronizacion.m_int_idObjetoSAMM.ToString());
                    l_str_rta = "OK";
                }
                catch (Exception l_exc_exception)
                {
                    l_str_rta = l_exc_exception.Message;

                    if (!l_exc_exception.Message.StartsWith("error|"))
                    {
                        l_str_rta += "|" + l_exc_exception.StackTrace;
                    }
                }

                l_job_codigo.Add ("rta", l_str_rta);
                l_jry_respuesta.Add (l_job_codigo);
            }

            p_str_codigos = String.Join(",", l_lis_codigos.ToArray());

            return l_jry_respuesta.ToString();
        }

        /// <summary>
        /// Syncs every id in the request, a JSON array of integers, against every
        /// syn_puntoIntegracion row with a matching code. Two matching points and three ids give
        /// six result entries, and an id appears in the list once for each point it synced through.
        /// Results are new objects, not the input items.
        /// </summary>
        public string f_str_sincronizar(string p_str_codigoPuntoIntegracion, string p_str_request, ref string p_str_codigos)
        {
            string l_str_rta = string.Empty;
            JArray l_jry_respuesta = new JArray();
            List<string> l_lis_codigos = new List<string>();
            JArray l_jry_codigos = JArray.Parse(p_str_request);
            Sincronizacion l_cls_sincronizacion = new Sincronizacion(m_int_idUsuario, m_str_eid, m_str_uid);

            // Quotes in the code are doubled, and a null code is treated as empty before it goes
            // into the filter.
            foreach (System.Data.DataRow l_dtr_registros in a_consultaBD.f_dtt_datosXtabla("syn_puntoIntegracion", "puntoIntegracion_codigo = '" + (p_str_codigoPuntoIntegracion ?? string.Empty).Replace("'", "''") + "'", "id", m_str_eid).Rows)
            {
                // Each element is converted to int in the loop header; a non-integer element
                // throws outside the per-item catch.
                foreach (int l_int_codigo in l_jry_codigos)
                {
                    try
                    {
                        l_cls_sincronizacion.m_int_idObjetoSAMM = l_int_codigo;
                        l_cls_sincronizacion.m_int_idPuntoIntegracion = int.Parse(l_dtr_registros["id"].ToString());
                        l_cls_sincronizacion.f_sincronizar();
                        l_lis_codigos.Add(l_cls_sincronizacion.m_int_idObjetoSAMM.ToString());
                        l_str_rta = "OK";
                    }
                    catch (Exception l_exc_exception)
                    {
                        l_str_rta = l_exc_exception.Message;

                        if (!l_exc_exception.Message.StartsWith("error|"))
                        {
                            l_str_rta += "|" + l_exc_exception.StackTrace;
                        }
                    }

                    l_jry_respuesta.Add (new JObject()
                    {
                        { "id_puntoIntegracion", int.Parse(l_dtr_registros["id"].ToString()) },
                        { "idObjeto", l_int_codigo },
                        { "rta", l_str_rta }
                    });
                }
            }

            p_str_codigos = String.Join(",", l_lis_codigos.ToArray());

            return l_jry_respuesta.ToString();
        }

        /// <summary>
        /// Fetches the pending documents from the document service and runs them through
        /// f_str_cambiarEstado, so DocumentosASincronizar must serialize with id_documento and
        /// id_puntoIntegracion properties. The reply carries the successful ids with an "ok|"
        /// status, and the per-item results go under datos.
        /// </summary>
        public JObject f_job_sincronizarDocumentos ()
        {
            List<DocumentosASincronizar> l_doc_documentos = FabricaDocumentos.obtenerDocumentoServicio(m_int_idUsuario, m_str_eid, m_str_uid).f_objV_obtenerDocumentosASincronizar();
            string l_str_respuesta = f_str_cambiarEstado(JsonConvert.SerializeObject(l_doc_documentos), out string l_str_codigos);
            
            JObject l_job_respuesta = MiscelaneaWS.f_job_definirRespuesta(l_str_codigos, "ok|", 0);
            l_job_respuesta.Add ("datos", JArray.Parse (l_str_respuesta));

            return l_job_respuesta;
        }
    }
}
