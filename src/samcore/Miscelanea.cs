/*
 * Turns an application name given as text into enu_nombreApp.
 */
using System;

namespace samcore
{
    /// <summary>The applications that read permissions (the token's "app" claim).</summary>
    public enum enu_nombreApp
    {
        web, appSamm, appCliente
    }

    public partial class Miscelanea
    {
        public static enu_nombreApp f_enu_textToNombreApp(string p_str_app)
        {
            enu_nombreApp app;
            // Matching ignores case. When the whole text fails, the part before the first '-', '.'
            // or space is tried, so "AppSamm-android" gives appSamm and anything else throws.
            if (!Enum.TryParse(p_str_app, true, out app) && !Enum.TryParse(p_str_app.Split('-', '.', ' ')[0], true, out app))
                throw new ArgumentException("error|Aplicación desconocida: " + p_str_app);
            return app;
        }
    }
}
