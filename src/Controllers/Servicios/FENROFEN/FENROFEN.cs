/*
 * Generates the month's maintenance work orders (OTs) from fixed visits. f_str_generarOTsMensuales
 * reads this month's fixed visits that have no OT yet and collapses them to one entry per contract
 * and equipment pair. It keeps only contracts that have a document subtype. For each pair it
 * creates an OT, stamps and saves its date, runs a state change, links every matching visit, plans
 * the OT, sets its service reason, and saves and totals its detail. Errors for each pair are
 * gathered as text rather than stopping the run, and that text becomes the message of the single
 * JSON response. Only the three-argument constructor sets the collaborators; the parameterless one
 * leaves them null.
 */
using capadatos.samm_datos;
using Controllers.Miscelanea;
using Newtonsoft.Json.Linq;
using samcore;
using samm_logica;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Controllers.Servicios.FENROFEN
{
    public class FENROFEN : ISEMGER
    {
        #region propiedades
        /// <summary>
        /// These values are set only by the three-argument constructor and are passed on every OT,
        /// state and detail call below.
        /// </summary>
        private int a_int_idUsuario { get; }
        private string a_str_eid { get; }
        private string a_str_uid { get; }
        private IMiscelaneaWS a_miscelanea { get; }
        private ConsultaBD a_consultaDB { get; }
        private Documento a_documento { get; }
        #endregion

        #region constructores

        /// <summary>
        /// Leaves every property unset, so calling f_str_generarOTsMensuales on an instance built
        /// this way fails when it reaches a_consultaDB.
        /// </summary>
        public FENROFEN() { }

        public FENROFEN(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            // A user id of 0 becomes 1, and an empty eid becomes "01". A null eid is not equal to
            // string.Empty, so it is kept as null.
            a_int_idUsuario = (p_int_idUsuario == 0) ? 1 : p_int_idUsuario;
            a_str_eid = (p_str_eid == string.Empty) ? "01" : p_str_eid;
            a_str_uid = p_str_uid;
            a_miscelanea = new MiscelaneaWS();
            a_consultaDB = new ConsultaBD();
            a_documento = new Documento();
        }
        #endregion

        #region interfaz WS
        public string f_str_generarOTsMensuales()
        {
            string t_str_error = string.Empty;
            string t_str_respuestaEstado;
            Contrato t_contrato = new Contrato();
            //fecha final =  DATEADD(SECOND, -1, DATEADD(MONTH, DATEDIFF(MONTH, 0,GETDATE()) + 1, 0))
            //fecha inicio = DATEADD(MONTH, DATEDIFF(MONTH, 0,GETDATE()), 0)
            string t_str_fechaInicio = "DATEADD(MONTH, DATEDIFF(MONTH, 0,GETDATE()), 0)";
            // Both strings are SQL expressions that the database evaluates, not C# dates. For a
            // run on any day of a month, the range runs from the 1st at 00:00:00 to one second
            // before the next month starts, which is the last day at 23:59:59.
            string t_str_fechaFin = "DATEADD(SECOND, -1, DATEADD(MONTH, DATEDIFF(MONTH, 0,GETDATE()) + 1, 0))";
            DataTable t_dtt_visitas = a_consultaDB.f_dtt_datosXtabla("cnt_visitaFija", $"fecha_ff between {t_str_fechaInicio} and {t_str_fechaFin} and [id_documento.ot] = 0", "id id_visita, cnt_contratoEquipo_id_contrato id_contrato, cnt_contratoEquipo_id_equipo id_equipo", a_str_eid, "id_contrato");

            if (t_dtt_visitas.Rows.Count == 0)
                return a_miscelanea.f_job_armarRespuesta(null, "error|No hay contratos para este mes", 0).ToString();

            // Each contract and equipment pair keeps only its highest visit id, which seeds the
            // OT. For example, visits 10 and 12 for contract 5 and equipment 3 become (12, 5, 3).
            // The int.Parse calls need the columns to hold integers.
            List<(int id_visita,int id_contrato, int id_equipo)> t_lst_visitas = (from x in t_dtt_visitas.AsEnumerable()
                                                                        group x by (id_contrato: x["id_contrato"],
                                                                                    id_equipo:x["id_equipo"]) into x
                                                                        orderby x.Key.id_contrato
                                                                        select (int.Parse(x.Max(r => r["id_visita"]).ToString()),int.Parse(x.Key.id_contrato.ToString()), int.Parse(x.Key.id_equipo.ToString()))).ToList();

            // Builds the distinct contract ids in first-seen order for the IN filter.
            List<int> t_lst_contratos = new List<int>();
            t_lst_visitas.ForEach(x => {
                if (!t_lst_contratos.Contains(x.id_contrato))
                    t_lst_contratos.Add(x.id_contrato);
            });

            DataTable t_dtt_contratos = a_consultaDB.f_dtt_datosXtabla("cnt_contrato", $"id in ({string.Join(", ", t_lst_contratos.ToArray()) }) and id_subtipoDocumento > 0", "id", a_str_eid);

            // Pairs are independent. Any failure adds text to t_str_error and the loop moves on to
            // the next pair.
            foreach (var v_element in t_lst_visitas)
            {
                try
                {
                    if (t_dtt_contratos.Select($"id = {v_element.id_contrato}").Length > 0)
                    {
                        cnt_visitaFija ovj_visitaFija = new cnt_visitaFija(v_element.id_visita, a_int_idUsuario);
                        // The OT is built from the highest visit of the pair. a_str_eid is passed
                        // twice, along with the visit's own eid.
                        doc_documento_ot ovj_ot = Contrato.f_OT_nuevaOT(ovj_visitaFija, a_int_idUsuario, a_str_uid, a_str_eid, a_str_eid, ovj_visitaFija.f_str_getEid());
                        // A null OT or an id of 0 or less counts as a failed creation.
                        if (ovj_ot != null  && ovj_ot.a_int_id > 0)
                        {
                            ovj_ot.a_dat_fecha_fh = DateTime.Now;
                            ovj_ot.f_strActualizar();
                            doc_documento t_doc_documentoOT = new doc_documento(ovj_ot.a_int_id, a_int_idUsuario);
                            // The state change is given the document's current
                            // estadoTipoDocumento. Any non-empty reply counts as failure.
                            t_str_respuestaEstado = a_documento.f_str_cambiarEstadoDocumentoAPI(ref t_doc_documentoOT, t_doc_documentoOT.a_int_id_estadoTipoDocumento, a_str_eid, a_str_uid, a_int_idUsuario, a_str_eid, a_str_eid, false, "", DateTime.Now);

                            if (t_str_respuestaEstado != "")
                            {
                                t_str_error += $"Cambio de estado erroneo [{t_str_respuestaEstado}] id_ot = {ovj_ot.a_int_id}.{Environment.NewLine}";
                                // When the state change fails, the OT already exists but the
                                // visits are not linked, planned or totalled here.
                                continue;
                            }

                            string t_str_filtroVisitasOT = $"id_contrato = {v_element.id_contrato} and id_equipo = {v_element.id_equipo}";
                            // Every visit of the pair in this month is linked, not just the seed
                            // visit. For example, visits 10 and 12 give "10,12".
                            string[] t_str_visitas = t_dtt_visitas.Select(t_str_filtroVisitasOT).Select(row => row["id_visita"].ToString()).ToArray();
                            cnt_visitaFija.f_str_asignarOTVisitasFijas(ovj_ot.a_int_id, string.Join(",", t_str_visitas) ?? "", a_int_idUsuario);
                            t_contrato.s_planearOT(ovj_ot.a_int_id);
                            t_contrato.s_setMotivoServicio(ovj_ot);
                            string t_str_respuestaDetalle = Documento.f_str_guardarDetalleDocumento(ovj_ot.a_int_id, a_str_uid, a_str_eid, a_int_idUsuario, enu_tipoDocumento.OT);
                            // Messages from detail saving and totalling are joined. If either is
                            // non-empty, the error is recorded but the OT is kept.
                            t_str_respuestaDetalle += Documento.f_str_totalizarDocumento(ovj_ot.a_int_id, true, a_str_eid, a_int_idUsuario);

                            if (t_str_respuestaDetalle != "")
                                t_str_error += $"[{t_str_respuestaDetalle}] id_ot = {ovj_ot.a_int_id}.{Environment.NewLine}";
                        }
                        else
                            t_str_error += $"OT erronea para el contrato id = {v_element.id_contrato}, generada en base a la visita id = {ovj_visitaFija.a_int_id}.{Environment.NewLine}";
                    }
                    else
                        t_str_error += $"Contrato no valido id = {v_element.id_contrato}.{Environment.NewLine}";
                }
                catch (Exception e)
                {
                   // The message and stack trace of an unexpected error are logged for that pair
                   // only.
                   t_str_error += $"ERROR: [id_contrato = {v_element.id_contrato} and id_equipo = {v_element.id_equipo}] [{e.Message}|{e.StackTrace}.{Environment.NewLine}]";
                }
            };

            // The status is "ok" only when no pair added any text. Otherwise the gathered errors
            // become the message, with 0 as the numeric field.
            return a_miscelanea.f_job_armarRespuesta(null, (t_str_error == string.Empty) ? "ok|Creación exitosa" : t_str_error,0).ToString();
        }
        #endregion

        #region puente funciones locales

        private string f_str_generarPDFsMensuales(DateTime p_dat_fechaInicio,DateTime p_dat_fechaFin,string p_str_codigoReporte)
        {
            string t_sql = "select c.id, max(ter_tercero_tercero) tercero from view_cnt_contrato c "+
                           "inner join view_cnt_visitaFija vf on c.id = vf.cnt_contratoEquipo_id_contrato "+
                           $"where fecha_ff between '{p_dat_fechaInicio}' and '{p_dat_fechaFin}' and [id_documento.ot] > 0 "+
                           "group by c.id, id_tercero";
            DataTable t_dtt_otsCompletas = tablas.f_dtt_ejecutarcomando(t_sql);
            
            JObject job_desprendible = new JObject { { "reporte_codigo", p_str_codigoReporte } };
            job_desprendible.Add("campoReporte",new JArray {
                     new JObject { { "campo", "id_contrato" }, { "valor", 0 } },
                     new JObject { { "campo", "fecha_fh" }, { "valor", p_dat_fechaInicio } },
                     new JObject { { "campo", "fecha_fh_b" }, { "valor", p_dat_fechaFin } }
                     });

            foreach (DataRow row in t_dtt_otsCompletas.Rows)
            {
            }

            return "";
        }

        #endregion
    }
}//end of namespace Controllers.Servicios.FENROFEN
