// Stand-in for Microsoft.SharePoint.Client (SharePoint Online CSOM), which no registry here serves and whose servers
// can't be reached: only the members AsistenciaWelvelio_Claro calls. A site is a folder under the appSetting
// "sharePointCarpeta" (named after the site URL); a list is a subfolder named by its title; a list item is
// <ID>.json (its fields) and its attachments lie in <ID>_adjuntos/. Like CSOM, reads and writes run at ExecuteQuery.
// The credentials are kept as given; the folder has no accounts to check them against.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    public class SharePointOnlineCredentials : ICredentials
    {
        public string UserName { get; }
        public SharePointOnlineCredentials(string username, SecureString password) { UserName = username; }
        public NetworkCredential GetCredential(Uri uri, string authType) { return new NetworkCredential(UserName, ""); }
    }

    public class ClientContext : IDisposable
    {
        private readonly List<Action> m_lst_pendientes = new List<Action>();
        internal string Carpeta { get; }
        public ICredentials Credentials { get; set; }
        public Web Web { get; }

        public ClientContext(string webFullUrl)
        {
            string raiz = ConfigurationManager.AppSettings["sharePointCarpeta"] ?? Path.Combine(Path.GetTempPath(), "sharepoint");
            Carpeta = Path.Combine(raiz, Regex.Replace(webFullUrl ?? "", @"^\w+://", "").Trim('/').Replace('/', '_').Replace(':', '_'));
            Web = new Web(this);
        }

        internal void s_encolar(Action accion) { m_lst_pendientes.Add(accion); }

        public void Load<T>(T clientObject, params object[] retrievals)
        {
            var coleccion = clientObject as ListItemCollection;
            if (coleccion != null) s_encolar(coleccion.s_cargar);
        }

        public void ExecuteQuery()
        {
            if (!Directory.Exists(Carpeta)) throw new WebException("The remote server returned an error: (404) Not Found. " + Carpeta);
            var acciones = m_lst_pendientes.ToList();
            m_lst_pendientes.Clear();
            foreach (var accion in acciones) accion();
        }

        public void Dispose() { }
    }

    public class Web
    {
        public ListCollection Lists { get; }
        internal Web(ClientContext ctx) { Lists = new ListCollection(ctx); }
    }

    public class ListCollection
    {
        private readonly ClientContext m_ctx;
        internal ListCollection(ClientContext ctx) { m_ctx = ctx; }
        public List GetByTitle(string title) { return new List(m_ctx, title); }
    }

    public class CamlQuery
    {
        public string ViewXml { get; set; }
    }

    public class List
    {
        internal ClientContext Ctx { get; }
        internal string Carpeta { get; }
        internal List(ClientContext ctx, string title) { Ctx = ctx; Carpeta = Path.Combine(ctx.Carpeta, title); }

        /// <summary>The items that match the query (only an Eq on one field is understood, as the caller builds).</summary>
        public ListItemCollection GetItems(CamlQuery query) { return new ListItemCollection(this, query.ViewXml); }
    }

    public class ListItemCollection
    {
        private readonly List m_lst;
        private readonly string m_str_query;
        private List<ListItem> m_lst_items = new List<ListItem>();
        internal ListItemCollection(List lista, string query) { m_lst = lista; m_str_query = query ?? ""; }

        internal void s_cargar()
        {
            if (!Directory.Exists(m_lst.Carpeta)) throw new ArgumentException("List '" + Path.GetFileName(m_lst.Carpeta) + "' does not exist at site.");
            Match eq = Regex.Match(m_str_query, @"<Eq>\s*<FieldRef Name='([^']+)'\s*/>\s*<Value[^>]*>(.*?)</Value>\s*</Eq>", RegexOptions.Singleline);
            m_lst_items = Directory.GetFiles(m_lst.Carpeta, "*.json").Select(f => new ListItem(m_lst, f))
                .Where(i => !eq.Success || string.Equals(i.f_str_campo(eq.Groups[1].Value), f_str_desescaparXml(eq.Groups[2].Value), StringComparison.OrdinalIgnoreCase))
                .ToList();
        }

        private static string f_str_desescaparXml(string p_str_texto)
        {
            return p_str_texto.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&amp;", "&");
        }

        public int Count { get { return m_lst_items.Count; } }
        public ListItem this[int index] { get { return m_lst_items[index]; } }
    }

    public class ListItem
    {
        private readonly List m_lst;
        private readonly string m_str_archivo;
        private readonly JObject m_job_campos;
        public AttachmentCollection AttachmentFiles { get; }

        internal ListItem(List lista, string archivo)
        {
            m_lst = lista;
            m_str_archivo = archivo;
            m_job_campos = JObject.Parse(File.ReadAllText(archivo));
            if (m_job_campos["ID"] == null) m_job_campos["ID"] = Path.GetFileNameWithoutExtension(archivo);
            AttachmentFiles = new AttachmentCollection(lista.Ctx, Path.Combine(lista.Carpeta, Path.GetFileNameWithoutExtension(archivo) + "_adjuntos"));
        }

        internal string f_str_campo(string campo) { return m_job_campos[campo]?.ToString(); }

        public object this[string fieldName]
        {
            set { m_job_campos[fieldName] = value == null || value is DBNull ? JValue.CreateNull() : JToken.FromObject(value); }
        }

        public void Update()
        {
            string contenido = m_job_campos.ToString(Formatting.Indented);
            m_lst.Ctx.s_encolar(() => File.WriteAllText(m_str_archivo, contenido));
        }
    }

    public class AttachmentCreationInformation
    {
        public string FileName { get; set; }
        public Stream ContentStream { get; set; }
    }

    public class AttachmentCollection
    {
        private readonly ClientContext m_ctx;
        private readonly string m_str_carpeta;
        internal AttachmentCollection(ClientContext ctx, string carpeta) { m_ctx = ctx; m_str_carpeta = carpeta; }

        public void Add(AttachmentCreationInformation attachmentCreationInformation)
        {
            string nombre = attachmentCreationInformation.FileName;
            if (string.IsNullOrEmpty(nombre) || nombre.IndexOfAny(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }) >= 0)
                throw new ArgumentException("The file name is not valid: " + nombre);
            var datos = new MemoryStream();
            attachmentCreationInformation.ContentStream.CopyTo(datos);
            m_ctx.s_encolar(() =>
            {
                Directory.CreateDirectory(m_str_carpeta);
                File.WriteAllBytes(Path.Combine(m_str_carpeta, nombre), datos.ToArray());
            });
        }
    }
}
