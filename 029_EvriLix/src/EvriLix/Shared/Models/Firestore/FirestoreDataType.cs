/*
 * Enumerates Firestore value kinds, named like the REST API's typed value fields, such as
 * stringValue.
 */
namespace EvriLix.Shared.Models.Firestore;

internal enum FirestoreDataType
{
    NullValue,
    BooleanValue,
    IntegerValue,
    DoubleValue,
    TimestampValue,
    StringValue,
    BytesValue,
    ReferenceValue,
    GeoPointValue,
    ArrayValue,
    MapValue
}
