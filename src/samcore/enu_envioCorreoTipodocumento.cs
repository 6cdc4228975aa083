namespace samcore
{
    /// <summary>Prefixes of gen_envioCorreo.envioCorreo_codigo (the mail configurations of a document event).</summary>
    public enum enu_envioCorreoTipodocumento
    {
        OT_Nueva
    }
}
