/*
 * Immutable search criteria for members.
 */
namespace SytaZo.Shared.Api.Member;
/// <summary>
/// IncludeActive and IncludePaid default to false when the caller leaves them out.
/// </summary>
public record MemberSearchPostBody(IEnumerable<int> ContactIds, IEnumerable<int> MemberIds, IEnumerable<int> MemberNumbers, int? GroupId, bool? IncludeActive = false, bool? IncludePaid= false);
