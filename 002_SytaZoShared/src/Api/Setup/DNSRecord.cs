/*
 * Immutable DNS record with an optional status and an optional DnsClient query type.
 */
using DnsClient;

namespace SytaZo.Shared.Api.Setup
{
    public record DNSRecord(DNSStatus? Status, QueryType? Type, string Host, string Value);
}
