namespace SytaZo.Shared.Api.General;

/// <summary>
/// A slim version of a type, containing only the essential data items.  This can be used for library types or join tables to improve performance.
/// </summary>
public record SlimType(int Id, string Identifier, string TranslatedName);

/// <summary>
/// A simple type with a string value.  We use this with a self-bound discriminator around the corresponding endpoint.
/// </summary>
public record SingleValueBody(string Value);
