/*
 * Supplies one shared, fixed list of Quill editor toolbar tools. Each entry gives a class name, a
 * value and a number, and some also give a list of choices.
 */
using MudExRichTextEditor.Types;

namespace SytaZo.Client.CS;

public static class QuillToolHelper
{
    /// <summary>
    /// The field is not readonly, so reassigning it changes the tool list for every later reader.
    /// </summary>
    public static QuillTool[] QuillTools =
    [
        new("ql-header", "", 1, ["", "1", "2", "3", "4", "5", "6"]),
        new("ql-bold", "", 2),
        new("ql-italic", "", 2),   
        new("ql-underline", "", 2),    
        new("ql-strike", "", 2),
        new("ql-color", "", 3, []),     
        new("ql-background", "", 3, []),     
        new("ql-list", "ordered", 4),
        new("ql-list", "bullet", 4),    
        new("ql-indent", "-1", 4),    
        new("ql-indent", "+1", 4),
        new("ql-align", "", 4, ["", "center", "right", "justify"]),
        new("ql-blockquote", "", 5),
        new("ql-code-block", "", 5),
    ];
}
