/*
 * Turns an encrypted file id and an encrypted credentials token into a local copy of a stored
 * file. The token decrypts to "usuario:clave", and that pair is looked up in seg_usuario, scoped
 * by m_str_eid. m_str_eid starts empty until a caller assigns it. Only a single matching row lets
 * gen_archivo load the file record under that user's id. The file is then fetched into the "temp"
 * folder by Reporte.f_str_guardarArchivoFromAWS. The local path is returned URL-encoded inside a
 * JSON object.
 */
using System;
using System.CodeDom.Compiler;
using System.Data;
using System.Web;
using System.Web.Compilation;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using capadatos.samm_datos;
using Newtonsoft.Json.Linq;
using samcore;
using fenvovel_logica;

namespace BRIVINEX.Controllers.Clientes
{
    public class Archivos : IArchivos
    {
        #region atributos

        /// <summary>
        /// Número que identifica un usuario que pertenece a una persona registrada
        /// </summary>
        public int m_int_idUsuario { get; set; }

        /// <summary>
        /// Empresa Id.
        /// </summary>
        public string m_str_eid { get; set; }

        /// <summary>
        /// Representa el identificador único de un usuario
        /// </summary>
        public string m_str_uid { get; set; }

        #endregion

        /// <summary>
        /// Starts with no user and empty ids. f_str_obtenerArchivo fills m_int_idUsuario on a
        /// successful lookup.
        /// </summary>
        public Archivos()
        {
            m_int_idUsuario = 0;
            m_str_eid = string.Empty;
            m_str_uid = string.Empty;
        }


        /* f_str_obtenerArchivo:
        * Procedure encargado de devolver un archivo de AWS pero revisando primero las credenciales.
        * Los parametros p_str_idArchivo y p_str_token se recogen del URL.
        * 
        * @param	p_str_idArchivo	 : String - Id del Objeto en AWS.
        * @param	p_str_token		 : String - Token
        * 
        * @return  string : string - Url local en el servidor del archivo.
        * 
        */
        public string f_str_obtenerArchivo(string p_str_idArchivo, string p_str_token)
        {
            // Se decodifica el token
            Seguridad l_datos_seguridad = new Seguridad();
            // Decrypting comes first, so a token that fails to decrypt stops here before any
            // database lookup.
            string l_str_tkDecode = l_datos_seguridad.f_str_decriptar(p_str_token, "");
            // Se decodifica el id
            int l_int_idArchivo = int.Parse(l_datos_seguridad.f_str_decriptar(p_str_idArchivo, ""));

            // A token of "u:c" gives two parts, user and password. A token of "u" gives one part,
            // which later yields an empty table.
            string[] l_str_datosToken = l_str_tkDecode.Split(':');

            // Three or more parts, such as a password containing ':', return an empty string
            // instead of throwing.
            if (l_str_datosToken.Length > 2)
            {
                return string.Empty;
            }

            // Usuario y clave; un token sin clave no encuentra usuario
            DataTable l_dtt_usuario = l_str_datosToken.Length < 2 ? new DataTable() : seg_usuario.f_dttseg_usuarios(
                    "usuario='" + MiscelaneaBD.f_str_AsegurarSQL(l_str_datosToken[0], false) + "' " +
                    "and clave = '" + MiscelaneaBD.f_str_AsegurarSQL(l_str_datosToken[1], false) + "'", "",
                    "id, uid, eid", m_str_eid);

            // Si existe el usuario
            if (l_dtt_usuario.Rows.Count == 1)
            {
                // The assignment inside the argument also stores the matched user's id in
                // m_int_idUsuario, so the instance keeps the last authenticated user.
                gen_archivo l_gen_archivo = new gen_archivo(l_int_idArchivo,
                    m_int_idUsuario = int.Parse(l_dtt_usuario.Rows[0]["id"].ToString()));

                // 1. Chqueo si el archivo existe
                if (string.IsNullOrEmpty(l_gen_archivo.a_str_archivo_codigo))
                {
                    // The prefix before '|' ("noexist" or "error") tells callers that split the
                    // message which kind of failure occurred.
                    throw new ApplicationException("noexist|No hay archivo con los datos dados.");
                }

                // 2. Llamado a la función que trae el archivo de AWS y lo guarda localmente
                global::Controllers.Servicios.Click.Reporte l_Controllers_Servicios_Click_Reporte_reporte =
                        new global::Controllers.Servicios.Click.Reporte(true);

                string l_str_rs;
                string archivoSalida_str_ruta;

                // The call reports failure through its return text and hands back the saved file's
                // path through the out parameter.
                l_str_rs = l_Controllers_Servicios_Click_Reporte_reporte.f_str_guardarArchivoFromAWS(
                                l_gen_archivo.a_str_archivo_codigo, // Se almacena el archivo en el objeto de AWS
                                "temp",
                                null,
                                l_gen_archivo.a_str_archivo_codigo,
                out archivoSalida_str_ruta);

                // An empty string means success; any other text is passed on as an error.
                if (l_str_rs != "")
                {
                    throw new ApplicationException("error|" + l_str_rs);
                }

                // 3. Devuelve la ruta donde se guardo el archivo
                // Por la naturaleza del token y su codificacion toca convertirlo a Url para poder mandarlo
                return new JObject { { "url", HttpUtility.UrlEncode(archivoSalida_str_ruta) } }.ToString();
            }
            // This is reached on zero rows, on more than one row, and on a token with fewer than
            // two parts.
            throw new ApplicationException("error|Credenciales invalidas: archivo=> " + p_str_idArchivo +
                                          " y token => " + p_str_token);

        }

    }
}
