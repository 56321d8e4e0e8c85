/*
 * Result of checking one needed DNS record: Missing, the default zero, or Ok.
 */
namespace SytaZo.Shared.Api.Setup
{
    public enum DNSStatus
    {
        Missing,
        Ok
    }
}
