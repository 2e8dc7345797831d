using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace AppLimit.CloudComputing.SharpBox.Common.Net.Json
{
    /// <summary>
    /// Reads the properties of one JSON object
    /// </summary>
    public class JsonHelper
    {
        private JObject _message;

        /// <summary>
        /// False when the text is not a JSON object
        /// </summary>
        public bool ParseJsonMessage(string json)
        {
            try
            {
                _message = JObject.Parse(json);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The value as text, "null" for a JSON null, or null when the property is missing
        /// </summary>
        public string GetProperty(string name)
        {
            var token = _message[name];
            if (token == null)
            {
                return null;
            }
            return token.Type == JTokenType.Null ? "null" : token.ToString();
        }

        /// <summary>
        /// The value as a boolean; false when the property is missing or not a boolean
        /// </summary>
        public bool GetBooleanProperty(string name)
        {
            var token = _message[name];
            return token != null && token.Type == JTokenType.Boolean && (bool)token;
        }

        /// <summary>
        /// The JSON text of each item of an array property; empty when the property is not an array
        /// </summary>
        public List<string> GetListProperty(string name)
        {
            var array = _message[name] as JArray;
            return array == null ? new List<string>() : array.Select(item => item.ToString()).ToList();
        }
    }
}
