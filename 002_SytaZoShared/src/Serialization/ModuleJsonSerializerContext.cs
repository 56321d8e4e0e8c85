using System.Text.Json;
using System.Text.Json.Serialization;
using SytaZo.Shared.Api.Module;

namespace SytaZo.Shared.Serialization;

/// <summary>
/// Contains configuration settings for using JSON serialization in conjunction with Module DTOs.
/// </summary>
[JsonSourceGenerationOptions(JsonSerializerDefaults.Web)]
[JsonSerializable(typeof(ModuleDto))]
[JsonSerializable(typeof(List<ModuleDto>))]
[JsonSerializable(typeof(IList<ModuleDto>))]
[JsonSerializable(typeof(ModuleAddPost))]
[JsonSerializable(typeof(List<ModuleAddPost>))]
[JsonSerializable(typeof(IList<ModuleAddPost>))]
[JsonSerializable(typeof(ModulePatch))]
[JsonSerializable(typeof(List<ModulePatch>))]
[JsonSerializable(typeof(IList<ModulePatch>))]
public partial class ModuleJsonSerializerContext : JsonSerializerContext;
