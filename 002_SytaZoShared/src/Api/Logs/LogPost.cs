/*
 * Log entry record tying a description and note to a contact and, optionally, a group.
 */
using System.ComponentModel.DataAnnotations;

namespace SytaZo.Shared.Api.Logs;

public record LogPost(int ContactId, int? Groupid, string Description, string Note);
