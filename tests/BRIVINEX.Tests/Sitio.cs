/*
 * Starts the site once for all tests in the "sitio" collection, then sends HTTP requests to it and
 * runs SQL against its database. The constructor runs scripts/start.sh and takes the base URL from
 * its output, and Dispose runs scripts/stop.sh. Enviar builds a request from a route, an optional
 * body and an optional "scheme value" authorization. Token and Basic produce that value, and Sql
 * reads or prepares rows through the mariadb command-line client.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRIVINEX.Tests
{
    /// <summary>Starts the site with scripts/start.sh once for all tests and calls it over HTTP, as a client does.</summary>
    public class Sitio : IDisposable
    {
        /// <summary>
        /// Climbs five folders from the test binaries' folder to the repository root, where
        /// scripts, src and var are found.
        /// </summary>
        public static readonly string Raiz = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
        /// <summary>
        /// Long timeout so that slow jobs such as the monthly OT run are not cut off.
        /// </summary>
        public readonly HttpClient Cliente = new HttpClient { Timeout = TimeSpan.FromMinutes(3) };
        public readonly string Url;

        public Sitio()
        {
            // the output goes to a file: the servers the script leaves running would hold a pipe open
            string salida = Path.Combine(Raiz, "var", "start.out");
            Directory.CreateDirectory(Path.GetDirectoryName(salida));
            // The command runs in Raiz, so its relative var/start.out is the same file as salida.
            // The folder is created first because the shell redirect does not create it.
            using (var proceso = Process.Start(new ProcessStartInfo("bash", "-c \"scripts/start.sh > var/start.out 2>&1\"") { WorkingDirectory = Raiz, UseShellExecute = false }))
            {
                proceso.WaitForExit();
                string texto = File.ReadAllText(salida).Trim();
                if (proceso.ExitCode != 0)
                    throw new InvalidOperationException("start.sh failed: " + texto);
                string[] lineas = texto.Split('\n');
                // Routes are appended to Url with no separator, so the last line of the script's
                // output must be the base URL with its trailing slash.
                Url = lineas[lineas.Length - 1].Trim();
            }
        }

        public void Dispose()
        {
            Process.Start("bash", Path.Combine(Raiz, "scripts/stop.sh")).WaitForExit();
        }

        public string Token(string usuario = "admin", string clave = "admin", string app = null, string version = null)
        {
            // App and Version go as null unless given.
            var r = Enviar("POST", "api/login/authenticate", new JObject { { "Username", usuario }, { "Password", clave }, { "App", app }, { "Version", version } });
            Assert.Equal(HttpStatusCode.OK, r.Estado);
            // The body is a JSON string, and ToString on the parsed value gives it without quotes.
            return "Bearer " + JToken.Parse(r.Texto).ToString();
        }

        public static string Basic(string usuario = "admin", string clave = "admin")
        {
            // Basic credentials are "user:password" in ISO-8859-1, then Base64.
            return "Basic " + Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(usuario + ":" + clave));
        }

        public Respuesta Enviar(string metodo, string ruta, object cuerpo = null, string autorizacion = null)
        {
            var pedido = new HttpRequestMessage(new HttpMethod(metodo), Url + ruta);
            if (autorizacion != null)
            {
                // The value is split at its first space into scheme and parameter. A value without
                // a space makes Substring throw.
                int espacio = autorizacion.IndexOf(' ');
                pedido.Headers.Authorization = new AuthenticationHeaderValue(autorizacion.Substring(0, espacio), autorizacion.Substring(espacio + 1));
            }
            if (cuerpo != null)
                pedido.Content = new StringContent(cuerpo is string s ? s : JsonConvert.SerializeObject(cuerpo), Encoding.UTF8, "application/json");
            // Blocks on the async calls and reads the body whatever the status, so error replies
            // can be inspected too.
            using (var respuesta = Cliente.SendAsync(pedido).Result)
                return new Respuesta { Estado = respuesta.StatusCode, Texto = respuesta.Content.ReadAsStringAsync().Result };
        }

        /// <summary>Runs SQL as root in the test database (to read what a job wrote).</summary>
        public string Sql(string sql)
        {
            // -N drops column headers and -B prints tab-separated rows, one per line, which is why
            // tests compare against strings joined with "\t".
            var inicio = new ProcessStartInfo("mariadb", $"--no-defaults --socket={Raiz}/var/mysql.sock -uroot -N -B brivinex")
            { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            using (var proceso = Process.Start(inicio))
            {
                proceso.StandardInput.Write(sql);
                // Closing input ends the batch, so the client runs every statement and exits.
                proceso.StandardInput.Close();
                string salida = proceso.StandardOutput.ReadToEnd();
                proceso.WaitForExit();
                return salida.Trim();
            }
        }
    }

    public class Respuesta
    {
        public HttpStatusCode Estado;
        public string Texto;
        /// <summary>
        /// Parsed again on every access, so a non-JSON body throws only when Json is read.
        /// </summary>
        public JToken Json => JToken.Parse(Texto);
    }

    /// <summary>
    /// xUnit creates one Sitio for every class in this collection, disposes it after the last one,
    /// and runs those classes one after another.
    /// </summary>
    [CollectionDefinition("sitio")]
    public class ColeccionSitio : ICollectionFixture<Sitio> { }
}
