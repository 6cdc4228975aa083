using System.Data;
using System.Linq;

namespace samcore
{
    public partial class Miscelanea
    {
        /// <summary>
        /// Splits a docSAMM "tipo-subtipo-numero" (type code, subtype code, document number; the subtype code may
        /// itself hold "-"). "" when it has the three parts, else the error.
        /// </summary>
        public string f_str_deconstruirDocSAMM(string p_str_docSAMM, out string p_str_tipo, out string p_str_subtipo, out string p_str_numero)
        {
            p_str_tipo = p_str_subtipo = p_str_numero = "";
            int primero = p_str_docSAMM.IndexOf('-'), ultimo = p_str_docSAMM.LastIndexOf('-');
            if (primero <= 0 || ultimo <= primero + 1 || ultimo == p_str_docSAMM.Length - 1)
                return "El documento SAMM " + p_str_docSAMM + " no tiene la forma tipo-subtipo-numero";
            p_str_tipo = p_str_docSAMM.Substring(0, primero);
            p_str_subtipo = p_str_docSAMM.Substring(primero + 1, ultimo - primero - 1);
            p_str_numero = p_str_docSAMM.Substring(ultimo + 1);
            return "";
        }

        /// <summary>The values of a column joined by the separator, e.g. "4,7".</summary>
        public static string f_str_campoToComas(DataTable p_dtt_tabla, string p_str_columna, string p_str_separador)
        {
            return string.Join(p_str_separador, p_dtt_tabla.Rows.Cast<DataRow>().Select(r => r[p_str_columna].ToString()));
        }
    }
}
