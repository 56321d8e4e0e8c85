/*
 * Immutable record describing a file by its name, extension, full name and encoding, with size and
 * last-modified time optional.
 */
namespace SytaZo.Shared.Api.General;

public record FileMetadata(string Name, string Extension, string FullName, string Encoding, long? Size, DateTime? LastModified);
