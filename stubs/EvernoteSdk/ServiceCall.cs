// Stand-in for the Evernote SDK: how its clients carry a call. The call goes as JSON {"method", "args"} over the
// protocol's transport; the reply is {"result": ...} or {"exception": {"type", ...}}, raised as the EDAM exception.
using System.Text;
using Evernote.EDAM.Error;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Thrift.Protocol;
using Thrift.Transport;

namespace Evernote.EDAM
{
    internal static class ServiceCall
    {
        private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore,
        });

        /// <summary>Sends the call and returns its result converted to T.</summary>
        public static T Invoke<T>(TProtocol protocol, string method, params object[] args)
        {
            var call = new JObject { ["method"] = method, ["args"] = JArray.FromObject(args, Serializer) };
            byte[] reply = protocol.Transport.Send(Encoding.UTF8.GetBytes(call.ToString(Formatting.None)));

            JObject answer;
            try
            {
                answer = JObject.Parse(Encoding.UTF8.GetString(reply));
            }
            catch (JsonException e)
            {
                throw new TTransportException(TTransportException.ExceptionType.Unknown, "Unreadable reply", e);
            }

            var exception = answer["exception"] as JObject;
            if (exception != null)
            {
                var code = (EDAMErrorCode)((int?)exception["errorCode"] ?? (int)EDAMErrorCode.UNKNOWN);
                switch ((string)exception["type"])
                {
                    case "EDAMNotFoundException":
                        throw new EDAMNotFoundException((string)exception["identifier"], (string)exception["key"]);
                    case "EDAMSystemException":
                        throw new EDAMSystemException(code, (string)exception["message"], (int?)exception["rateLimitDuration"] ?? 0);
                    default:
                        throw new EDAMUserException(code, (string)exception["parameter"]);
                }
            }

            JToken result = answer["result"];
            return result == null || result.Type == JTokenType.Null ? default(T) : result.ToObject<T>(Serializer);
        }
    }
}
