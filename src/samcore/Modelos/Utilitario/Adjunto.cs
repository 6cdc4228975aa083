namespace samcore.Modelos.Utilitario
{
    /// <summary>An attached file as listed to clients.</summary>
    public class Adjunto
    {
        public string Nombre { get; set; }
        public string Url { get; set; }
        public string Descripcion { get; set; }
        public string TipoArchivo { get; set; }
    }
}
