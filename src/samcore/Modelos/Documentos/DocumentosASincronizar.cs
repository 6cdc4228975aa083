namespace samcore.Modelos.Documentos
{
    /// <summary>A document waiting to be sent through an integration point.</summary>
    public class DocumentosASincronizar
    {
        public int id_documento { get; set; }
        public int id_puntoIntegracion { get; set; }
    }
}
