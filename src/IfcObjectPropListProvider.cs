/*
 * Declares two enums: a property source with two members and a property type with four.
 */
namespace valleNia
{
    public enum IfcObjectPropSource
    {
        opsCalculated, opoModel
    }

    public enum IfcObjectPropType
    {
        optGroup, optAnyElement, optNumeric, optString
    }
}
