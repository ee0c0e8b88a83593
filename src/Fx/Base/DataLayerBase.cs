using System;
using System.Configuration;

namespace Taldavia.Fx.Base
{
  /// <summary>
  /// Base of the data layers; a ContextBoundObject, so that TransactionAttribute wraps each call.
  /// </summary>
  public class DataLayerBase : ContextBoundObject
  {
    /// <summary>
    /// The connectionStrings entry "Taldavia" of the application's config file.
    /// </summary>
    public string DataBaseConnectionString => ConfigurationManager.ConnectionStrings["Taldavia"].ConnectionString;
  }
}
