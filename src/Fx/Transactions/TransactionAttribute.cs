using System;
using System.Runtime.Remoting.Contexts;
using System.Runtime.Remoting.Messaging;
using System.Transactions;

namespace Taldavia.Fx.Transactions
{
  public enum TransactionOption
  {
    NotSupported,
    Required
  }

  /// <summary>
  /// Runs every call on a class that it marks in a TransactionScope: Required joins or starts one and
  /// completes it only when the call ends without an exception; NotSupported suppresses the ambient
  /// one. A method's own attribute stands over its class's.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
  public class TransactionAttribute : ContextAttribute, IContributeServerContextSink
  {
    public TransactionOption Option { get; }

    public TransactionAttribute(TransactionOption option) : base("Transaction")
    {
      Option = option;
    }

    public IMessageSink GetServerContextSink(IMessageSink nextSink) => new TransactionSink(this, nextSink);

    private class TransactionSink : IMessageSink
    {
      private readonly TransactionAttribute classAttribute;

      public IMessageSink NextSink { get; }

      public TransactionSink(TransactionAttribute classAttribute, IMessageSink nextSink)
      {
        this.classAttribute = classAttribute;
        NextSink = nextSink;
      }

      public IMessage SyncProcessMessage(IMessage msg)
      {
        var attribute = (Attribute.GetCustomAttribute(((IMethodMessage)msg).MethodBase, typeof(TransactionAttribute)) as TransactionAttribute) ?? classAttribute;
        using (var scope = new TransactionScope(attribute.Option == TransactionOption.Required ? TransactionScopeOption.Required : TransactionScopeOption.Suppress))
        {
          IMessage result = NextSink.SyncProcessMessage(msg);
          if ((result as IMethodReturnMessage)?.Exception == null)
            scope.Complete();
          return result;
        }
      }

      public IMessageCtrl AsyncProcessMessage(IMessage msg, IMessageSink replySink) => NextSink.AsyncProcessMessage(msg, replySink);
    }
  }
}
