/*
 * Converts objects to and from compact JSON text with one shared FullSerializer instance, used for
 * the auth and database request bodies and responses.
 */
using System;
using FullSerializer;

namespace APIs
{
    public static class StringSerializationAPI
    {
        private static readonly fsSerializer Serializer = new fsSerializer();

        public static string Serialize(Type type, object value)
        {
            // serialize the data
            Serializer.TrySerialize(type, value, out fsData data).AssertSuccessWithoutWarnings();
            return fsJsonPrinter.CompressedJson(data);
        }

        public static object Deserialize(Type type, string serializedState)
        {
            // parse the JSON data
            fsData data = fsJsonParser.Parse(serializedState);

            // deserialize the data
            object deserialized = null;
            // AssertSuccessWithoutWarnings throws on failure or on warnings, so a JSON shape that
            // doesn't match type surfaces as an exception rather than as a partial object.
            Serializer.TryDeserialize(data, type, ref deserialized).AssertSuccessWithoutWarnings();
            return deserialized;
        }
    }
}
