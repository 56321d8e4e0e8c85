/*
 * Declares a marker interface with no members, so implementing it only tags a type.
 */
namespace Bonigi.Common;

public interface ITokenRule;
