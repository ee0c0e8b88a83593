using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Reflection;
using Taldavia.Common.Dac;

/// <summary>
/// The library's example: runs the method of DacCommonNTx or DacCommonTx named on the command line, with
/// the id (statement id, procedure name, SQL text or API id) and KEY=VALUE parameters given there, and
/// prints what comes back.
/// </summary>
static class Program
{
  static void Main(string[] args)
  {
    var ht = new Hashtable();
    foreach (string[] pair in args.Skip(2).Select(arg => arg.Split(new[] { '=' }, 2)))
      ht[pair[0]] = pair[1];
    object dac = new DacCommonNTx();
    if (dac.GetType().GetMethod(args[0]) == null)
      dac = new DacCommonTx();
    MethodInfo method = dac.GetType().GetMethod(args[0]);
    object[] arguments = new object[] { args[1], ht, null }.Take(method.GetParameters().Length).ToArray();
    object result = method.Invoke(dac, arguments);
    if (result is DataTable table)
      table.WriteXml(Console.Out);
    else
      Console.WriteLine(result is DataSet dataSet ? dataSet.GetXml() : result ?? arguments[2]);
  }
}
