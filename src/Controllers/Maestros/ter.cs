/*
 * Turns JSON batch requests into per-item calls on the client layer for third parties and price
 * lists. Each method parses the body, walks the array under ter_tercero or cat_listaPrecio, and
 * checks each item's key field. It then asks Fabricacliente for a client per item and lets that
 * client fill a ter_tercero or cat_listaPrecio through a ref argument. Every item yields one
 * response object, built by MiscelaneaWS from the key, a normalized message and the row id, so the
 * output array matches the input in order and length. Missing key fields become schema messages,
 * not exceptions.
 */
using System;
using capadatos;
using capadatos.samm_datos;
using samm_logica;
using Newtonsoft.Json.Linq;
using samcore;
using Controllers.Miscelanea;

namespace Controllers.Maestros
{
    public class ter : Iter
    {
        public int m_int_idUsuario { get; set; }
        public string m_str_eid { get; set; }
        public string m_str_uid { get; set; }

        /// <summary>
        /// Kept for the life of the instance; only the add method uses it, to check whether a
        /// tercero_nit already exists.
        /// </summary>
        protected ConsultaBD a_consultaBD = new ConsultaBD();


        public ter(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
        }


        public string f_str_agregarTerceros(string p_str_request)
        {
            string mensaje = "";
            // MiscelaneaWS gets the user's identity and is reused for every item in the batch.
            IMiscelaneaWS misC = new MiscelaneaWS(m_int_idUsuario, m_str_eid, m_str_uid);
            JObject request = JObject.Parse(p_str_request);
            JArray mensajes = new JArray();
            // The body must hold a ter_tercero key whose value is an array of objects; anything
            // else throws and aborts the whole batch.
            foreach (JObject resquestTercero in JArray.Parse(request.SelectToken("ter_tercero").ToString()))
            {
                int rowID = 0;
                // Stays null when tercero_nit is missing or empty, so such items are reported
                // without a key.
                string identifier = null;
                if (resquestTercero.SelectToken("tercero_nit") != null
                    && resquestTercero.SelectToken("tercero_nit").ToString() != "")
                {
                    identifier = resquestTercero.SelectToken("tercero_nit").ToString();

                    Iclientes cliente = Fabricacliente.obtenerCliente(m_int_idUsuario, m_str_eid, m_str_uid);

                    ter_tercero tt = new ter_tercero();

                    // Single quotes in the value are doubled before it goes into the filter, so
                    // a'b becomes a''b; zero matching rows sends the item to add, and any match
                    // sends it to update.
                    if(a_consultaBD.f_dtt_datosXtabla("ter_tercero",@"tercero_nit = '"+resquestTercero.SelectToken("tercero_nit").ToString().Replace("'", "''")+"'","id",m_str_eid).Rows.Count == 0)
                    {
                        mensaje = cliente.f_str_agregarTerceros(resquestTercero, ref tt);
                    }
                    else
                    {
                        mensaje = cliente.f_str_actualizarTerceros(resquestTercero, ref tt);
                    }
                    // Example: a client message "OK|x" or "" becomes "ok|" plus tt.a_str_tercero;
                    // any other text, such as an error message, passes through unchanged.
                    if (mensaje.ToLower().StartsWith("ok|") || mensaje == "") { mensaje = "ok|" + tt.a_str_tercero; }
                    // Taken from tt after the client call; items rejected for a missing
                    // tercero_nit report 0.
                    rowID = tt.a_int_id;
                }
                else
                {
                    mensaje = "schema|El campo tercero_nit es obligatorio";
                }
                mensajes.Add(misC.f_job_armarRespuesta(identifier, mensaje, rowID));
            }
            return mensajes.ToString();
        }

        /// <summary>
        /// Sends every item straight to the client's update path, with no existence check.
        /// </summary>
        public string f_str_actualizarTerceros(string p_str_request)
        {
            string mensaje = "";
            IMiscelaneaWS misC = new MiscelaneaWS(m_int_idUsuario, m_str_eid, m_str_uid);
            JObject request = JObject.Parse(p_str_request);
            JArray mensajes = new JArray();
            foreach (JObject resquestTercero in JArray.Parse(request.SelectToken("ter_tercero").ToString()))
            {
                int rowID = 0;
                string identifier = null;
                if (resquestTercero.SelectToken("tercero_nit") != null
                    && resquestTercero.SelectToken("tercero_nit").ToString() != "")
                {
                    Iclientes miTercero = Fabricacliente.obtenerCliente(m_int_idUsuario, m_str_eid, m_str_uid);
                    ter_tercero tt = new ter_tercero();
                    mensaje = miTercero.f_str_actualizarTerceros(resquestTercero, ref tt);
                    // Only an empty message counts as success here; a message that already starts
                    // with ok| is kept as the client wrote it.
                    if (mensaje == "") { mensaje = "ok|" + tt.a_str_tercero; }
                    rowID = tt.a_int_id;
                    identifier = resquestTercero.SelectToken("tercero_nit").ToString();
                }
                else
                {
                    mensaje = "schema|El campo tercero_nit es obligatorio";
                }
                mensajes.Add(misC.f_job_armarRespuesta(identifier, mensaje, rowID));
            }
            return mensajes.ToString();
        }

        public string f_str_agregarListaPrecio(string p_str_request)
        {
            string mensaje = "";
            IMiscelaneaWS misC = new MiscelaneaWS(m_int_idUsuario, m_str_eid, m_str_uid);
            JObject request = JObject.Parse(p_str_request);
            JArray mensajes = new JArray();
            // Requires a cat_listaPrecio array of objects in the body; otherwise the whole batch
            // throws.
            foreach (JObject revqestListaPrecio in JArray.Parse(request.SelectToken("cat_listaPrecio").ToString()))
            {
                int rowID = 0;
                if (revqestListaPrecio.SelectToken("listaPrecio_codigo") != null
                    && revqestListaPrecio.SelectToken("listaPrecio_codigo").ToString() != "")
                {
                    Iclientes miCliente = Fabricacliente.obtenerCliente(m_int_idUsuario, m_str_eid, m_str_uid);
                    cat_listaPrecio lp = new cat_listaPrecio();
                    mensaje = miCliente.f_str_agregarListaPrecio(revqestListaPrecio, ref lp);
                    // Example: an empty message becomes "ok|" plus lp.a_str_listaPrecio, while any
                    // non-empty message is returned as is.
                    if (mensaje.Equals("")) { mensaje = "ok|" + lp.a_str_listaPrecio; }
                    rowID = lp.a_int_id;
                }
                else
                {
                    mensaje = "schema|El campo listaPrecio_codigo es obligatorio";
                }
                // The key is read again after the call, so an item with an empty
                // listaPrecio_codigo reports "" as its identifier, while a missing one reports
                // null.
                string identifier = revqestListaPrecio.SelectToken("listaPrecio_codigo") != null
                    ? revqestListaPrecio.SelectToken("listaPrecio_codigo").ToString()
                    : null;
                mensajes.Add(misC.f_job_armarRespuesta(identifier, mensaje, rowID));
            }
            return mensajes.ToString();
        }

        public string f_str_actualizarListaPrecio(string p_str_request)
        {
            string mensaje = "";
            IMiscelaneaWS misC = new MiscelaneaWS(m_int_idUsuario, m_str_eid, m_str_uid);
            JObject request = JObject.Parse(p_str_request);
            JArray mensajes = new JArray();
            foreach (JObject revqestListaPrecio in JArray.Parse(request.SelectToken("cat_listaPrecio").ToString()))
            {
                int rowID = 0;
                if (revqestListaPrecio.SelectToken("listaPrecio_codigo") != null
                    && revqestListaPrecio.SelectToken("listaPrecio_codigo").ToString() != "")
                {
                    Iclientes miCliente = Fabricacliente.obtenerCliente(m_int_idUsuario, m_str_eid, m_str_uid);
                    cat_listaPrecio lp = new cat_listaPrecio();
                    mensaje = miCliente.f_str_actualizarListaPrecio(revqestListaPrecio, ref lp);
                    // Same normalization as in the add: an empty message becomes "ok|" plus
                    // lp.a_str_listaPrecio.
                    if (mensaje.Equals("")) { mensaje = "ok|" + lp.a_str_listaPrecio; }
                    rowID = lp.a_int_id;
                }
                else
                {
                    mensaje = "schema|El campo listaPrecio_codigo es obligatorio";
                }
                string identifier = revqestListaPrecio.SelectToken("listaPrecio_codigo") != null
                    ? revqestListaPrecio.SelectToken("listaPrecio_codigo").ToString()
                    : null;
                mensajes.Add(misC.f_job_armarRespuesta(identifier, mensaje, rowID));
            }
            // The whole batch comes back as one JSON array text, which TerController parses back
            // into a JArray.
            return mensajes.ToString();
        }

    }
}
