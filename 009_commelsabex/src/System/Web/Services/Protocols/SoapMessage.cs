/*
 * Abstract type with no members, so derived classes gain no behaviour from it.
 */
namespace System.Web.Services.Protocols
{
    public abstract class SoapMessage
    {
    }
}
