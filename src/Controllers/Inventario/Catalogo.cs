/*
 * Takes JSON batches of catalog entries (arrays cat_catalogo_repuesto, _equipo, _actividad,
 * _tempario, _producto and _otro) and warehouse rows (cat_catalogo_bodega), hands each entry to an
 * object built by FabricaCatalogo or FabricaBodega, and returns a JSON array with one result per
 * entry. Every public method follows the same path: parse the request, pull one named array, loop
 * over its objects, call the factory-built object, turn its string reply into an "ok|" or
 * "schema|" status, and append that status through f_job_armarRespuesta. The three identity values
 * given to the constructor are forwarded to every factory and to MiscelaneaWS, and m_str_eid also
 * scopes the existence lookup. The crear methods insert or update depending on whether
 * codigoInventario already exists in cat_catalogo, while the actualizar methods always update.
 */
using capadatos.samm_datos;
using Controllers.Miscelanea;
using Newtonsoft.Json.Linq;
using samcore;
using System;
using System.Web;

namespace Controllers.Inventario
{
    /// <summary>
    /// Keeps the caller's identity in three public properties that every method reads fresh on each
    /// call, so a value changed through a setter between calls is used by the next call; no method
    /// here changes them itself.
    /// </summary>
    public class Catalogo : ICatalogo
    {
        /// <summary>
        /// Passed unchanged as the first argument to every factory call and to the MiscelaneaWS
        /// constructor.
        /// </summary>
        public int m_int_idUsuario { get; set; }
        /// <summary>
        /// Besides the factories and MiscelaneaWS, this is the last argument of every
        /// f_dtt_datosXtabla lookup, so the existence check in the crear methods depends on it as
        /// well as on codigoInventario.
        /// </summary>
        public string m_str_eid { get; set; }
        /// <summary>
        /// Only forwarded to the factories and MiscelaneaWS; nothing else in this class reads it.
        /// </summary>
        public string m_str_uid { get; set; }

        /// <summary>
        /// One query helper per instance, used only by the crear methods for their existence check;
        /// the actualizar methods and f_str_agregarInventario never touch it.
        /// </summary>
        protected ConsultaBD a_consultaBD = new ConsultaBD();

        /// <summary>
        /// Copies the three identity values into the properties without checking them, so nulls or
        /// empty strings are stored as given.
        /// </summary>
        public Catalogo(
            int p_int_idUsuario,
            string p_str_eid,
            string p_str_uid
            )
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
        }
        /// <summary>
        /// Upserts every object in the request's cat_catalogo_repuesto array and returns a JSON
        /// array with one f_job_armarRespuesta entry per input object, in input order; an empty
        /// input array gives an empty output array. Invalid JSON, a missing cat_catalogo_repuesto
        /// key or an element that is not a JSON object throws outside the per-item try, so the
        /// whole call fails instead of logging an entry.
        /// </summary>
        public string f_str_crearRepuestos(string p_str_request)
        {
            // Declared outside the loop but assigned on every path inside it, so no status from
            // one item carries over into the next item's entry.
            string l_str_respuesta = "";

            // Built once per call and used only to format each per-item log entry.
            IMiscelaneaWS l_obj_miscelaneaWS = new MiscelaneaWS(
                            m_int_idUsuario,
                            m_str_eid,
                            m_str_uid
            );

            JObject l_job_request = JObject.Parse(p_str_request);
            JArray l_job_outLog = new JArray();

            // SelectToken returns null when the key is missing, and calling ToString on it then
            // throws; re-parsing the token's text gives a separate JArray whose elements are cast
            // to JObject by the foreach.
            foreach (JObject l_job_item in JArray.Parse(l_job_request.SelectToken("cat_catalogo_repuesto").ToString()))
            {
                // Reset for every item: when validation fails or an exception is raised before
                // they are assigned, the entry is logged with a null code and id 0.
                string l_str_codigo = null;
                int l_int_id = 0;

                try
                {
                    // An item needs a non-empty codigoInventario; a missing key and a value whose
                    // text is empty are both rejected with the same schema message, and no catalog
                    // object is created for it.
                    if (l_job_item.SelectToken("codigoInventario") != null && l_job_item.SelectToken("codigoInventario").ToString() != "")
                    {
                        // A fresh samcore.ICatalogo is built for each item rather than once for
                        // the whole batch.
                        samcore.ICatalogo l_obj_catalogoRepuesto = FabricaCatalogo.f_obj_crearcata(
                            m_int_idUsuario,
                            m_str_eid,
                            m_str_uid
                        );

                        cat_catalogo_repuesto l_obj_catalogo;
                        // Looks up the id column of cat_catalogo rows whose codigoInventario
                        // equals the item's value, doubling single quotes so the value stays one
                        // SQL string literal, e.g. AB'1 becomes 'AB''1'. Zero rows sends the item
                        // to the add call, one or more rows to the update call.
                        if (a_consultaBD.f_dtt_datosXtabla("cat_catalogo", "codigoInventario = '" + l_job_item.SelectToken("codigoInventario").ToString().Replace("'", "''") + "'", "id", m_str_eid).Rows.Count == 0)
                        {
                            // Both branches fill l_obj_catalogo through the out parameter and
                            // return a string in which empty means success.
                            l_str_respuesta = l_obj_catalogoRepuesto.f_str_agregarRepuesto(l_job_item, out l_obj_catalogo);
                        }
                        else
                        {
                            l_str_respuesta = l_obj_catalogoRepuesto.f_str_actualizarRepuesto(l_job_item, out l_obj_catalogo);
                        }

                        // Any non-empty reply is passed through unchanged as the status; only the
                        // empty reply is rewritten as ok| plus the stored catalog code, e.g. a
                        // code CAT-7 gives "ok|CAT-7".
                        if (l_str_respuesta == "")
                        {
                            l_str_respuesta = "ok|" + l_obj_catalogo.a_str_catalogo_codigo;
                        }

                        // The code is recorded before the id is read, so if reading a_int_id
                        // throws, the catch replaces the status with schema|message while the
                        // entry still carries the code, with id 0.
                        l_str_codigo = l_job_item.SelectToken("codigoInventario").ToString();
                        l_int_id = l_obj_catalogo.a_int_id;
                    }
                    else
                    {
                        l_str_respuesta = "schema|Es requerido el campo codigoInventario";
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the factory, the lookup or the catalog call becomes a
                    // schema status for this item only, and the loop continues with the next item.
                    l_str_respuesta = "schema|" + ex.Message;
                }

                // Appended whether the item succeeded or failed, which keeps exactly one output
                // entry per input object.
                l_job_outLog.Add(
                    l_obj_miscelaneaWS.f_job_armarRespuesta(
                    l_str_codigo,
                    l_str_respuesta,
                    l_int_id
                    )
                );

            }
            // JArray.ToString() serializes with Json.NET's default indented formatting.
            return l_job_outLog.ToString();
        }
        /// <summary>
        /// Same per-item flow as f_str_crearRepuestos over cat_catalogo_repuesto, but without any
        /// cat_catalogo lookup: every item with a codigoInventario goes straight to
        /// f_str_actualizarRepuesto, so that call alone decides what happens to a code that is not
        /// yet stored.
        /// </summary>
        public string f_str_actualizarRepuestos(string p_str_request)
        {
            string l_str_respuesta = "";

            IMiscelaneaWS l_obj_miscelaneaWS = new MiscelaneaWS(
                            m_int_idUsuario,
                            m_str_eid,
                            m_str_uid
            );

            JObject l_job_request = JObject.Parse(p_str_request);
            JArray l_job_outLog = new JArray();

            // A missing cat_catalogo_repuesto key or a non-object element throws here, outside the
            // try, and aborts the whole batch.
            foreach (JObject l_job_item in JArray.Parse(l_job_request.SelectToken("cat_catalogo_repuesto").ToString()))
            {
                string l_str_codigo = null;
                int l_int_id = 0;

                try
                {
                    // Same required-field rule as in the crear methods: missing or empty
                    // codigoInventario is logged as a schema error without calling the factory.
                    if (l_job_item.SelectToken("codigoInventario") != null && l_job_item.SelectToken("codigoInventario").ToString() != "")
                    {

                        // The factory and the update call are chained; the out variable is
                        // declared inline and is read below only after the call returns.
                        l_str_respuesta = FabricaCatalogo.f_obj_crearcata(
                            m_int_idUsuario,
                            m_str_eid,
                            m_str_uid
                            ).f_str_actualizarRepuesto(l_job_item, out cat_catalogo_repuesto l_obj_catalogo);

                        // An empty reply is success and becomes ok| plus the stored catalog code;
                        // anything else is logged as returned.
                        if (l_str_respuesta == "")
                        {
                            l_str_respuesta = "ok|" + l_obj_catalogo.a_str_catalogo_codigo;
                        }

                        l_str_codigo = l_job_item.SelectToken("codigoInventario").ToString();
                        l_int_id = l_obj_catalogo.a_int_id;
                    }
                    else
                    {
                        l_str_respuesta = "schema|Es requerido el campo codigoInventario";
                    }
                }
                catch (Exception ex)
                {
                    // Failures of one item never stop the loop; they only change that item's
                    // status.
                    l_str_respuesta = "schema|" + ex.Message;
                }

                l_job_outLog.Add(
                    l_obj_miscelaneaWS.f_job_armarRespuesta(
                    l_str_codigo,
                    l_str_respuesta,
                    l_int_id
                    )
                );

            }
            // One entry per element of cat_catalogo_repuesto, in input order.
            return l_job_outLog.ToString();
        }
        /// <summary>
        /// Counterpart of f_str_crearRepuestos for the cat_catalogo_equipo array, choosing between
        /// f_str_agregarEquipo and f_str_actualizarEquipo with the same codigoInventario lookup.
        /// </summary>
        public string f_str_crearEquipos(string p_str_request)
        {
            string l_str_respuesta = "";

            IMiscelaneaWS l_obj_miscelaneaWS = new MiscelaneaWS(
                            m_int_idUsuario,
                            m_str_eid,
                            m_str_uid
            );

            JObject l_job_request = JObject.Parse(p_str_request);
            JArray l_job_outLog = new JArray();

            foreach (JObject l_job_item in JArray.Parse(l_job_request.SelectToken("cat_catalogo_equipo").ToString()))
            {
                string l_str_codigo = null;
                int l_int_id = 0;

                try
                {
                    if (l_job_item.SelectToken("codigoInventario") != null && l_job_item.SelectToken("codigoInventario").ToString() != "")
                    {
                        // Created per item, as in the other crear methods.
                        samcore.ICatalogo l_obj_catalogoEquipo = FabricaCatalogo.f_obj_crearcata(
                            m_int_idUsuario,
                            m_str_eid,
                            m_str_uid
                        );

                        cat_catalogo_equipo l_obj_catalogo;
                        // Every crear method checks the same cat_catalogo table, so whichever
                        // array is being processed, any existing row with this code sends the item
                        // to the update call instead of the add call.
                        if (a_consultaBD.f_dtt_datosXtabla("cat_catalogo", "codigoInventario = '" + l_job_item.SelectToken("codigoInventario").ToString().Replace("'", "''") + "'", "id", m_str_eid).Rows.Count == 0)
                        {
                            l_str_respuesta = l_obj_catalogoEquipo.f_str_agregarEquipo(l_job_item, out l_obj_catalogo);
                        }
                        else
                        {
                            l_str_respuesta = l_obj_catalogoEquipo.f_str_actualizarEquipo(l_job_item, out l_obj_catalogo);
                        }

                        // Empty reply means success; the status then carries the catalog code of
                        // the object filled through the out parameter.
                        if (l_str_respuesta == "")
                        {
                            l_str_respuesta = "ok|" + l_obj_catalogo.a_str_catalogo_codigo;
                        }

                        // Set only on the path where codigoInventario was present, so rejected
                        // items are logged with a null code.
                        l_str_codigo = l_job_item.SelectToken("codigoInventario").ToString();
                        l_int_id = l_obj_catalogo.a_int_id;
                    }
                    else
                    {
                        l_str_respuesta = "schema|Es requerido el campo codigoInventario";
                    }
                }
                catch (Exception ex)
                {
                    // The exception message is appended after schema| without further formatting.
                    l_str_respuesta = "schema|" + ex.Message;
                }

                l_job_outLog.Add(
                    l_obj_miscelaneaWS.f_job_armarRespuesta(
                    l_str_codigo,
                    l_str_respuesta,
                    l_int_id
                    )
                );

            }
            // Returned as indented JSON text, one entry per element of cat_catalogo_equipo.
            return l_job_outLog.ToString();
        }
        /// <summary>
        /// Update-only counterpart for cat_catalogo_equipo: no lookup in cat_catalogo, each item
        /// with a codigoInventario is handed directly to f_str_actualizarEquipo.
        /// </summary>
        public string f_str_actualizarEquipos(string p_str_request)
        {
            string l_str_respuesta = "";

            IMiscelaneaWS l_obj_miscelaneaWS = new MiscelaneaWS(
                            m_int_idUsuario,
                            m_str_eid,
                            m_str_uid
            );

            JObject l_job_request = JObject.Parse(p_str_request);
            JArray l_job_outLog = new JArray();

            foreach (JObject l_job_item in JArray.Parse(l_job_request.SelectToken("cat_catalogo_equipo").ToString()))
            {
                string l_str_codigo = null;
                int l_int_id = 0;

                try
                {
                    if (l_job_item.SelectToken("codigoInventario") != null && l_job_item.SelectToken("codigoInventario").ToString() != "")
                    {

                        // A new catalog object per item; the out variable l_obj_catalogo is only
                        // valid after this call returns without throwing.
                        l_str_respuesta = FabricaCatalogo.f_obj_crearcata(
                            m_int_idUsuario,
                            m_str_eid,
                            m_str_uid
                            ).f_str_actualizarEquipo(l_job_item, out cat_catalogo_equipo l_obj_catalogo);

                        // Same status rule as everywhere here: empty reply means ok| plus the
                        // stored code.
                        if (l_str_respuesta == "")
                        {
                            l_str_respuesta = "ok|" + l_obj_catalogo.a_str_catalogo_codigo;
                        }

                        l_str_codigo = l_job_item.SelectToken("codigoInventario").ToString();
                        // If reading the id throws, the catch overwrites the status but keeps the
                        // code already recorded.
                        l_int_id = l_obj_catalogo.a_int_id;
                    }
                    else
                    {
                        l_str_respuesta = "schema|Es requerido el campo codigoInventario";
                    }
                }
                catch (Exception ex)
                {
                    l_str_respuesta = "schema|" + ex.Message;
                }

                l_job_outLog.Add(
                    l_obj_miscelaneaWS.f_job_armarRespuesta(
                    l_str_codigo,
                    l_str_respuesta,
                    l_int_id
                    )
                );

            }
            return l_job_outLog.ToString();
        }
        /// <summary>
        /// Counterpart of f_str_crearRepuestos for the cat_catalogo_actividad array, choosing
        /// between f_str_agregarActividad and f_str_actualizarActividad by the cat_catalogo lookup.
        /// </summary>
        public string f_str_crearActividades(string p_str_request)
        {
            string l_str_respuesta = "";

            IMiscelaneaWS l_obj_miscelaneaWS = new MiscelaneaWS(
                            m_int_idUsuario,
                            m_str_eid,
                            m_str_uid
            );

            JObject l_job_request = JObject.Parse(p_str_request);
            JArray l_job_outLog = new JArray();

            foreach (JObject l_job_item in JArray.Parse(l_job_request.SelectToken("cat_catalogo_actividad").ToString()))
            {
                string l_str_codigo = null;
                int l_int_id = 0;

                try
                {
                    // Items without a usable codigoInventario are rejected here, before any
                    // factory or database call.
                    if (l_job_item.SelectToken("codigoInventario") != null && l_job_item.SelectToken("codigoInventario").ToString() != "")
                    {
                        samcore.ICatalogo l_obj_catalogoActividad = FabricaCatalogo.f_obj_crearcata(
                            m_int_idUsuario,
                            m_str_eid,
                            m_str_uid
                        );

                        cat_catalogo_actividad l_obj_catalogo;
                        // Zero matching rows routes to the add call, any match to the update call;
                        // the quote doubling keeps a value such as X'Y inside the literal as
                        // 'X''Y'.
                        if (a_consultaBD.f_dtt_datosXtabla("cat_catalogo", "codigoInventario = '" + l_job_item.SelectToken("codigoInventario").ToString().Replace("'", "''") + "'", "id", m_str_eid).Rows.Count == 0)
                        {
                            l_str_respuesta = l_obj_catalogoActividad.f_str_agregarActividad(l_job_item, out l_obj_catalogo);
                        }
                        else
                        {
                            l_str_respuesta = l_obj_catalogoActividad.f_str_actualizarActividad(l_job_item, out l_obj_catalogo);
                        }

                        if (l_str_respuesta == "")
                        {
                            // Success status: ok| followed by the catalog code of the object
                            // returned through the out parameter.
                            l_str_respuesta = "ok|" + l_obj_catalogo.a_str_catalogo_codigo;
                        }

                        l_str_codigo = l_job_item.SelectToken("codigoInventario").ToString();
                        l_int_id = l_obj_catalogo.a_int_id;
                    }
                    else
                    {
                        l_str_respuesta = "schema|Es requerido el campo codigoInventario";
                    }
                }
                catch (Exception ex)
                {
                    // Turns any failure of this item into a schema status and moves on.
                    l_str_respuesta = "schema|" + ex.Message;
                }

                l_job_outLog.Add(
                    l_obj_miscelaneaWS.f_job_armarRespuesta(
                    l_str_codigo,
                    l_str_respuesta,
                    l_int_id
                    )
                );

            }
            return l_job_outLog.ToString();
        }
        /// <summary>
        /// Update-only counterpart for cat_catalogo_actividad: skips the existence lookup and
        /// always calls f_str_actualizarActividad for items that carry a codigoInventario.
        /// </summary>
        public string f_str_actualizarActividades(string p_str_request)
        {
            string l_str_respuesta = "";

            IMiscelaneaWS l_obj_miscelaneaWS = new MiscelaneaWS(
                            m_int_idUsuario,
                            m_str_eid,
                            m_str_uid
            );

            JObject l_job_request = JObject.Parse(p_str_request);
            JArray l_job_outLog = new JArray();

            foreach (JObject l_job_item in JArray.Parse(l_job_request.SelectToken("cat_catalogo_actividad").ToString()))
            {
                string l_str_codigo = null;
                int l_int_id = 0;

                try
                {
                    if (l_job_item.SelectToken("codigoInventario") != null && l_job_item.SelectToken("codigoInventario").ToString() != "")
                    {

                        // The catalog object is built and used in one expression, so nothing of it
                        // is kept between items.
                        l_str_respuesta = FabricaCatalogo.f_obj_crearcata(
                            m_int_idUsuario,
                            m_str_eid,
                            m_str_uid
                            ).f_str_actualizarActividad(l_job_item, out cat_catalogo_actividad l_obj_catalogo);

                        if (l_str_respuesta == "")
                        {
                            l_str_respuesta = "ok|" + l_obj_catalogo.a_str_catalogo_codigo;
                        }

                        l_str_codigo = l_job_item.SelectToken("codigoInventario").ToString();
                        // Code and id identify the processed row in the log entry; both keep their
                        // reset values if an earlier step throws.
                        l_int_id = l_obj_catalogo.a_int_id;
                    }
                    else
                    {
                        l_str_respuesta = "schema|Es requerido el campo codigoInventario";
                    }
                }
                catch (Exception ex)
                {
                    l_str_respuesta = "schema|" + ex.Message;
                }

                l_job_outLog.Add(
                    l_obj_miscelaneaWS.f_job_armarRespuesta(
                    l_str_codigo,
                    l_str_respuesta,
                    l_int_id
                    )
                );

            }
            // One log entry per element of cat_catalogo_actividad, in input order.
            return l_job_outLog.ToString();
        }

        /// <summary>
        /// Counterpart of f_str_crearRepuestos for the cat_catalogo_tempario array, choosing
        /// between f_str_agregarTempario and f_str_actualizarTempario by the cat_catalogo lookup.
        /// </summary>
        public string f_str_crearTemparios(string p_str_request)
        {
            string l_str_respuesta = "";

            IMiscelaneaWS l_obj_miscelaneaWS = new MiscelaneaWS(
                            m_int_idUsuario,
                            m_str_eid,
                            m_str_uid
            );

            JObject l_job_request = JObject.Parse(p_str_request);
            JArray l_job_outLog = new JArray();

            foreach (JObject l_job_item in JArray.Parse(l_job_request.SelectToken("cat_catalogo_tempario").ToString()))
            {
                string l_str_codigo = null;
                int l_int_id = 0;

                try
                {
                    if (l_job_item.SelectToken("codigoInventario") != null && l_job_item.SelectToken("codigoInventario").ToString() != "")
                    {
                        samcore.ICatalogo l_obj_catalogoTempario = FabricaCatalogo.f_obj_crearcata(
                            m_int_idUsuario,
                            m_str_eid,
                            m_str_uid
                        );

                        cat_catalogo_tempario l_obj_catalogo;
                        // The lookup asks only for the id column and the code only uses the row
                        // count, so any number of matches greater than zero means update.
                        if (a_consultaBD.f_dtt_datosXtabla("cat_catalogo", "codigoInventario = '" + l_job_item.SelectToken("codigoInventario").ToString().Replace("'", "''") + "'", "id", m_str_eid).Rows.Count == 0)
                        {
                            l_str_respuesta = l_obj_catalogoTempario.f_str_agregarTempario(l_job_item, out l_obj_catalogo);
                        }
                        else
                        {
                            l_str_respuesta = l_obj_catalogoTempario.f_str_actualizarTempario(l_job_item, out l_obj_catalogo);
                        }

                        if (l_str_respuesta == "")
                        {
                            // The status holds the code stored on the catalog object, which may
                            // differ in text from the codigoInventario logged as l_str_codigo.
                            l_str_respuesta = "ok|" + l_obj_catalogo.a_str_catalogo_codigo;
                        }

                        l_str_codigo = l_job_item.SelectToken("codigoInventario").ToString();
                        l_int_id = l_obj_catalogo.a_int_id;
                    }
                    else
                    {
                        l_str_respuesta = "schema|Es requerido el campo codigoInventario";
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions stay inside this item; the batch continues.
                    l_str_respuesta = "schema|" + ex.Message;
                }

                l_job_outLog.Add(
                    l_obj_miscelaneaWS.f_job_armarRespuesta(
                    l_str_codigo,
                    l_str_respuesta,
                    l_int_id
                    )
                );

            }
            return l_job_outLog.ToString();
        }
        /// <summary>
        /// Update-only counterpart for cat_catalogo_tempario: every item with a codigoInventario
        /// goes straight to f_str_actualizarTempario without checking cat_catalogo first.
        /// </summary>
        public string f_str_actualizarTemparios(string p_str_request)
        {
            string l_str_respuesta = "";

            IMiscelaneaWS l_obj_miscelaneaWS = new MiscelaneaWS(
                            m_int_idUsuario,
                            m_str_eid,
                            m_str_uid
            );

            JObject l_job_request = JObject.Parse(p_str_request);
            JArray l_job_outLog = new JArray();

            foreach (JObject l_job_item in JArray.Parse(l_job_request.SelectToken("cat_catalogo_tempario").ToString()))
            {
                string l_str_codigo = null;
                int l_int_id = 0;

                try
                {
                    if (l_job_item.SelectToken("codigoInventario") != null && l_job_item.SelectToken("codigoInventario").ToString() != "")
                    {

                        // Factory call and update chained in one expression, with the out variable
                        // declared inline.
                        l_str_respuesta = FabricaCatalogo.f_obj_crearcata(
                            m_int_idUsuario,
                            m_str_eid,
                            m_str_uid
                            ).f_str_actualizarTempario(l_job_item, out cat_catalogo_tempario l_obj_catalogo);

                        if (l_str_respuesta == "")
                        {
                            l_str_respuesta = "ok|" + l_obj_catalogo.a_str_catalogo_codigo;
                        }

                        l_str_codigo = l_job_item.SelectToken("codigoInventario").ToString();
                        // Read after a successful call; if it throws, the item is logged as
                        // schema| with the code already set and id 0.
                        l_int_id = l_obj_catalogo.a_int_id;
                    }
                    else
                    {
                        l_str_respuesta = "schema|Es requerido el campo codigoInventario";
                    }
                }
                catch (Exception ex)
                {
                    l_str_respuesta = "schema|" + ex.Message;
                }

                l_job_outLog.Add(
                    l_obj_miscelaneaWS.f_job_armarRespuesta(
                    l_str_codigo,
                    l_str_respuesta,
                    l_int_id
                    )
                );

            }
            // Returns the accumulated per-item entries as JSON text.
            return l_job_outLog.ToString();
        }

        /// <summary>
        /// Counterpart of f_str_crearRepuestos for the cat_catalogo_producto array, choosing
        /// between f_str_agregarProducto and f_str_actualizarProducto by the cat_catalogo lookup.
        /// </summary>
        public string f_str_crearProductos(string p_str_request)
        {
            string l_str_respuesta = "";

            IMiscelaneaWS l_obj_miscelaneaWS = new MiscelaneaWS(
                            m_int_idUsuario,
                            m_str_eid,
                            m_str_uid
            );

            JObject l_job_request = JObject.Parse(p_str_request);
            JArray l_job_outLog = new JArray();

            foreach (JObject l_job_item in JArray.Parse(l_job_request.SelectToken("cat_catalogo_producto").ToString()))
            {
                string l_str_codigo = null;
                int l_int_id = 0;

                try
                {
                    if (l_job_item.SelectToken("codigoInventario") != null && l_job_item.SelectToken("codigoInventario").ToString() != "")
                    {
                        samcore.ICatalogo l_obj_catalogoProducto = FabricaCatalogo.f_obj_crearcata(
                            m_int_idUsuario,
                            m_str_eid,
                            m_str_uid
                        );

                        cat_catalogo_producto l_obj_catalogo;
                        // Insert when no cat_catalogo row has this codigoInventario, update
                        // otherwise.
                        if (a_consultaBD.f_dtt_datosXtabla("cat_catalogo", "codigoInventario = '" + l_job_item.SelectToken("codigoInventario").ToString().Replace("'", "''") + "'", "id", m_str_eid).Rows.Count == 0)
                        {
                            l_str_respuesta = l_obj_catalogoProducto.f_str_agregarProducto(l_job_item, out l_obj_catalogo);
                        }
                        else
                        {
                            l_str_respuesta = l_obj_catalogoProducto.f_str_actualizarProducto(l_job_item, out l_obj_catalogo);
                        }

                        if (l_str_respuesta == "")
                        {
                            // A non-empty reply from either branch skips this and is logged
                            // verbatim as the status.
                            l_str_respuesta = "ok|" + l_obj_catalogo.a_str_catalogo_codigo;
                        }

                        l_str_codigo = l_job_item.SelectToken("codigoInventario").ToString();
                        l_int_id = l_obj_catalogo.a_int_id;
                    }
                    else
                    {
                        l_str_respuesta = "schema|Es requerido el campo codigoInventario";
                    }
                }
                catch (Exception ex)
                {
                    // Reported per item, so one bad product does not stop the rest of the batch.
                    l_str_respuesta = "schema|" + ex.Message;
                }

                l_job_outLog.Add(
                    l_obj_miscelaneaWS.f_job_armarRespuesta(
                    l_str_codigo,
                    l_str_respuesta,
                    l_int_id
                    )
                );

            }
            return l_job_outLog.ToString();
        }
        /// <summary>
        /// Update-only counterpart for cat_catalogo_producto: always calls f_str_actualizarProducto
        /// for items with a codigoInventario, with no existence lookup.
        /// </summary>
        public string f_str_actualizarProductos(string p_str_request)
        {
            string l_str_respuesta = "";

            IMiscelaneaWS l_obj_miscelaneaWS = new MiscelaneaWS(
                            m_int_idUsuario,
                            m_str_eid,
                            m_str_uid
            );

            JObject l_job_request = JObject.Parse(p_str_request);
            JArray l_job_outLog = new JArray();

            foreach (JObject l_job_item in JArray.Parse(l_job_request.SelectToken("cat_catalogo_producto").ToString()))
            {
                string l_str_codigo = null;
                int l_int_id = 0;

                try
                {
                    if (l_job_item.SelectToken("codigoInventario") != null && l_job_item.SelectToken("codigoInventario").ToString() != "")
                    {

                        // A new catalog object per item, used once and discarded.
                        l_str_respuesta = FabricaCatalogo.f_obj_crearcata(
                            m_int_idUsuario,
                            m_str_eid,
                            m_str_uid
                            ).f_str_actualizarProducto(l_job_item, out cat_catalogo_producto l_obj_catalogo);

                        if (l_str_respuesta == "")
                        {
                            l_str_respuesta = "ok|" + l_obj_catalogo.a_str_catalogo_codigo;
                        }

                        l_str_codigo = l_job_item.SelectToken("codigoInventario").ToString();
                        // The id from the updated object is what f_job_armarRespuesta receives for
                        // this entry.
                        l_int_id = l_obj_catalogo.a_int_id;
                    }
                    else
                    {
                        l_str_respuesta = "schema|Es requerido el campo codigoInventario";
                    }
                }
                catch (Exception ex)
                {
                    l_str_respuesta = "schema|" + ex.Message;
                }

                l_job_outLog.Add(
                    l_obj_miscelaneaWS.f_job_armarRespuesta(
                    l_str_codigo,
                    l_str_respuesta,
                    l_int_id
                    )
                );

            }
            // One entry per element of cat_catalogo_producto.
            return l_job_outLog.ToString();
        }

        /// <summary>
        /// Counterpart of f_str_crearRepuestos for the cat_catalogo_otro array, choosing between
        /// f_str_agregarOtro and f_str_actualizarOtro by the cat_catalogo lookup.
        /// </summary>
        public string f_str_crearOtros(string p_str_request)
        {
            string l_str_respuesta = "";

            IMiscelaneaWS l_obj_miscelaneaWS = new MiscelaneaWS(
                            m_int_idUsuario,
                            m_str_eid,
                            m_str_uid
            );

            JObject l_job_request = JObject.Parse(p_str_request);
            JArray l_job_outLog = new JArray();

            foreach (JObject l_job_item in JArray.Parse(l_job_request.SelectToken("cat_catalogo_otro").ToString()))
            {
                string l_str_codigo = null;
                int l_int_id = 0;

                try
                {
                    if (l_job_item.SelectToken("codigoInventario") != null && l_job_item.SelectToken("codigoInventario").ToString() != "")
                    {
                        samcore.ICatalogo l_obj_catalogoOtro = FabricaCatalogo.f_obj_crearcata(
                            m_int_idUsuario,
                            m_str_eid,
                            m_str_uid
                        );

                        cat_catalogo_otro l_obj_catalogo;
                        // Same lookup as the other crear methods: codigoInventario quoted with
                        // doubled single quotes, zero rows means add.
                        if (a_consultaBD.f_dtt_datosXtabla("cat_catalogo", "codigoInventario = '" + l_job_item.SelectToken("codigoInventario").ToString().Replace("'", "''") + "'", "id", m_str_eid).Rows.Count == 0)
                        {
                            l_str_respuesta = l_obj_catalogoOtro.f_str_agregarOtro(l_job_item, out l_obj_catalogo);
                        }
                        else
                        {
                            l_str_respuesta = l_obj_catalogoOtro.f_str_actualizarOtro(l_job_item, out l_obj_catalogo);
                        }

                        if (l_str_respuesta == "")
                        {
                            // Success becomes ok| plus the stored catalog code.
                            l_str_respuesta = "ok|" + l_obj_catalogo.a_str_catalogo_codigo;
                        }

                        l_str_codigo = l_job_item.SelectToken("codigoInventario").ToString();
                        l_int_id = l_obj_catalogo.a_int_id;
                    }
                    else
                    {
                        l_str_respuesta = "schema|Es requerido el campo codigoInventario";
                    }
                }
                catch (Exception ex)
                {
                    // Any failure for this item is recorded as schema|message and the loop
                    // continues.
                    l_str_respuesta = "schema|" + ex.Message;
                }

                l_job_outLog.Add(
                    l_obj_miscelaneaWS.f_job_armarRespuesta(
                    l_str_codigo,
                    l_str_respuesta,
                    l_int_id
                    )
                );

            }
            return l_job_outLog.ToString();
        }
        /// <summary>
        /// Update-only counterpart for cat_catalogo_otro: every item with a codigoInventario goes
        /// straight to f_str_actualizarOtro.
        /// </summary>
        public string f_str_actualizarOtros(string p_str_request)
        {
            string l_str_respuesta = "";

            IMiscelaneaWS l_obj_miscelaneaWS = new MiscelaneaWS(
                            m_int_idUsuario,
                            m_str_eid,
                            m_str_uid
            );

            JObject l_job_request = JObject.Parse(p_str_request);
            JArray l_job_outLog = new JArray();

            foreach (JObject l_job_item in JArray.Parse(l_job_request.SelectToken("cat_catalogo_otro").ToString()))
            {
                string l_str_codigo = null;
                int l_int_id = 0;

                try
                {
                    if (l_job_item.SelectToken("codigoInventario") != null && l_job_item.SelectToken("codigoInventario").ToString() != "")
                    {

                        // Chained factory and update call; the inline out variable is read only
                        // after it returns.
                        l_str_respuesta = FabricaCatalogo.f_obj_crearcata(
                            m_int_idUsuario,
                            m_str_eid,
                            m_str_uid
                            ).f_str_actualizarOtro(l_job_item, out cat_catalogo_otro l_obj_catalogo);

                        if (l_str_respuesta == "")
                        {
                            l_str_respuesta = "ok|" + l_obj_catalogo.a_str_catalogo_codigo;
                        }

                        l_str_codigo = l_job_item.SelectToken("codigoInventario").ToString();
                        // Code and id are logged together; both keep their reset values when the
                        // item fails validation or throws before this point.
                        l_int_id = l_obj_catalogo.a_int_id;
                    }
                    else
                    {
                        l_str_respuesta = "schema|Es requerido el campo codigoInventario";
                    }
                }
                catch (Exception ex)
                {
                    l_str_respuesta = "schema|" + ex.Message;
                }

                l_job_outLog.Add(
                    l_obj_miscelaneaWS.f_job_armarRespuesta(
                    l_str_codigo,
                    l_str_respuesta,
                    l_int_id
                    )
                );

            }
            // One entry per element of cat_catalogo_otro, returned as indented JSON text.
            return l_job_outLog.ToString();
        }

        /// <summary>
        /// Adds one warehouse row per object in the request's cat_catalogo_bodega array through an
        /// object built by FabricaBodega, logging one entry per item. Unlike the catalog methods
        /// there is no codigoInventario check and no existence lookup, so every item reaches
        /// f_str_agregarInventario and any field checks happen there.
        /// </summary>
        public string f_str_agregarInventario(string p_str_request)
        {
            string l_str_respuesta = "";

            IMiscelaneaWS l_obj_miscelaneaWS = new MiscelaneaWS(
                            m_int_idUsuario,
                            m_str_eid,
                            m_str_uid
            );

            JObject l_job_request = JObject.Parse(p_str_request);
            JArray l_job_outLog = new JArray();

            // A missing cat_catalogo_bodega key or a non-object element throws outside the try and
            // aborts the whole batch.
            foreach (JObject l_job_item in JArray.Parse(l_job_request.SelectToken("cat_catalogo_bodega").ToString()))
            {
                string l_str_codigo = null;
                int l_int_id = 0;

                try
                {
                    // A new warehouse object is built for each item; its reply is empty on
                    // success, otherwise it becomes the logged status unchanged.
                    l_str_respuesta = FabricaBodega.f_obj_obtenerBodega
                        (
                        m_int_idUsuario,
                        m_str_eid,
                        m_str_uid
                        ).f_str_agregarInventario(l_job_item, out cat_catalogo_bodega l_obj_catalogoBodega);

                    // Only on success are code and id filled; a non-empty reply is logged with a
                    // null code and id 0.
                    if (l_str_respuesta == "")
                    {
                        // The success status here is just "ok|" with nothing after it, unlike the
                        // catalog methods.
                        l_str_respuesta = "ok|";
                        // The log code joins id_catalogo and id_bodega with a pipe, e.g. 15 and 3
                        // give "15|3"; if either key is missing, SelectToken returns null and
                        // ToString throws, so the catch logs schema| even though the add call
                        // already returned.
                        l_str_codigo =  l_job_item.SelectToken("id_catalogo").ToString() + "|" + l_job_item.SelectToken("id_bodega").ToString();
                        l_int_id = l_obj_catalogoBodega.a_int_id;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from the factory, the add call or building the code become
                    // schema|message for this item only.
                    l_str_respuesta = "schema|" + ex.Message;
                }

                // Appended for every item, keeping one output entry per input object.
                l_job_outLog.Add(
                    l_obj_miscelaneaWS.f_job_armarRespuesta(
                    l_str_codigo,
                    l_str_respuesta,
                    l_int_id
                    )
                );

            }
            // Returns the per-item entries as JSON text.
            return l_job_outLog.ToString();
        }
    }
}
