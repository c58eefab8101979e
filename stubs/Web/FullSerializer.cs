// Stand-in for FullSerializer, handing on to Newtonsoft.Json. As FullSerializer does, it writes public fields (and
// [SerializeField] ones) by name and dictionaries as JSON objects; absent keys leave fields at their initializer
// value and JSON null reads as null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace FullSerializer
{
    public sealed class fsData
    {
        internal readonly JToken token;
        internal fsData(JToken token) { this.token = token; }
    }

    public struct fsResult
    {
        readonly string error;
        internal fsResult(string error) { this.error = error; }

        /// <summary>
        /// Throws only when an error was recorded. This stub records no warnings, while
        /// FullSerializer's result also fails this check when it holds warnings.
        /// </summary>
        public void AssertSuccessWithoutWarnings()
        {
            if (error != null) throw new Exception(error);
        }
    }

    public class fsSerializer
    {
        static readonly JsonSerializer json = JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new Members() });

        /// <summary>
        /// storageType is ignored, so no $type entry is written, whereas FullSerializer adds one
        /// when the instance's runtime type differs from it.
        /// </summary>
        public fsResult TrySerialize(Type storageType, object instance, out fsData data)
        {
            data = new fsData(JValue.CreateNull());
            try { if (instance != null) data = new fsData(JToken.FromObject(instance, json)); }
            catch (Exception e) { return new fsResult(e.Message); }
            return default;
        }

        public fsResult TryDeserialize(fsData data, Type storageType, ref object result)
        {
            try { result = data.token.ToObject(storageType, json); }
            catch (Exception e) { return new fsResult(e.Message); }
            return default;
        }

        class Members : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type) =>
                type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField))).ToList<MemberInfo>();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                if (member.IsDefined(typeof(SerializeField))) p.Readable = p.Writable = true;
                return p;
            }
        }
    }

    public static class fsJsonParser
    {
        public static fsData Parse(string input)
        {
            using var reader = new JsonTextReader(new StringReader(input)) { DateParseHandling = DateParseHandling.None };
            return new fsData(JToken.ReadFrom(reader));
        }
    }

    public static class fsJsonPrinter
    {
        public static string CompressedJson(fsData data) => data.token.ToString(Formatting.None);
    }
}
