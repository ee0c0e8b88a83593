using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using Taldavia.Dac.Repo;

namespace Taldavia.Fx.WS.Helper
{
  /// <summary>
  /// Posts a WebAPI request, the id and the parameters as JSON, to the appSettings' WebApiUrl and gives
  /// back the body of the answer. With no WebApiUrl, gives RepoDataSource's sample XML for that id.
  /// </summary>
  public static class WSHelper
  {
    public static object WSRequestTx(string apiId, Hashtable htParam, List<Hashtable> lhtParam) => WSRequestNTx(apiId, htParam, lhtParam);

    public static string WSRequestNTx(string apiId, Hashtable htParam, List<Hashtable> lhtParam)
    {
      string url = ConfigurationManager.AppSettings["WebApiUrl"];
      if (string.IsNullOrEmpty(url))
        return RepoDataSource.GetRepoDictionary(apiId);
      using (var client = new WebClient { Encoding = Encoding.UTF8 })
      {
        client.Headers[HttpRequestHeader.ContentType] = "application/json";
        return client.UploadString(url, new JavaScriptSerializer().Serialize(new { apiId, htParam, lhtParam }));
      }
    }
  }
}
