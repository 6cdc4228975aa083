/*
 * One mail attachment: its file name and its content as Base64 text.
 */
namespace samcore.Modelos
{
    public class ArchivoCorreoModel
    {
        public string m_str_nombre { get; set; }
        public string m_str_base64 { get; set; }
    }
}
