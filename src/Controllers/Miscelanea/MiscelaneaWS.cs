using Newtonsoft.Json.Linq;
using System;
using System.Configuration;
using System.Data;
using System.Net;
using System.Reflection;
using System.Web;
using System.Web.Http;

namespace Controllers.Miscelanea
{
    /// <summary>
    /// Capa de datos encargada de los procesos de Miscelanea
    /// </summary>
    public class MiscelaneaWS : IMiscelaneaWS
    {

        /// <summary>
        /// ID del usuario que está realizando la acciòn
        /// </summary>
        public int m_int_idUsuario { get; set; }
        public string m_str_eid { get; set; }
        public string m_str_uid { get; set; }

        /// <summary>
        /// Constructor por default
        /// </summary>
        public MiscelaneaWS()
        {
        }
        /// <summary>
        /// Constructor que recibe todos los parámetros
        /// </summary>
        /// <param name="p_int_idUsuario">ID del usuario que está realizando la acción</param>
        /// <param name="p_str_eid">Id de sesión de usuario, obtenido de EnterAssit</param>
        /// <param name="p_str_uid">userid de EnterAssist</param>
        public MiscelaneaWS(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
        }


        /// <summary>
        /// Arma la respuesta con el string enviado como descripción, sin código y con id 0
        /// </summary>
        /// <param name="p_str_descripcion">Descripción con su prefijo (ERROR|, SCHEMA|, etc.)</param>
        /// <returns>JObject con el mensaje:
        ///     {
        ///         "respuesta": codigo de estado,
        ///         "codigo": null,
        ///         "descripcion": "p_str_descripcion",
        ///         "id": 0
        ///     }
        /// </returns>
        public static JObject f_job_armarRespuestaError(string p_str_descripcion)
        {
            // The static helpers create a throwaway instance only to reach f_job_armarRespuesta.
            // The user fields stay at their defaults.
            return new MiscelaneaWS().f_job_armarRespuesta( null, p_str_descripcion, 0);
        }

        public static JArray f_jar_armarRespuestaError(string p_str_descripcion)
        {
            // The reply object is serialized and parsed again so it becomes the only element of a
            // JSON array.
            return JArray.Parse("[" + new MiscelaneaWS().f_job_armarRespuesta(null, p_str_descripcion, 0) + "]");
        }

        /// <summary>
        /// le antecede el prefijo ok| (si no lo tiene)
        /// a la cadena enviada y arma la respuesta
        /// </summary>
        /// <param name="p_str_descripcion">Descripciòn del mensaje</param>
        /// <returns>JObject con el mensaje:
        ///     {
        ///         "respuesta": 200,
        ///         "codigo": null,
        ///         "descripcion": "p_str_descripcion",
        ///         "id": 0
        ///     }
        /// </returns>
        public static JObject f_job_armarRespuestaExitosa(string p_str_descripcion = "")
        {
            // This check is case-sensitive, unlike the one in f_job_armarRespuesta. "OK|listo"
            // becomes "ok|OK|listo", and only the first prefix is removed, so the reply's
            // descripcion is "OK|listo". Passing null throws.
            if (!p_str_descripcion.StartsWith("ok|"))
            {
                p_str_descripcion = "ok|" + p_str_descripcion;
            }
            return new MiscelaneaWS().f_job_armarRespuesta(null, p_str_descripcion, 0);
        }


        /// <summary>
        /// Arma un JObject para responder a alguna llamada
        /// </summary>
        /// <param name="p_str_codigo">codigo que acompañará la respuesta (no implica un error)</param>
        /// <param name="p_str_descripcion">OK|, ERROR| o INFO|</param>
        /// <param name="p_int_id">id relevante (para cuando solo se regresa el id de un registro insertado)</param>
        /// <returns>JObject con el mensaje:
        ///     {
        ///         "respuesta": 200,
        ///         "codigo": "p_str_codigo",
        ///         "descripcion": "p_str_descripcion",
        ///         "id": p_int_id
        ///     }       
        /// </returns>
        public static JObject f_job_definirRespuesta(string p_str_codigo,string p_str_descripcion, int p_int_id)
        {
            return new MiscelaneaWS().f_job_armarRespuesta(p_str_codigo, p_str_descripcion, p_int_id);
        }

        /// <summary>
        /// Arma un JObject para responder a alguna llamada
        /// </summary>
        /// <param name="p_str_codigo">codigo que acompañará la respuesta (no implica un error)</param>
        /// <param name="p_str_descripcion">OK|, ERROR| o INFO|</param>
        /// <param name="p_int_id">id relevante (para cuando solo se regresa el id de un registro insertado)</param>
        /// <returns>JObject con el mensaje:
        ///     {
        ///         "respuesta": 200,
        ///         "codigo": "p_str_codigo",
        ///         "descripcion": "p_str_descripcion",
        ///         "id": p_int_id
        ///     }       
        /// </returns>
        public JObject f_job_armarRespuesta(string p_str_codigo,string p_str_descripcion, int p_int_id = 0)
        {
            int intRespuesta = 0; //está es la respuesta que acompañará ese mensaje
            // Prefix matching ignores case, and the matched prefix is cut by its own length. For
            // example, "ERROR|falta dato" gives respuesta 401 and descripcion "falta dato". A null
            // description throws before any branch runs.
            if (p_str_descripcion.ToLower().StartsWith("ok|")){ // éxito: todo procedió normalmente
                intRespuesta = (Int32)HttpStatusCode.OK;//200;
                p_str_descripcion = p_str_descripcion.Substring(3, p_str_descripcion.Length - 3);
            }else if (p_str_descripcion.ToLower().StartsWith("error|")){ //fallo: error interno en un try-catch (hay que arreglar algo)
                intRespuesta = (Int32)HttpStatusCode.Unauthorized;//401;
                p_str_descripcion = p_str_descripcion.Substring(6, p_str_descripcion.Length - 6);
            }
            else if (p_str_descripcion.ToLower().StartsWith("schema|")){ //datos tienen el formato incorrecto
                intRespuesta = (Int32)HttpStatusCode.BadRequest;//400;
                p_str_descripcion = p_str_descripcion.Substring(7, p_str_descripcion.Length - 7);
            }
            else if (p_str_descripcion.ToLower().StartsWith("exist|")){ //registro ya existe
                intRespuesta = (Int32)HttpStatusCode.Forbidden;//403;
                p_str_descripcion = p_str_descripcion.Substring(6, p_str_descripcion.Length - 6);
            }
            else if (p_str_descripcion.ToLower().StartsWith("noexist|")){ //registro no existe
                intRespuesta = (Int32)HttpStatusCode.NotFound;//404;
                p_str_descripcion = p_str_descripcion.Substring(8, p_str_descripcion.Length - 8);
            }
            else if (p_str_descripcion.ToLower().StartsWith("info|")){ //para enviar un mensaje informativo
                intRespuesta = (Int32)HttpStatusCode.Created;//201;
                p_str_descripcion = p_str_descripcion.Substring(5, p_str_descripcion.Length - 5);
            }
            else{ //esto es por si se manda algún mensaje sin el prefijo apropiado...genera un mensaje de error al detectarlo
                // A description without a known prefix is kept whole and flagged with 402, so
                // callers can tell that the prefix was missing.
                intRespuesta = (Int32)HttpStatusCode.PaymentRequired;//402;
            }

            if (p_str_codigo != null) {
                p_str_codigo = p_str_codigo.Replace("\"", "\"");
                p_str_codigo = p_str_codigo.Replace("\\", "\\");
            }

            // The four keys are always present. codigo is JSON null when no code is sent, and id
            // is 0 from the error and success helpers.
            return new JObject {
                {"respuesta", intRespuesta },
                {"codigo",p_str_codigo },
                {"descripcion", p_str_descripcion },
                {"id",p_int_id }
            };
        }

        /// <summary>
        /// Each column is copied under its own name. Only Int32, Double and Boolean columns become
        /// JSON numbers or booleans. Every other type, such as decimal or DateTime, goes out as its
        /// ToString text.
        /// </summary>
        public JObject f_job_dataRowToJObject(DataRow p_dtr_registro)
        {
            JObject v_job_salida = new JObject();
            foreach (DataColumn c in p_dtr_registro.Table.Columns) {
                // A DBNull cell goes out as JSON null in int, double or boolean columns, while text
                // columns just get "". Double.Parse and ToString use the current culture.
                string lstrValor = p_dtr_registro[c.ColumnName].ToString();
                switch (c.DataType.Name.ToLower()) {
                    case "int32":
                        v_job_salida.Add(c.ColumnName, p_dtr_registro.IsNull(c) ? null : (JToken)Int32.Parse(lstrValor));
                        break;
                    case "double":
                        v_job_salida.Add(c.ColumnName, p_dtr_registro.IsNull(c) ? null : (JToken)Double.Parse(lstrValor));
                        break;
                    case "boolean":
                        v_job_salida.Add(c.ColumnName, p_dtr_registro.IsNull(c) ? null : (JToken)Boolean.Parse(lstrValor));
                        break;
                    default:
                        v_job_salida.Add(c.ColumnName, lstrValor);
                        break;
                }
            }
            return v_job_salida;
        }

        /// <summary>
        /// Get current user IP Address.
        /// </summary>
        public static string f_str_getUserIP()
        {
            string lstrIP = HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            if (!string.IsNullOrEmpty(lstrIP)) {
                // X-Forwarded-For can hold a comma-separated chain of addresses, and only the
                // first entry is returned. It is not trimmed. If the header is absent or empty,
                // the direct peer address is used instead.
                return lstrIP.Split(new char[] { ',' })[0];
            }
            else {
                return HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
            }
        }
        public string GetUserIP()
        {
            return f_str_getUserIP();
        }


        public string f_str_obtenerVersionBrivinex()
        {
            string location = Assembly.GetExecutingAssembly().Location;
            return System.Diagnostics.FileVersionInfo.GetVersionInfo(location).FileMajorPart.ToString() + "." +
                         System.Diagnostics.FileVersionInfo.GetVersionInfo(location).FileMinorPart.ToString() + "." +
                         System.Diagnostics.FileVersionInfo.GetVersionInfo(location).FileBuildPart.ToString() + "." +
                         System.Diagnostics.FileVersionInfo.GetVersionInfo(location).FilePrivatePart.ToString();
        }

        public string f_str_leerArchivo(string p_str_rutaArchivo, out string p_str_error)
        {
            // p_str_error stays null on success, so callers can test it to tell an empty file from
            // a failure.
            p_str_error = null;
            try {
                // The relative path is appended to the site root returned by MapPath("~/"). Pass
                // it without a leading separator. Any failure, such as a missing file or denied
                // access, returns null and puts the exception message in p_str_error.
                return System.IO.File.ReadAllText(HttpContext.Current.Server.MapPath(@"~/") + p_str_rutaArchivo);
            } catch (Exception excepcion) {
                p_str_error = excepcion.Message;
                return null;
            }
        }

        #region Parámetros de configuración
        public bool RegistrarPeticion(string p_str_metodo)
        {
            // omiteLog is a comma-separated list of request names whose logging is skipped. If the
            // setting is missing, every request is logged.
            string omisiones = ConfigurationManager.AppSettings["omiteLog"];
            if (omisiones != null)
            {
                string[] omite = omisiones.Split(',');
                // Entries are not trimmed and the match is exact and case-sensitive. So "a, b"
                // skips "a" and " b", but not "b".
                if (Array.IndexOf(omite, p_str_metodo) >= 0)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion
    }
}
