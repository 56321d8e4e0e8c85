/*
 * Defines a syslog level enumeration whose single member, Critical, has the value zero.
 */
namespace Bonigi.Common;

public enum SyslogLevel
{
    Critical
}
