/*
 * Exposes contract maintenance operations that take JSON request strings, hand the work to the
 * data and logic layers, and answer with JSON built by the miscellany service. The operations
 * create work orders (OTs) for fixed visits, optionally sharing one OT among visits on the same
 * equipment and contract. Others group the OTs of each contract under a new request document,
 * finish OTs coming from a schedule, change a document's state and project periodic visits. Each
 * instance carries the user id, eid and uid that it passes to every call, plus a session string
 * read at construction. Status travels as a prefix in the message text ("ok|", "info|", "error|").
 */
using capadatos;
using capadatos.samm_datos;
using samm_datos = capadatos.samm_datos;
using Controllers.Seguridad;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using samcore;
using samcore.Modelos.Contratos;
using samm_logica;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Controllers.Mantenimiento
{
    public class Contrato : IContrato
    {
        /// <summary>
        /// Builds every JObject response returned by this class.
        /// </summary>
        private Miscelanea.IMiscelaneaWS a_miscelanea;
        /// <summary>
        /// Session string passed as the last argument to each document state change.
        /// </summary>
        private string a_str_sesion;

        public int m_int_idUsuario { get; set; }
        public string m_str_eid { get; set; }
        public string m_str_uid { get; set; }
        private Documento a_documento { get; set; }

        public Contrato(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
            a_documento = new Documento();
            a_miscelanea = new Miscelanea.MiscelaneaWS();
            // The current thread principal must carry a BasicAuthenticationIdentity, because its
            // Password is read straight into the session string.
            var userIdentity = Thread.CurrentPrincipal.Identity as BasicAuthenticationIdentity;
            a_str_sesion = userIdentity.Password;
        }

        public string f_str_crearOTVisita(string request)
        {
            var dataJson = JObject.Parse(request);
            // The top-level response is always "ok|"; the outcome for each visit goes into the
            // "ots" array.
            var json = a_miscelanea.f_job_armarRespuesta(null, "ok|");
            // Stays empty when "unificar" is false, because only the unifying branch reads it.
            DataView view = new DataView();

            // When unifying, the visits in "allVisitas" (and those processed) that have no OT yet are
            // loaded once up front so each created OT can be shared by the other visits on the same
            // equipment and contract; a visit that already has its OT keeps it.
            if (bool.Parse(dataJson["unificar"].ToString()))
            {
                var visitas = string.Join(",", JArray.Parse(dataJson["allVisitas"].ToString()).ToObject<int[]>().Concat(JArray.Parse(dataJson["visitas"].ToString()).ToObject<int[]>()).ToArray());
                var table = samm_datos.cnt_visitaFija.f_dttcnt_visitaFijas("id in (" + visitas + ") and [id_documento.ot] = 0", "", "id, cnt_contratoEquipo_id_equipo id_equipo, cnt_contratoEquipo_id_contrato id_contrato", m_str_eid);
                view = new DataView(table, "", "", DataViewRowState.CurrentRows);
            }

            var ots = new JArray();
            // Each id is handled on its own: any exception is caught below and becomes an entry,
            // and the remaining visits are still processed.
            foreach (var i in JArray.Parse(dataJson["visitas"].ToString()))
            {
                int intIdVisitaFija = (int)i;
                try
                {
                    var objVisitaFija = new cnt_visitaFija(intIdVisitaFija, m_int_idUsuario);
                    if (objVisitaFija.a_int_id_documento_ot == 0)
                    {
                        // A result of -1 means the OT may be created; any other value raises an
                        // error naming the visit's contract instead.
                        if (samm_logica.Contrato.f_bol_validarCrear_OT(objVisitaFija) == -1)
                        {
                            doc_documento_ot docOT = samm_logica.Contrato.f_OT_nuevaOT(objVisitaFija, m_int_idUsuario, m_str_uid, m_str_eid, m_str_eid, m_str_eid);
                            if (docOT != null && docOT.a_int_id > 0)
                            {
                                if (bool.Parse(dataJson["unificar"].ToString()))
                                {
                                    view.RowFilter = "id = " + objVisitaFija.a_int_id;
                                    // The second filter replaces the first: it reads the equipment
                                    // and contract of this visit's row, then widens the view to
                                    // every "allVisitas" visit without OT on that same equipment
                                    // and contract. This visit's row is always there, since the
                                    // processed visits are loaded with "allVisitas".
                                    view.RowFilter = $"id_equipo = {view.ToTable().Rows[0]["id_equipo"] } and id_contrato = {view.ToTable().Rows[0]["id_contrato"]}";

                                    if (view.ToTable().Rows.Count > 0)
                                    {
                                        var visitas = view.ToTable().Select().Select(row => row["id"].ToString()).ToArray();

                                        samm_datos.cnt_visitaFija.f_str_asignarOTVisitasFijas(docOT.a_int_id, string.Join(",", visitas) ?? "", m_int_idUsuario);
                                    }
                                }
                                else
                                {
                                    // Without unifying, only this visit is linked to the new OT,
                                    // and the link is saved through f_strActualizar.
                                    objVisitaFija.a_int_id_documento_ot = docOT.a_int_id;
                                    objVisitaFija.f_strActualizar();
                                }
                                // The entry holds the display text "prefix - number", the status
                                // "ok|" plus the visit id, and the new OT id.
                                ots.Add(a_miscelanea.f_job_armarRespuesta(docOT.a_str_prefijo + " - " + docOT.a_int_documento_numero, "ok|" + objVisitaFija.a_int_id, docOT.a_int_id));
                            }
                            else
                            {
                                throw new ApplicationException("error|No se creo la OT: id_visita = " + objVisitaFija.a_int_id);
                            }
                        }
                        else
                        {
                            DataTable tablaCnt = cnt_contratoEquipo.f_dttcnt_contratoEquipos("id = " + objVisitaFija.a_int_id_contratoEquipo, "", "top 1 cnt_contrato_contrato", m_str_eid);
                            throw new ApplicationException(
                                $"error|No es valido crear la OT para el contrato {tablaCnt.Rows[0]["cnt_contrato_contrato"]}: id_visita = " + objVisitaFija.a_int_id);
                        }
                    }
                    else
                    {
                        // A visit that already has an OT is reported with "info|" and that OT's
                        // number, and nothing is created. When unifying, later visits that an
                        // earlier one already linked end up here, because each visit is reloaded
                        // from storage.
                        var objOT = new doc_documento(objVisitaFija.a_int_id_documento_ot, m_int_idUsuario);
                        ots.Add(a_miscelanea.f_job_armarRespuesta(objOT.a_str_prefijo + " - " + objOT.a_int_documento_numero, "info|" + objVisitaFija.a_int_id, objOT.a_int_id));
                    }
                }
                catch (Exception ex)
                {
                    // The thrown messages already start with "error|". Other exceptions show their
                    // own message, and the OT id is set to 0.
                    ots.Add(a_miscelanea.f_job_armarRespuesta(null, ex.Message, 0));
                }
            }
            json.Add("ots", ots);
            return json.ToString();
        }

        public string f_str_cambiarEstadoDocumentoAPI(string request)
        {
            var dataJson = JObject.Parse(request);
            // "id_doc" must parse as an int, and the state passed on is the document's current
            // estadoTipoDocumento.
            var id_doc = int.Parse(dataJson["id_doc"].ToString());
            doc_documento objDocumento = new doc_documento(id_doc, m_int_idUsuario);
            string respuesta = a_documento.f_str_cambiarEstadoDocumentoAPI(ref objDocumento, objDocumento.a_int_id_estadoTipoDocumento, m_str_eid, m_str_uid, m_int_idUsuario, m_str_eid, m_str_eid, false, "", DateTime.Now, true, null, null, null, true, "", a_str_sesion);
            // The text returned by the state change is appended after "ok|" without being
            // inspected.
            return a_miscelanea.f_job_armarRespuesta(null, "ok|" + respuesta).ToString();
        }

        public async Task<JObject> f_proyectarVisitasPeriodicas(List<BRIVINEX.Models.Request.ProyectarVisitasPeriodicasRequest> proyectarVisitasPeriodicasRequests)
        {
            // The JSON round-trip maps each request object onto the logic-layer model by matching
            // property names.
            var proyectarVisitas = JsonConvert.DeserializeObject<List<ProyectarVisitaPeriodicaModelo>>(JsonConvert.SerializeObject(proyectarVisitasPeriodicasRequests));
            // The contract comes from the factory for this eid, uid and user, and the log it
            // returns becomes the "log" array of the response.
            var logVisitasProyectadas = await FabricaContrato.GetContrato(m_str_eid, m_str_uid, m_int_idUsuario).f_proyectarVisitasPeriodicas(proyectarVisitas);
            JObject json = Miscelanea.MiscelaneaWS.f_job_armarRespuestaExitosa("ok|");
            json.Add("log", JArray.FromObject(logVisitasProyectadas));
            return json;
        }

        /// <summary>
        /// Reloads the visit into the caller's variable and returns its stored OT id, or the
        /// fallback when none is stored; for example, a stored 0 with t_int_idOT = 57 returns 57.
        /// </summary>
        private int f_int_obtenerIdOT(ref cnt_visitaFija p_obj_visitaFija, int p_int_id, int t_int_idOT)
        {
            p_obj_visitaFija = new cnt_visitaFija(p_int_id, m_int_idUsuario);
            if (p_obj_visitaFija.a_int_id_documento_ot == 0)
            {
                return t_int_idOT;
            }
            return p_obj_visitaFija.a_int_id_documento_ot;
        }

        /// <summary>
        /// Follows the same steps as the non-unified path of f_str_crearOTVisita, but also runs the
        /// state change on the new OT before returning it.
        /// </summary>
        private doc_documento f_obj_crearOTNoUnificada(cnt_visitaFija p_obj_visitaFija)
        {
            if (samm_logica.Contrato.f_bol_validarCrear_OT(p_obj_visitaFija) == -1)
            {
                doc_documento_ot docOT = samm_logica.Contrato.f_OT_nuevaOT(p_obj_visitaFija, m_int_idUsuario, m_str_uid, m_str_eid, m_str_eid, m_str_eid);
                if (docOT != null && docOT.a_int_id > 0)
                {
                    // The link is saved before the state change, so an error thrown below leaves
                    // the visit already pointing at the new OT.
                    p_obj_visitaFija.a_int_id_documento_ot = docOT.a_int_id;
                    p_obj_visitaFija.f_strActualizar();
                    doc_documento objOT = new doc_documento(docOT.a_int_id, m_int_idUsuario);
                    var respuesta = a_documento.f_str_cambiarEstadoDocumentoAPI(ref objOT, objOT.a_int_id_estadoTipoDocumento, m_str_eid, m_str_uid, m_int_idUsuario, m_str_eid, m_str_eid, false, "", DateTime.Now, true, null, null, null, true, "", a_str_sesion);
                    // An empty answer from the state change counts as success; any text is treated
                    // as the reason for failure.
                    if (string.IsNullOrEmpty(respuesta))
                    {
                        return objOT;
                    }
                    else
                    {
                        throw new ApplicationException("error|Cambio de estado " + respuesta + " : id_visita = " + p_obj_visitaFija.a_int_id);
                    }

                }
                else
                {
                    throw new ApplicationException("error|No se creo la OT: id_visita = " + p_obj_visitaFija.a_int_id);
                }
            }
            else
            {
                DataTable tablaCnt = cnt_contratoEquipo.f_dttcnt_contratoEquipos("id = " + p_obj_visitaFija.a_int_id_contratoEquipo, "", "top 1 cnt_contrato_contrato", m_str_eid);
                throw new ApplicationException(
                    $"error|No es valido crear la OT para el contrato {tablaCnt.Rows[0]["cnt_contrato_contrato"]}: id_visita = " + p_obj_visitaFija.a_int_id);
            }
        }

        /// <summary>
        /// Links to p_int_idOT the listed visits that share this visit's equipment and contract and
        /// have no OT yet, excluding this visit. For example, given [5,6,7] for visit 5, where 6
        /// qualifies and 7 already has an OT, it returns [[6]].
        /// </summary>
        private JArray f_jar_crearOTUnificada(int p_int_idOT, cnt_visitaFija p_obj_visitaFija, JArray p_jar_visitas)
        {
            var listVisitasAgregadasEnOT = new JArray();
            if (p_jar_visitas.Count > 0)
            {
                cnt_contratoEquipo objEquipoContrato = new cnt_contratoEquipo(p_obj_visitaFija.a_int_id_contratoEquipo, m_int_idUsuario);
                var visitas = string.Join(",", p_jar_visitas.ToObject<int[]>().ToArray());
                // The equipment and contract come from the visit's contract-equipment record, and
                // "id <>" keeps the visit itself out of the list.
                DataTable dttVisitas = cnt_visitaFija.f_dttcnt_visitaFijas(
                    $"cnt_contratoEquipo_id_equipo = {objEquipoContrato.a_int_id_equipo} and cnt_contratoEquipo_id_contrato = {objEquipoContrato.a_int_id_contrato} and [id_documento.ot] = 0 and id in ({visitas}) and id <> " +
                        p_obj_visitaFija.a_int_id, "", "id",
                        m_str_eid);
                if (dttVisitas.Rows.Count > 0)
                {
                    var visitasFijas = dttVisitas.Select().Select(row => int.Parse(row["id"].ToString())).ToArray();
                    // The whole id array is added as a single element, so the result holds at most
                    // one nested array.
                    listVisitasAgregadasEnOT.Add(visitasFijas);
                    cnt_visitaFija.f_str_asignarOTVisitasFijas(p_int_idOT, string.Join(",", visitasFijas) ?? "", m_int_idUsuario);
                }
                return listVisitasAgregadasEnOT;
            }
            else
            {
                // An empty list skips the query and returns an empty array.
                return listVisitasAgregadasEnOT;
            }
        }

        public string f_str_agruparOTsXSol(string request)
        {
            // The request is a JSON array of OT ids; an empty array joins to "" and returns
            // "ok|Ok" with no work done.
            var idOts = string.Join(",", JArray.Parse(request).ToObject<int[]>().ToArray());
            if(string.IsNullOrEmpty(idOts))
                return a_miscelanea.f_job_armarRespuesta(null, "ok|Ok").ToString();
            // Loads every visit linked to one of the OTs, together with its contract, in a view
            // sorted by contract.
            var view = new DataView(cnt_visitaFija.f_dttcnt_visitaFijas("[id_documento.ot] in (" + idOts + ")", "", "id, cnt_contratoEquipo_id_contrato id_contrato, [id_documento.ot] id_ot", m_str_eid), "", "id_contrato", DataViewRowState.CurrentRows);
            // The distinct contract table is built once before the loop, so changing RowFilter
            // inside the loop does not change which contracts are visited.
            foreach (DataRow row in view.ToTable(distinct: true, "id_contrato").Rows)
            {
                var objContrato = new cnt_contrato(int.Parse(row["id_contrato"].ToString()), m_int_idUsuario);
                // Contracts without a request subtype are skipped, and their OTs stay ungrouped.
                if (objContrato.a_int_id_subtipoDocumento_solicitud > 0)
                {
                    view.RowFilter = "id_contrato = " + row["id_contrato"].ToString();
                    // The new request is built from the first visit of this contract in the
                    // filtered view.
                    doc_documento_solicitud objSolicitud = samm_logica.Contrato.f_SOL_nuevaSOL(new cnt_visitaFija(int.Parse(view.ToTable().Rows[0]["id"].ToString()), m_int_idUsuario), m_int_idUsuario, objContrato.a_int_id_subtipoDocumento_solicitud, m_str_uid, m_str_eid, m_str_eid, m_str_eid);
                    // OT ids come from every visit of the contract, so an OT shared by several
                    // visits appears more than once in the list.
                    var ots = view.ToTable().Select().Select(rowOTSXSol => rowOTSXSol["id_ot"].ToString()).ToArray();
                    cnt_visitaFija.f_str_agruparOtsXSol(objSolicitud.a_int_id, string.Join(", ", ots) ?? "", m_int_idUsuario);
                }
            }
            return a_miscelanea.f_job_armarRespuesta(null, "ok|Ok").ToString();
        }

        public string f_str_postCrearOtCronograma(string request)
        {
            var json = JObject.Parse(request);
            string strDocumento = "";
            // The general parameter "planearOTpreventivaConSP" of module "cnt" switches planning
            // on only when its value is exactly "1".
            var bolPlanearOTConSP = samm_logica.Aplicacion.f_str_parametroGeneral("planearOTpreventivaConSP", "cnt", m_str_eid) == "1";
            if (!bolPlanearOTConSP)
            {
                // Contract items are inserted for each visit's OT only when that parameter is off;
                // when it is on, "visitas" is ignored.
                foreach (var i in JArray.Parse(json["visitas"].ToString()))
                {
                    var objVisitaFija = new cnt_visitaFija((int)i, m_int_idUsuario);
                    var objOT = new doc_documento_ot(objVisitaFija.a_int_id_documento_ot, m_int_idUsuario);
                    strDocumento += a_documento.f_str_insertarItemContrato(objVisitaFija, objOT, m_str_uid, m_str_eid, m_int_idUsuario);
                }
            }
            samm_logica.Contrato contrato = new samm_logica.Contrato();
            // For each OT, the optional planning step and the service reason come first. Then the
            // detail is saved, and the document is totalized last, so the totals include the items
            // inserted above.
            foreach (var dr in JArray.Parse(json["ots"].ToString()))
            {
                int intOT = (int)dr;
                var objOT = new doc_documento_ot(intOT, m_int_idUsuario);
                if (bolPlanearOTConSP)
                {
                    contrato.s_planearOT(intOT);
                }
                contrato.s_setMotivoServicio(objOT);
                strDocumento += Documento.f_str_guardarDetalleDocumento(intOT, m_str_uid, m_str_eid, m_int_idUsuario, enu_tipoDocumento.ot);
                strDocumento += Documento.f_str_totalizarDocumento(intOT, trigger: true, m_str_eid, m_int_idUsuario);
            }
            // The text returned by every step is concatenated after "ok|" without being checked.
            return a_miscelanea.f_job_armarRespuesta(null, "ok|" + strDocumento).ToString();
        }
    }
}
