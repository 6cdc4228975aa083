/*
 * Request body carrying the previous serial, the new serial and swl.
 */
namespace BRIVINEX.Models.Request
{
    public class ActivarLicenciaRequest
    {
        public string SerialAnterior { get; set; }
        public string Serial { get; set; }
        public string swl { get; set; }
    }
}
