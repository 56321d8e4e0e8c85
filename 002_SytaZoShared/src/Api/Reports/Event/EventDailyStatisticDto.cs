/*
 * One day's registration count, serialized as registrationDate and registrationCount.
 */
using System;
using System.Text.Json.Serialization;

namespace SytaZo.Shared.Api.Reports.Event;

public record EventDailyStatisticDto(
    [property: JsonPropertyName("registrationDate")] DateTime RegistrationDate,
    [property: JsonPropertyName("registrationCount")] int RegistrationCount);
