/*
 * Wires Json.NET into MVC binding and output for report DOM objects. A convention attribute
 * decides which action parameters come from the request body and gives them a binder whose only
 * input formatter uses shared serializer settings. As an action filter, the same attribute adds an
 * output formatter with those settings to object results. The settings write and read "$type"
 * tags, reject type names from outside the reporting assemblies, drop two members from every
 * contract, and send DOM array types through a custom converter.
 */
using Microsoft.AspNetCore.Mvc.Formatters;
using System;
using System.Buffers;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.ModelBinding.Binders;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.ObjectPool;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using evrilix.Reporting.Dom;
using System.Reflection;
using Newtonsoft.Json.Serialization;
using System.Linq;
using System.ComponentModel;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;

namespace evrilix.Reporting.Web.Helper
{
    /// <summary>
    /// The registered MvcNewtonsoftJsonOptions are passed in as formatter options, but their
    /// serializer settings are not used. The serializer settings come from GetSerializerSettings
    /// instead.
    /// </summary>
    internal class NewtonsoftJsonBodyModelBinder : BodyModelBinder
    {
        internal static ILlLogger Logger => LoggingHelper.LlCoreDebugOutputLogger;

        public NewtonsoftJsonBodyModelBinder(ILoggerFactory loggerFactory, ArrayPool<char> charPool, IHttpRequestStreamReaderFactory readerFactory, ObjectPoolProvider objectPoolProvider, IOptions<MvcOptions> mvcOptions, IOptions<MvcNewtonsoftJsonOptions> jsonOptions)
            : base(GetInputFormatters(loggerFactory, charPool, objectPoolProvider, mvcOptions, jsonOptions), readerFactory)
        {
        }

        private static IInputFormatter[] GetInputFormatters(ILoggerFactory loggerFactory, ArrayPool<char> charPool, ObjectPoolProvider objectPoolProvider, IOptions<MvcOptions> mvcOptions, IOptions<MvcNewtonsoftJsonOptions> jsonOptions)
        {
            var jsonFormatterOptions = jsonOptions.Value;

            return new IInputFormatter[]
            {
                new NewtonsoftJsonInputFormatter(loggerFactory.CreateLogger<NewtonsoftJsonBodyModelBinder>(), GetSerializerSettings(), charPool, objectPoolProvider, mvcOptions.Value, jsonFormatterOptions),
            };
        }

        /// <summary>
        /// Gets the json serializer settings
        /// </summary>
        public static JsonSerializerSettings GetSerializerSettings()
        {
            // Every call builds new settings, a new binder and a new converter. The contract
            // resolver is one shared instance, so its per-type contract cache is reused across
            // requests.
            var jss = new JsonSerializerSettings();
            // Objects are written with a "$type" property, and any "$type" on input goes through
            // ShouldSerializationBinder, which throws for disallowed names.
            jss.TypeNameHandling = TypeNameHandling.Objects;
            jss.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
            jss.ContractResolver = ShouldSerializeContractResolver.Instance;
            jss.SerializationBinder = new ShouldSerializationBinder();
            jss.NullValueHandling = NullValueHandling.Ignore;
            jss.ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor;
            jss.Converters.Add(new DomArrayBaseConverter());

            // Marking the error handled lets Json.NET skip the failing member and continue. A bad
            // value therefore leaves that member at its default instead of failing the whole
            // request.
            jss.Error += (sender, args) =>
            {
                Logger.Error(LogCategory.JsonHandling, "[JsonFormatter] Error serialize/deserialize Object: ");
                Logger.Error(LogCategory.JsonHandling, args.ErrorContext.Error.Message);
                // only log this error once
                args.ErrorContext.Handled = true;
            };

            return jss;
        }
    }

    /// <summary>
    /// Used at startup as an MVC model convention that rewires body parameters, and on each request
    /// as an action filter on results.
    /// </summary>
    internal class JsonFormatterConfigAttribute : ActionFilterAttribute, IControllerModelConvention, IActionModelConvention
    {
        public override void OnActionExecuted(ActionExecutedContext context)
        {
            if (context.Result is ObjectResult result)
            {
                // The output uses the same settings and converter as the input side, so responses
                // carry the same "$type" tags that the body binder reads.
                result.Formatters.Add(new Microsoft.AspNetCore.Mvc.Formatters.NewtonsoftJsonOutputFormatter(NewtonsoftJsonBodyModelBinder.GetSerializerSettings(), context.HttpContext.RequestServices.GetRequiredService<ArrayPool<char>>(), context.HttpContext.RequestServices.GetRequiredService<IOptions<MvcOptions>>().Value, null));
            }
        }

        public void Apply(ControllerModel controller)
        {
            foreach (var actionModel in controller.Actions)
            {
                Apply(actionModel);
            }
        }

        public void Apply(ActionModel action)
        {
            // A POST action's complex parameter (model, array, list) comes in the request body, as
            // CreateNewItem spells out with [FromBody]; simple values stay in the query string.
            if (action.Attributes.OfType<HttpPostAttribute>().Any())
            {
                // Only parameters without an explicit binding source are moved. A type whose
                // TypeConverter can parse strings, such as int, stays where it is. A type whose
                // converter cannot parse strings is switched to the body.
                foreach (var parameter in action.Parameters.Where(p => p.BindingInfo?.BindingSource == null && !TypeDescriptor.GetConverter(p.ParameterType).CanConvertFrom(typeof(string))))
                {
                    parameter.BindingInfo = new BindingInfo { BindingSource = Microsoft.AspNetCore.Mvc.ModelBinding.BindingSource.Body };
                }
            }

            // This step runs for every action, not only POST actions, so an explicit [FromBody] on
            // any verb also gets the Json.NET binder.
            var bodyParameters = action.Parameters.Where(p =>
            {
                return p.BindingInfo?.BindingSource == Microsoft.AspNetCore.Mvc.ModelBinding.BindingSource.Body;
            });

            foreach (var parameter in bodyParameters)
            {
                parameter.BindingInfo.BinderType = typeof(NewtonsoftJsonBodyModelBinder);
            }
        }
    }

    /// <summary>
    /// The writer emits every descriptor property. The reader restores only simple writable
    /// properties and the "Items" array, and each item in that array must name its type in "$type".
    /// </summary>
    public class DomArrayBaseConverter : JsonConverter
    {
        public override bool CanWrite => true;

        public override bool CanRead => true;

        public override bool CanConvert(Type objectType)
        {
            return IsSubclassOfRawGeneric(typeof(DomArrayBase<>), objectType);
        }

        /// <summary>
        /// Walks the base-type chain and compares open generic definitions. For example, for class
        /// Foo : DomArrayBase&lt;Bar&gt;, Foo itself does not match, then DomArrayBase&lt;Bar&gt;
        /// reduces to DomArrayBase&lt;&gt; and matches. Interfaces are not examined.
        /// </summary>
        static bool IsSubclassOfRawGeneric(Type generic, Type toCheck)
        {
            while (toCheck != null && toCheck != typeof(object))
            {
                var cur = toCheck.IsGenericType ? toCheck.GetGenericTypeDefinition() : toCheck;
                if (generic == cur)
                {
                    return true;
                }
                toCheck = toCheck.BaseType;
            }
            return false;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var instance = Activator.CreateInstance(objectType, nonPublic: true);
            var obj = JObject.Load(reader);
            JToken val = null;
            foreach (PropertyDescriptor prop in TypeDescriptor.GetProperties(instance))
            {
                if (prop.PropertyType.IsSimpleSerializationType() && !prop.IsReadOnly)
                {
                    // Properties are matched by DisplayName, case-sensitively. Any property
                    // missing from the JSON keeps the value the constructor set.
                    val = obj.GetValue(prop.DisplayName, StringComparison.InvariantCulture);
                    if (val != null)
                    {
                        // value is not used but method is invoked to trigger casting/conversion error
                        val.Value<string>();

                        // Value<T> is closed over the property type at run time, because that type
                        // is only known from the descriptor. A JValue is itself an
                        // IEnumerable<JToken>, so the token is passed as is.
                        var valueMethod = typeof(Newtonsoft.Json.Linq.Extensions).GetMethod("Value", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(IEnumerable<JToken>) }, null);
                        var typedValueMethod = valueMethod.MakeGenericMethod(new Type[] { prop.PropertyType });
                        var value = typedValueMethod.Invoke(null, new object[] { val });
                        prop.SetValue(instance, value);
                    }
                    val = null;
                }
            }

            // Items are passed in array order to the type's non-public SetItem with a running
            // index, so the element at position 0 becomes item 0.
            val = obj.GetValue("Items", StringComparison.InvariantCulture);
            var i = 0;

            var method = instance.GetType().GetMethod("SetItem", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (var arrayItem in val)
            {
                var jarrayItem = arrayItem as JObject;
                // The "$type" is resolved without throwing. An unresolved type or one from another
                // assembly aborts the whole read.
                var typeString = jarrayItem["$type"].Value<string>();
                var t = Type.GetType(typeString, false);
                if (t == null || !IsReportingType(t))
                    throw new JsonSerializationException("Invalid type detected - skipping...");
                var v = Activator.CreateInstance(t, nonPublic: true);
                // Populate uses the outer serializer, so the shared settings, resolver and binder
                // still apply inside each item.
                serializer.Populate(jarrayItem.CreateReader(), v);
                method.Invoke(instance, new[] { i, v });
                i++;
            }

            return instance;
        }

        /// <summary>
        /// After element types are stripped, the type must come from an assembly with the required
        /// name prefix, and so must every generic argument. List&lt;Foo&gt; is rejected because
        /// List&lt;&gt; lives in the base library.
        /// </summary>
        private static bool IsReportingType(Type type)
        {
            if (type.HasElementType)
                return IsReportingType(type.GetElementType());
            if (!type.Assembly.GetName().Name.StartsWith("evrilix.ListLabel28"))
                return false;
            return !type.IsGenericType || type.GetGenericArguments().All(IsReportingType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            WriteObject(writer, value);
        }

        /// <summary>
        /// Simple types are written as raw values. Enumerables become arrays whose items are
        /// written recursively by this method. Any other value goes through JObject.FromObject with
        /// default settings.
        /// </summary>
        public void WriteObject(JsonWriter writer, object value)
        {
            writer.WriteStartObject();
            foreach (PropertyDescriptor prop in TypeDescriptor.GetProperties(value))
            {
                if (prop.PropertyType.IsSimpleSerializationType())
                {
                    writer.WritePropertyName(prop.Name);
                    writer.WriteValue(prop.GetValue(value));
                }
                else if (prop.PropertyType.InheritsOrImplements(typeof(IEnumerable<>)))
                {
                    var arrayV = prop.GetValue(value);

                    writer.WritePropertyName(prop.Name);

                    if (arrayV != null)
                    {
                        writer.WriteStartArray();
                        foreach (var arrayItem in (IEnumerable)arrayV)
                        {
                            WriteObject(writer, arrayItem);
                        }
                        writer.WriteEndArray();
                    }
                    else
                    {
                        writer.WriteNull();
                    }
                }
                else
                {
                    writer.WritePropertyName(prop.Name);
                    var propValue = prop.GetValue(value);
                    var obj = propValue == null ? JValue.CreateNull() : (JToken)JObject.FromObject(propValue);
                    obj.WriteTo(writer);
                }
            }
            // "$type" is written last, as the full type name plus the module name with ".dll"
            // removed. For example, type A.B in module Lib.dll gives "A.B, Lib".
            writer.WritePropertyName("$type");

            writer.WriteValue(value.GetType().FullName + ", " + value.GetType().Module.Name.Replace(".dll",""));
            writer.WriteEndObject();
        }
    }

    /// <summary>
    /// Internal resolver class that skips parent component and handle members
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public class ShouldSerializeContractResolver : DefaultContractResolver
    {
        public static ShouldSerializeContractResolver Instance { get; } = new ShouldSerializeContractResolver();

        /// <summary>
        /// Members named ParentComponent or handle are dropped here and are also marked ignored in
        /// CreateProperty, so neither is read or written for any type.
        /// </summary>
        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var defaultList = base.GetSerializableMembers(objectType);

            defaultList.RemoveAll(x => x.Name == "ParentComponent" || x.Name == "handle");
            return defaultList;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);

            if (member.Name == "ParentComponent" || member.Name == "handle")
                property.Ignored = true;

            return property;
        }
    }

    /// <summary>
    /// Internal binder class that only allows types of the reporting assemblies
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public class ShouldSerializationBinder : DefaultSerializationBinder
    {
        public override void BindToName(Type serializedType, out string? assemblyName, out string? typeName)
        {
            base.BindToName(serializedType, out assemblyName, out typeName);
        }
        public override Type BindToType(string assemblyName, string typeName)
        {
            // The assembly name is checked before any type is loaded, so a name with no assembly
            // part or with a different prefix throws at once.
            if (assemblyName == null || !assemblyName.StartsWith("evrilix.ListLabel28"))
                throw new JsonSerializationException("Invalid type detected - skipping...");

            var type = base.BindToType(assemblyName, typeName);
            // The resolved type is checked again, including element types and generic arguments,
            // so an allowed outer type cannot carry a type argument from another assembly.
            if (type == null || !IsReportingType(type))
                throw new JsonSerializationException("Invalid type detected - skipping...");

            return type;
        }

        private static bool IsReportingType(Type type)
        {
            if (type.HasElementType)
                return IsReportingType(type.GetElementType());
            if (!type.Assembly.GetName().Name.StartsWith("evrilix.ListLabel28"))
                return false;
            return !type.IsGenericType || type.GetGenericArguments().All(IsReportingType);
        }
    }
}
