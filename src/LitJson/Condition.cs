/*
 * Defines an internal five-member enum of JSON context conditions.
 */
namespace LitJson
{
internal enum Condition
{
    InArray,
    InObject,
    NotAProperty,
    Property,
    Value
}
}
