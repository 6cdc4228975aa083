/*
 * Request body with the old password, the new one and its confirmation.
 */
namespace BRIVINEX.Models.Request
{
    public class CambiarClaveRequest
    {
        public string ClaveAntigua { get; set; }
        public string ClaveNueva { get; set; }
        public string ClaveNuevaConfirmacion { get; set; }
        
        
    }
}
