/*
 * Immutable record for a collection of generic fields, with translated name and description, GUI
 * type, and creation and optional update timestamps.
 */
using System;
using System.Collections.Generic;
using Bonigi.Common;

namespace SytaZo.Shared.Api.GenericField
{
    public record GenericCollectionDto(
        int Id,
        string Identifier,
        string TranslatedName,
        string TranslatedDescription,
        string GuiType,
        bool? IsGlobal,
        DateTime CreatedDate,
        DateTime? UpdateDate,
        IEnumerable<GenericFieldDto> GenericFields);
}
