/*
 * Declares FileType as an enum with no named members.
 */
namespace SytaZo.Shared.Api.Files;

public enum FileType;
