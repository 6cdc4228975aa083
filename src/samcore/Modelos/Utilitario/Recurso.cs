namespace samcore.Modelos.Utilitario
{
    /// <summary>One text of a resource file.</summary>
    public class Recurso
    {
        public string m_str_key { get; set; }
        public string m_str_valor { get; set; }
    }
}
