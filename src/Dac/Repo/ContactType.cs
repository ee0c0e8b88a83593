/*
 * Three contact categories: business customer, consumer and supplier.
 */
namespace Taldavia.Dac.Repo
{
  public enum ContactType
  {
    Business_Customer,
    Consumer,
    Supplier
  }
}
