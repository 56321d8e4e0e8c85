/*
 * Response record pairing a contact id with a string mandate identifier.
 */
using System.Diagnostics.CodeAnalysis;

namespace SytaZo.Shared.Api.Mandate;

public record MandatePostResponse(int ContactId, string MandateId);
