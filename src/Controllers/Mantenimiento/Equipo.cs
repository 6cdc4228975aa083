/*
 * Web-service layer for equipment maintenance. It turns JSON requests into calls on the samcore
 * equipment objects and turns their results back into JSON text. Every operation passes the same
 * user id, eid and uid given to the constructor to each factory, helper or insert it uses, so one
 * instance serves one caller context. Batch methods walk an input array and build one response
 * entry per item, so a bad item never stops the rest. The Ciber entry point reshapes its payload
 * and reuses the batch create path, or writes attribute values straight to the database.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using samcore;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using capadatos.samm_datos;

namespace Controllers.Mantenimiento
{
    /// <summary>
    /// Each public method builds its own samcore equipment object through FabricaEquipo, using the
    /// three context properties, so the properties must be set before any call.
    /// </summary>
    public class Equipo : IEquipo
    {
        public int m_int_idUsuario { get; set; }
        public string m_str_eid { get; set; }
        public string m_str_uid { get; set; }
        protected ConsultaBD consultaBD = new ConsultaBD();
        /// <summary>
        /// Stores the caller context (user id, eid, uid) that later calls read; nothing else is
        /// done here.
        /// </summary>
        public Equipo(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
        }
        /// <summary>
        /// Crear varios equipos
        /// </summary>
        /// <param name="p_str_request">request con la estructura del JSON</param>
        /// <returns>JObject</returns>
        public string f_str_crearEquipos(string p_str_request)
        {
            // Reassigned in both branches of every iteration, so a value from a previous item
            // never leaks into the next item's response.
            string resultado = "";

            Miscelanea.IMiscelaneaWS m_Miscelanea = new Miscelanea.MiscelaneaWS(m_int_idUsuario, m_str_eid, m_str_uid);

            JObject l_json = JObject.Parse(p_str_request);
            JArray l_response = new JArray();
            equ_equipo o_equipo_out = default;

            // The "equ_equipo" token is re-parsed as an array; if the request lacks it,
            // SelectToken returns null and the call throws before any item is processed.
            foreach (JObject l_equipo in JArray.Parse(l_json.SelectToken("equ_equipo").ToString()))
            {
                string serial = null;
                int id_equipo = 0;

                // A serial that is missing or empty is reported as a schema error for that item
                // only, and the item gets a null serial and id 0 in the response.
                if (l_equipo.SelectToken("equipo_serial") != null
                    && l_equipo.SelectToken("equipo_serial").ToString() != "")
                {
                    samcore.IEquipo o_equipo = FabricaEquipo.f_str_CrearEquipo(m_int_idUsuario, m_str_eid, m_str_uid);
                    // Decides between insert and update by looking for an existing row with this
                    // serial; single quotes are doubled so a serial such as O'Neil stays inside
                    // the SQL literal.
                    if (new ConsultaBD().f_dtt_datosXtabla("equ_equipo", "equipo_serial = "
                        + "'" + l_equipo.SelectToken("equipo_serial").ToString().Replace("'", "''") + "'",
                        "id", m_str_eid).Rows.Count == 0)
                    {
                        resultado = o_equipo.f_str_agregarEquipo(l_equipo, ref o_equipo_out);
                    }
                    else
                    {
                        resultado = o_equipo.f_str_actualizarEquipo(l_equipo, ref o_equipo_out);
                    }
                    // An empty string from add or update means success, and the response then
                    // carries "ok|" plus the equipment name from the output object.
                    if (resultado == "")
                    {
                        resultado = "ok|" + o_equipo_out.a_str_equipo;
                    }

                    serial = l_equipo.SelectToken("equipo_serial").ToString();
                    id_equipo = o_equipo_out.a_int_id;
                }

                else
                {
                    resultado = "schema|Es requerido el campo equipo_serial.";
                }

                // One entry is added per input item in input order, whether it succeeded or
                // failed.
                l_response.Add(m_Miscelanea.f_job_armarRespuesta(serial, resultado, id_equipo));
            }
            return l_response.ToString();
        }

        /// <summary>
        /// Equipment reported by the Ciber platform. {"values":[{codigoIdentificadorEquipo, codigo, direccion, ...}]} adds or
        /// updates each equipment by its serial (the identifier) through f_str_crearEquipos;
        /// {"atributosActualizados":[{llave, valor:[{valor, codigoAtributo, codigoIdentificadorEquipo}]}]} stores each value as
        /// the current one of that attribute (cat_atributo by code) of the equipment of that serial. One line per value.
        /// </summary>
        public string f_str_crearEquiposCiber(string p_str_request)
        {
            // The two payload shapes are exclusive: when "values" is an array, only equipment is
            // created or updated and any "atributosActualizados" in the same request are ignored.
            JObject l_json = JObject.Parse(p_str_request);
            // Maps each Ciber value onto the equ_equipo schema: the identifier becomes the serial,
            // codigo fills both equipo_codigo and equipo, and direccion becomes ubicacion; e.g.
            // {codigoIdentificadorEquipo:"S1", codigo:"B-7"} becomes {equipo_serial:"S1",
            // equipo_codigo:"B-7", equipo:"B-7"}.
            if (l_json["values"] is JArray l_jar_valores)
                return f_str_crearEquipos(new JObject { { "equ_equipo", new JArray(l_jar_valores.Select(v => new JObject {
                    { "equipo_serial", v["codigoIdentificadorEquipo"]?.ToString() }, { "equipo_codigo", v["codigo"] }, { "equipo", v["codigo"] }, { "ubicacion", v["direccion"] } })) } }.ToString());

            string resultado = "";
            // Flattens every "valor" array of every updated attribute into one sequence; a missing
            // "atributosActualizados" or "valor" yields nothing, so an empty request returns an
            // empty string.
            foreach (JToken l_valor in (l_json["atributosActualizados"] ?? new JArray()).SelectMany(a => a["valor"] ?? new JArray()))
            {
                int equipo = new ConsultaBD().f_int_buscarValor("equipo_serial", l_valor["codigoIdentificadorEquipo"]?.ToString(), "equ_equipo");
                int atributo = new ConsultaBD().f_int_buscarValor("atributo_codigo", l_valor["codigoAtributo"]?.ToString(), "cat_atributo");
                // A 0 from either lookup is treated as not found, and the line gets an error entry
                // while the loop moves on to the next value.
                if (equipo == 0 || atributo == 0)
                {
                    resultado += "error|No existe el equipo " + l_valor["codigoIdentificadorEquipo"] + " o el atributo " + l_valor["codigoAtributo"] + Environment.NewLine;
                    continue;
                }
                // Switches off the current values of this equipment and attribute, touching only
                // rows whose work-order and technical-report ids are 0. It runs before the insert
                // so the newly added row is not switched off with them.
                capadatos.samm_datos.tablas.f_lng_ejecutarNoConsulta("update equ_equipoAtributo set active = 0 where id_equipo = @p0 and id_atributo = @p1 and [id_documento.ot] = 0 and id_reporteTecnico = 0",
                    equipo, atributo);
                // Inserts the new value with the caller's uid, eid and user id as creator, so each
                // call keeps a history of rows instead of overwriting one.
                capadatos.samm_datos.tablas.f_lng_ejecutarNoConsulta("insert into equ_equipoAtributo (id_equipo, id_atributo, equipoAtributo, uid, eid, id_usuario_creo) values (@p0, @p1, @p2, @p3, @p4, @p5)",
                    equipo, atributo, l_valor["valor"]?.ToString(), m_str_uid, m_str_eid, m_int_idUsuario);
                // Success lines have the form "ok|serial|attributeCode", one per value, each ended
                // by Environment.NewLine.
                resultado += "ok|" + l_valor["codigoIdentificadorEquipo"] + "|" + l_valor["codigoAtributo"] + Environment.NewLine;
            }
            return resultado;
        }


        /// <summary>
        /// actualizar varios equipos
        /// </summary>
        /// <param name="p_str_request">request con la estructura del JSON</param>
        /// <returns>JObject</returns>
        public string f_str_actualizarEquipos(string p_str_request)
        {

            // Same per-item flow as f_str_crearEquipos, except there is no existence check: every
            // item with a serial goes straight to update.
            string resultado = "";

            Miscelanea.IMiscelaneaWS m_Miscelanea = new Miscelanea.MiscelaneaWS(m_int_idUsuario, m_str_eid, m_str_uid);


            JObject l_json = JObject.Parse(p_str_request);
            JArray l_response = new JArray();
            equ_equipo o_equipo_out = default;

            foreach (JObject l_equipo in JArray.Parse(l_json.SelectToken("equ_equipo").ToString()))
            {
                string serial = null;
                int id_equipo = 0;

                if (l_equipo.SelectToken("equipo_serial") != null
                    && l_equipo.SelectToken("equipo_serial").ToString() != "")
                {
                    // An empty result means the update succeeded; any other text is passed on as
                    // the error for this item.
                    resultado = FabricaEquipo.f_str_CrearEquipo(m_int_idUsuario, m_str_eid, m_str_uid).f_str_actualizarEquipo(l_equipo, ref o_equipo_out);
                    if (resultado == "")
                    {
                        resultado = "ok|" + o_equipo_out.a_str_equipo;
                    }

                    serial = l_equipo.SelectToken("equipo_serial").ToString();
                    id_equipo = o_equipo_out.a_int_id;
                }

                else
                {
                    resultado = "schema|Es requerido el campo equipo_serial.";
                }

                l_response.Add(m_Miscelanea.f_job_armarRespuesta(serial, resultado, id_equipo));
            }
            return l_response.ToString();
        }

        /// <summary>
        /// consultar el JSON de un equipo
        /// </summary>
        /// <param name="p_str_serial">numero de serie de un equipo</param>
        /// <returns>JObject</returns>
        public string f_str_consultarEquipo(string p_str_serial)
        {
            // Builds either {"equ_equipo": {...}} for a found equipment or a single schema error
            // entry when nothing comes back.
            JObject l_jsonResponse = new JObject();
            Miscelanea.IMiscelaneaWS m_Miscelanea = new Miscelanea.MiscelaneaWS(m_int_idUsuario, m_str_eid, m_str_uid);

            List<string> principales = new List<string>();
            List<string> auxiliares = new List<string>();

            samcore.IEquipo equipo = FabricaEquipo.f_str_CrearEquipo(m_int_idUsuario, m_str_eid);

            JObject l_jsonEqu = equipo.f_job_obtenerEquipo_CamposMostrarApi(p_str_serial);

            // Splits the returned keys by the "_aux" suffix; only the count of non-auxiliary keys
            // decides whether the equipment exists.
            foreach (KeyValuePair<string, JToken> campos in l_jsonEqu)
            {
                if (!campos.Key.EndsWith("_aux"))
                {
                    principales.Add(campos.Key);
                }
                else
                {
                    auxiliares.Add(campos.Key);
                }
            }

            if (principales.Count > 0)
            {
                // Needs an "id" key in the returned fields to pick the image, then adds the image,
                // the fields to highlight ("equipo,ubicacion") and the equipment's attribute list.
                l_jsonEqu.Add("imagen", f_str_imagen((int)l_jsonEqu["id"]));
                l_jsonEqu.Add("_resaltados", "equipo,ubicacion");
                l_jsonEqu.Add("equ_equipoAtributo", JArray.FromObject(equipo.f_job_atributosEquipo(p_str_serial).SelectToken("equ_equipoAtributo")));
                l_jsonResponse.Add("equ_equipo", l_jsonEqu);
            }
            else
            {
                l_jsonResponse = m_Miscelanea.f_job_armarRespuesta(p_str_serial, "schema|No existe el equipo", 0);
            }

            return l_jsonResponse.ToString();
        }

        /// <summary>
        /// Returns the checklist of the given equipment id as JSON array text, through the services
        /// object built for the same caller context.
        /// </summary>
        public string f_obtenerChecklistXEquipo(int p_int_idEquipo)
        {
            return FServicios.getServicios(m_str_eid, m_str_uid, m_int_idUsuario).f_jar_obtenerListaChequeoXEquipo(p_int_idEquipo).ToString();
        }

        /// <summary>
        /// The request is a bare JSON array of equipment-attribute objects, and each one is created
        /// in parallel.
        /// </summary>
        public JObject f_job_registrarVariable(string p_str_request)
        {
            JArray t_jar_respuesta = new JArray();
            var t_job_request = JArray.Parse(p_str_request);
            var t_equipo = FabricaEquipo.f_str_CrearEquipo(m_int_idUsuario, m_str_eid, m_str_uid);
            Parallel.ForEach(t_job_request, t_job_equipoAtributo =>
            {
                var v_tup_respuesta = t_equipo.f_str_crearEquipoAtributo(JObject.Parse(t_job_equipoAtributo.ToString()), out var t_equ_equipoAtributo);

                // The response key names the item by id_equipo and id_atributo; the new row id is
                // included only when the result is respuesta.ok, and otherwise it is the default
                // 0.
                var t_job_item = Miscelanea.MiscelaneaWS.f_job_definirRespuesta($"id_equipo=[{t_job_equipoAtributo["id_equipo"]}] & id_atributo=[{t_job_equipoAtributo["id_atributo"]}]",
                                                                                    v_tup_respuesta.Item2, v_tup_respuesta.Item1 == respuesta.ok ? t_equ_equipoAtributo.a_int_id : default);
                // JArray is not synchronised, so adds from parallel workers are serialised here;
                // entry order follows completion, not request order.
                lock (t_jar_respuesta)
                {
                    t_jar_respuesta.Add(t_job_item);
                }
            });
            return new JObject() { { "respuesta", t_jar_respuesta } };
        }

        /// <summary>
        /// Same parallel pattern as f_job_registrarVariable, but it saves characteristics and
        /// always reports the output object's id, whatever the result.
        /// </summary>
        public JObject f_job_guardarCaracteristica(string p_str_request)
        {
            JArray t_jar_respuesta = new JArray();
            var t_job_request = JArray.Parse(p_str_request);
            var t_equipo = FabricaEquipo.f_str_CrearEquipo(m_int_idUsuario, m_str_eid, m_str_uid);
            Parallel.ForEach(t_job_request, t_job_equipoAtributo =>
            {
                var v_tup_respuesta = t_equipo.f_guardarCaracteristicas((JObject)t_job_equipoAtributo, out var t_equ_equipoAtributo);

                var t_job_item = Miscelanea.MiscelaneaWS.f_job_definirRespuesta($"id_equipo=[{t_job_equipoAtributo["id_equipo"]}] & id_atributo=[{t_job_equipoAtributo["id_atributo"]}]",
                                                                                    v_tup_respuesta.Item2, t_equ_equipoAtributo.a_int_id);
                // Serialises adds from the parallel workers; entries come out in completion order.
                lock (t_jar_respuesta)
                {
                    t_jar_respuesta.Add(t_job_item);
                }
            });
            return new JObject() { { "respuesta", t_jar_respuesta } };
        }

        /// <summary>
        /// consula la imagen de un equipo(si no tiene la imagen de ficha tecnica del equipo)
        /// </summary>
        /// <param name="p_int_id_equipo">id del equipo</param>
        /// <returns>string</returns>
        private string f_str_imagen(int p_int_id_equipo)
        {
            //imagen por default
            string t_str_rutaImagen = "data:image/jpeg;base64,/9j/4AAQSkZJRgABAQEASABIAAD/2wBDAAYEBAQFBAYFBQYJBgUGCQsIBgYICwwKCgsKCgwQDAwMDAwMEAwODxAPDgwTExQUExMcGxsbHCAgICAgICAgICD/2wBDAQcHBw0MDRgQEBgaFREVGiAgICAgICAgICAgICAgICAgICAgICAgICAgICAgICAgICAgICAgICAgICAgICAgICD/wAARCABYAIoDAREAAhEBAxEB/8QAGwAAAwEBAQEBAAAAAAAAAAAAAgMEAQUABgf/xAA/EAABAgIHBQQIBAYCAwAAAAABAhEDIQQSMUFRYfAAIkJxgRORofEFFCMyUrHB0WJykuEVM0OCovJEU2PC0v/EABQBAQAAAAAAAAAAAAAAAAAAAAD/xAAUEQEAAAAAAAAAAAAAAAAAAAAA/9oADAMBAAIRAxEAPwD9f9bjKUfanv1gdWBpj0j/ALD3614BgpkRUq6nFs/LDU2BnrERLus9+wWQo5EHeJra1qYHDiqKROeta3g2urE679f5AuLHigBKJrVIEmQzz11AExVpilNdRASL8+usdghpPpSMiCplPErqSmqbh1yx51ZsHMVTKaCQqkxMVe0UMX+H8WHRvZB71z0gf+RFD4qVm7+41+H9reyCkUinNOkRP1HPNP06cAEY9M/74me8Rj+X6dG3A31ilv8Az4n6jny+nTgDVUuPDhriRI0WogOrebng19rNk26E59PAWqjyt32xf4W91VrNe1VVQOtCpdJMJB7WIHAkSoeBq/LYOcujJCjVLa6YaYVQ92cYFird1yw8uAC9Uq2KbXTDyYVQW64UXfdSfk3dhoDcCiDTkrDAVWF+hhpiwUwKSVLq61rHYKoiwlJUTITOtfcEwjWPaq94yD3Dlc9+hsArJEQqy2CJVFKohiKiqJuGGm0wqhh9GoUHERQVrBsB+zJqhn8MqJrdpZPD7WMP23aoehwgUmoZi7TYeTboKK0p6Xab4fC5twGohWEyTrlh5cIDFhJiUKIxCFY8r+FmbKy1JEg4J9mWsq9Gb9DN2f4Wq8NX2AfVQRVgoFjJAay7Dd+WwIUmKDbLXLX+ICqDSCisOhOXd9OnCDRGEgsEfL6YamwZGVCUQKr+GrNNIOfDUtNm7VLPyll8OVlzezA4UaKmYigNb0teSfhL2WGzgBqqTHWmquI4veX/AM4HC+zgAayxxeP+uBw6cAVwFxFjfL1ZJy+V+rgDdgJNh2AlATJw2BdHgQ+CSc5ZWDl9NgmXDQYhAIGEv3Hw+GW6HvV4hYVgGIMgbrsPK6VUAXQ4pQUw4oSS0yMOTYXNk0qoQfwSlVwe1RdjlgE2Nc3uybc7IO2kVUhOEtWbBBGpEREWIK5KOFrvlgb+stwLaLHSujKD2XeGTMR5WbBPEUxDizX01whikRlLBhmrc+m1/iApoVMU5SkVXmqz7TkPCyVQJVIFFLREe/YQb0j+0cOVgsA9mALiw4QnJs2s/SzVTgzXVfZg6AhEV6hUCmdUhrP0tZlZcU7gW0CDGQhXa1Ul5B8O7Dy90BsKgxURa/aVhOWtf41QpAIBfYBWslQQk71/5eewUw1wwLbB4a1iDvZTVIkWmR8Z6x4g4PpiJvIRWKQuyrlP5A3vfdWQEdeJRVAmkFmc1rBfN6rMxwvsA9kDv4hFAiKrCQ3AQ03vdrkm0iw2TqB04SlGEgqkopBIz61T4DYOcmBUpBVFVXhuWTZ45VejZDswbQzChmJCSKqRMXDDJmbTMkERIy0khB8MD0+HKy5twMo9LpCQZTTLXu4HDpMQwpheky9SIkjO7xbXJVUAimBSUKT2hhrCgEu7OJu0jJjZhcU7oQR6KpC6qVAqJ3QD/pZUxHu8LAwgqoaDRi8doYAtLWdAGDJykLmZAXJpVGb+YA1rysfFrKp7jhIMpVJ7OBEXCWkLTZYQJzfuLzHMWgObRad6QixgIi/Zi2QtGMk/CXsvkJiEHQhJCYionGr3idDDTboVdsr9tgNMZwxstUXn12Dl+k0FdJhkCshA62j7PaLMqyAUqhQIqApRUko/skGIwb3bmsuKRUAxQocBEo1VAt4QGDcNVmAuZmuZNQOjCSEQkIEgkAAWWZS+WwTKSozJZi+u7y4QPsYYev7o6WdzWauDFID7qBkdNh8ugTKgxCAagZNrEdwsZquVgs4AmAiIjLUsKJ1+XDKy5vZBXQwhUc/+MWGX2+HKzJkBWYMJRBUkSvwbyHd3AFajKcEBkvvYFOeTdGykC1+jqBEsSzfAqqzcrGq9GHwhgQfQUD+nEUlrMJflZvdFllzVUVA2H6MiQA0JY+Xyqi65rGDCrUDRRaWJG+yr8pN9OkqgAo0mGQyqgNygf25/b+mG+uRw6VwiUn4T/r9Om9UB0OOKoZBQBIAys7m1YxqgRig6w7sNcIePZNMWX8u7Dwy3QqQAlIAkAGAs+2wQqiRiSAW5Dywy6cACE0mIkAqVVvbdyuq/TpwAcekJhAgyIHL7YZdGNUDgoNpMixq2N8sNcIN7NODa/bVwamGExu0ybXdq4G7uLHPQ2DEQikmoUt3FvLYMVCPHDfMMcL+YHhsC6kIWKKcnOZsOu6QbUiixb/mGWVXnqQZWjC1AP5T9214B71mrbWSM7NauLBiY0NbkkPnb9Ph8O4C7OH8Lcta+QYYSbpa6YauADAEm8JfbDVwUJDJAw1lsHpCwbALhK+dmtfYFUmHDiCY3rjpsNM4AYTpIQ26Bbptf4g7WtfsHlKSlJUosBMnWvoGvsCxS4BJTXYgtOVj/AGPccCwPCzcdgyItSkmtsHOUqIiaVMNcsMujbgHDpUZpz10wy6TqA4UpPEltdMNMWDVdkuHuje7j9MPC5pBGqOmCswzEqqAsMseVyThYbG3AcKSu8d2hh5TqAcSkKhkKaWuWGp1QqQSUJOI1h8tg8QdgBZFWewTrixBZ46GHlwgSVEJdcmtOmw8uEGA4aby1cHlpCkty8C/01cHnCAMNcteAc6JDWIhqqdiTVfA1hJXI3iy5h2YN9H1kxSkiqAmywZeHLwqoC82bBGodNdMPJt0MRDIs18sMujbgExGvLDybdB0ENryw1cE8egoiR+1bfBd9flHcMAUB6PRYq2qmqoauq4ZdJFATqolMG8VlTa/D9OkuzDrQ/wCWm6QlpvlsGKJx1rWALKta19AAora8sNNuhLGoUUj3z0l8quGXRhUCdNHj0f8AlrqtcbJfpFgy6MOyCgekFoDRk1fx3f8ArY2WMmVUCuBFhrhiqp2uvlKyTTB7rmkHlQEKt+32w00gyHA7Myswu+muQqhRw7BEq3X7YeTboMh2ctZYeXCDNasw1cBoE9a13A1MMHYM7E7BhQobBuwZ2UW5Byly+41YGiDELbhyly+42DBAXwoPdy+42D3YxfhPdy+42Ba6PFUJIL3SOTYZasCc0CMWqoVc0jk2GXhZKqEivRlISQUQ1A3VQcsKv4cLrGHZgcNfpVBAMBcVJ/CXm2ScRh0D9mHRhpjqAeEoPkcuWI1YBhESp7p7jlyxGwQRe3B9nBiKw3Tk2GIw6NuAmEr0jWA9XWU3bpy/LiMOk+zC6CIywPZLH9py5Yj9uEHohRDwKykdXjYDTDi/Ce7WOwMAifCS+Wsdg2qs8J7tY7B71Slq3kwYhSZghJ2D/9k=";

            // The base folder comes from the ubicacionSitioPrincipal app setting; if the setting
            // is absent the path starts at "\archivos\".
            string t_str_dir = ConfigurationManager.AppSettings["ubicacionSitioPrincipal"] + "\\archivos\\";
            int id = p_int_id_equipo;
            // For ids of 0 or below, no folder is read and the default image is returned.
            if (id > 0)
            {
                string ruta = t_str_dir + "equ_equipo\\" + id + "\\principal\\";
                // A folder holding zero files, or more than one, counts as no image, so the lookup
                // falls through to the next step.
                if (Directory.Exists(ruta) && Directory.GetFiles(ruta).Length == 1)
                {
                    // With exactly one file, joining the list gives just that path.
                    byte[] bytes = File.ReadAllBytes(String.Join(" ", Directory.GetFiles(ruta)));
                    t_str_rutaImagen = String.Format("data:image/png;base64,{0}", Convert.ToBase64String(bytes));
                }
                else
                {
                    // Loads the equipment record only to read its catalogue id, which names the
                    // fallback folder.
                    int e_id_catalogo = new equ_equipo(id, m_int_idUsuario).a_int_id_catalogo_equipo;
                    string ruta2 = t_str_dir + "cat_catalogo_equipo\\" + e_id_catalogo + "\\principal\\";
                    if (Directory.Exists(ruta2) && Directory.GetFiles(ruta2).Length == 1)
                    {
                        byte[] bytes = File.ReadAllBytes(String.Join(" ", Directory.GetFiles(ruta2)));
                        t_str_rutaImagen = String.Format("data:image/png;base64,{0}", Convert.ToBase64String(bytes));
                    }
                }
            }

            return t_str_rutaImagen;
        }

        /// <summary>
        /// Renames a JSON property in place. It accepts either the property itself or a value whose
        /// parent is a property; a null token, a property with no parent, or a value outside a
        /// property all throw.
        /// </summary>
        private void Rename(JToken token, string newName)
        {
            if (token == null)
            {
                throw new ArgumentNullException("token", "Cannot rename a null token");
            }

            JProperty parent;
            if (token.Type == JTokenType.Property)
            {
                if (token.Parent == null)
                {
                    throw new InvalidOperationException("Cannot rename a property with no parent");
                }
                parent = (JProperty)token;
            }
            else
            {
                if (token.Parent == null || token.Parent.Type != JTokenType.Property)
                {
                    throw new InvalidOperationException("This token's parent is not a JProperty; cannot rename");
                }
                parent = (JProperty)token.Parent;
            }

            JToken child = parent.Value;
            // Detaches the value from the old property so the same token can be attached to the
            // new one.
            parent.Value = null;
            JProperty newProperty = new JProperty(newName, child);
            // Replace puts the new property where the old one was, so key order in the parent
            // object is kept.
            parent.Replace(newProperty);
        }

        /// <summary>
        /// consulat los campos de la ficha tecnica
        /// </summary>
        /// <param name="p_idCatalogoEquipo">Identificacion del catalogo</param>
        /// <returns>string</returns>
        public string f_str_consultarCampos(string p_idCatalogoEquipo)
        {
            // Only a positive integer id is accepted; text such as "abc", "0" or "-3" gets the
            // schema error response.
            int t_int_idCatalogo = -1;
            if (int.TryParse(p_idCatalogoEquipo, out t_int_idCatalogo) && t_int_idCatalogo > 0)
            {
                JArray l_camposAtributos = new JArray();
                IAtributo atributo = samcore.FabricaAtributo.f_obj_obtenerAtributo(m_int_idUsuario, m_str_eid, m_str_uid);

                // "principales" lists the column fields of the equ_equipo table, and "atributos"
                // lists the attributes defined for the given catalogue.
                l_camposAtributos = new samcore.Miscelanea().f_jar_listarCamposXTabla("equ_equipo");

                return new JObject() //se crea el json
                {
                    { "principales", l_camposAtributos},
                    { "atributos", atributo.f_jar_listarAtributosEquipo(t_int_idCatalogo)}
                }.ToString();

            }
            else
            {
                return new Miscelanea.MiscelaneaWS(m_int_idUsuario, m_str_eid, m_str_uid).f_job_armarRespuesta(null, "schema|No existe el id_catalogo.equipo " + p_idCatalogoEquipo).ToString();
            }
        }

        /// <summary>
        /// registra dispositivo evento
        /// </summary>
        /// <param name="p_str_request">request con la estructura del JSON</param>
        /// <returns>JObject</returns>
        public string f_str_registrarEvento(string p_str_request)
        {
            string resultado = "";

            Miscelanea.IMiscelaneaWS m_Miscelanea = new Miscelanea.MiscelaneaWS(m_int_idUsuario, m_str_eid, m_str_uid);


            JObject l_json = JObject.Parse(p_str_request);
            JArray l_response = new JArray();

            // Like the other batch methods, this throws if "dis_evento" is missing and otherwise
            // answers once per event, in input order.
            foreach (JObject l_evento in JArray.Parse(l_json.SelectToken("dis_evento").ToString()))
            {
                // codigo is optional and only labels the response; a missing code leaves it null
                // without making the item fail.
                string codigo = null;
                // Stays -1 when the evento field is missing, which tells that case apart in the
                // response from a failed registration.
                int id_registro = -1;

                if (l_evento.SelectToken("codigo") != null
                    && l_evento.SelectToken("codigo").ToString() != "")
                {
                    codigo = l_evento.SelectToken("codigo").ToString();
                }

                if (l_evento.SelectToken("evento") != null
                    && l_evento.SelectToken("evento").ToString() != "")
                {
                    resultado = FabricaEquipo.f_str_CrearEquipo(m_int_idUsuario, m_str_eid, m_str_uid).f_str_registrarEvento(l_evento);
                    // A numeric result is the new record id: "125" becomes "ok|" with id 125. Any
                    // other text is kept as the error, and TryParse sets the id to 0.
                    if (Int32.TryParse(resultado, out id_registro))
                    {
                        resultado = "ok|";
                    }
                }

                else
                {
                    resultado = "schema|Es requerido el campo evento.";
                }

                l_response.Add(m_Miscelanea.f_job_armarRespuesta(codigo, resultado, id_registro));
            }
            return l_response.ToString();
        }
        /// <summary>
        /// retornar la configuracion de un equipo
        /// </summary>
        /// <param name="t_idEquipo"></param>
        /// <returns></returns>
        public string f_str_configuracionVariables(int t_idEquipo)
        {
            return FabricaEquipo.f_str_CrearEquipo(m_int_idUsuario, m_str_eid, m_str_uid)
                .f_jar_variablesEquipo(t_idEquipo).ToString();
        }
        /// <summary>
        /// listar los equipos
        /// </summary>
        /// <param name="id_usuario"></param>
        /// <returns></returns>
        public string f_str_listarEquipos(int id_usuario)
        {
            string t_str_respuesta = "";
            try
            {
                // The user id is an int, so it is formatted into the command as a bare number.
                t_str_respuesta = JsonConvert.SerializeObject(tablas.f_dtt_ejecutarcomando(String.Format("execute mob_consultarEquipos  {0} ", id_usuario)), Formatting.Indented);
            }
            catch (Exception e)
            {

                throw e;
            }
            return t_str_respuesta;
        }
    }
}
