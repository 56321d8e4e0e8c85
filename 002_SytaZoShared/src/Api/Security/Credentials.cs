/*
 * Immutable records that carry login inputs: an API key, a BankID identity, BankID reference data,
 * and a user name with password.
 */
using System;
namespace SytaZo.Shared.Api.Security;

public record ApiKeyCredentials(
    string ApiKey);

public record BankIdCredentials(
    string SocialSecurityNumber);

/// <summary>
/// UserId and ContactId are nullable, so either one may be left unset.
/// </summary>
public record BankIdLoginBody(
    Guid Reference,
    int? UserId,
    int? ContactId);

public record BankIdReference(
    Guid Reference,
    DateTime ExpiresOn,
    string AutoStartToken);

public record Credentials(
    string UserName,

    string Password);
