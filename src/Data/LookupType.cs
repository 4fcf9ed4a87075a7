/*
 * Lookup categories; SupervisionType, the sole member, has underlying value zero.
 */
namespace Chicklist.Data;

public enum LookupType
{
    SupervisionType
}
