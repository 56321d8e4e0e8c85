// Stand-in for MudExRichTextEditor.Types.QuillTool of the MudExRichTextEditor package: a toolbar entry as QuillToolHelper builds it.
namespace MudExRichTextEditor.Types;

public class QuillTool(string cls, string value, int group, string[]? options = null)
{
    public string Cls { get; } = cls;
    public string Value { get; } = value;
    public int Group { get; } = group;
    public string[]? Options { get; } = options;
}
