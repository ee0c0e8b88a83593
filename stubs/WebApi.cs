// Stand-in for the WebAPI backend: answers each POST of WSHelper with XML in the shape of RepoDataSource's,
// one element named after the id per Hashtable, one child per key.
using System.Net;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;

static class WebApi
{
  public static void Listen(int port)
  {
    var listener = new HttpListener();
    listener.Prefixes.Add($"http://127.0.0.1:{port}/");
    listener.Start();
    while (true)
    {
      var context = listener.GetContext();
      JsonElement request = JsonDocument.Parse(context.Request.InputStream).RootElement;
      string id = request.GetProperty("apiId").GetString();
      var tables = new[] { request.GetProperty("htParam") };
      if (request.GetProperty("lhtParam").ValueKind == JsonValueKind.Array)
        tables = [.. tables, .. request.GetProperty("lhtParam").EnumerateArray()];
      var root = new XElement("root", tables.Where(t => t.ValueKind == JsonValueKind.Object)
        .Select(t => new XElement(id, t.EnumerateObject().Select(p => new XElement(p.Name, p.Value.ToString())))));
      context.Response.ContentType = "application/xml; charset=utf-8";
      context.Response.OutputStream.Write(Encoding.UTF8.GetBytes("<?xml version='1.0' encoding='UTF-8'?>\n" + root));
      context.Response.Close();
    }
  }
}
