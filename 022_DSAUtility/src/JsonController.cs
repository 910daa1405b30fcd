namespace DSAUtility {
    using static DSAUtility.DsaUtility;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;

    /// <summary>
    /// Wraps Newtonsoft parsing and key lookup in try-style methods. Failures are logged and
    /// reported through the return value instead of being thrown.
    /// </summary>
    public class JsonController : LoggingBaseClass {
        /// <summary>
        /// Converts a serialized object into a JsonObject.
        /// </summary>
        /// <param name="json">The JSON to convert.</param>
        /// <param name="jObject">Contains the object upon success, null upon failure.</param>
        /// <returns>True if the conversion succeeds, false otherwise.</returns>
        public bool GetObject(string json, out JObject jObject) {
            TraceMethodStart("json: " + json, "GetObject");
            jObject = null;
            try {
                // Malformed text, or a root that is an array rather than an object, throws here
                // and ends in the catch with jObject left null.
                jObject = JsonConvert.DeserializeObject<JObject>(json);
                TraceMethodEnd("", "GetObject");
                return true;
            }
            catch (Exception e) {
                Logging.TraceError("Unable to deserialize JSON.", e, GetType(), "", "GetObject");
                TraceMethodEnd("fail", "GetObject");
                return false;
            }
        }

        /// <summary>
        /// Converts a serialized array into a JsonArray.
        /// </summary>
        /// <param name="json">The JSON to convert.</param>
        /// <param name="jArray">Contains the array upon success, null upon failure.</param>
        /// <returns>True if the conversion succeeds, false otherwise.</returns>
        public bool GetArray(string json, out JArray jArray) {
            TraceMethodStart("json: " + json, "GetArray");
            jArray = null;
            try {
                // Malformed text, or a root that is an object rather than an array, throws here
                // and ends in the catch with jArray left null.
                jArray = JsonConvert.DeserializeObject<JArray>(json);
                TraceMethodEnd("", "GetArray");
                return true;
            }
            catch (Exception e) {
                Logging.TraceError("Unable to deserialize JSON.", e, GetType(), "", "GetArray");
                TraceMethodEnd("fail", "GetArray");
                return false;
            }
        }

        /// <summary>
        /// Given a JSON object key, returns the associated value as a string.
        /// </summary>
        /// <param name="obj">The JSON object containing the value.</param>
        /// <param name="key">The key of the value to find.</param>
        /// <param name="result">Contains the string value upon success, null upon failure.</param>
        /// <returns>True if the key is found and is a string, false otherwise.</returns>
        public bool ReadStringValueByKey(JObject obj, string key, out string result) {
            JToken token;
            if (GetValueByKey(obj, key, out token)) {
                // A key that is present with a JSON null value gives a token of type Null, so it
                // fails this check just as a number or boolean would.
                if (token.Type != JTokenType.String) {
                    result = null;
                    return false;
                }
                result = token.ToString();
                return true;
            }
            result = null;
            return false;
        }

        /// <summary>
        /// Given a JSON object key, returns the associated value as an int.
        /// </summary>
        /// <param name="obj">The JSON object containing the value.</param>
        /// <param name="key">The key of the value to find.</param>
        /// <param name="returnValue">Contains the int value upon success, 0 upon failure.</param>
        /// <returns>True if the key is found and is an int, false otherwise.</returns>
        public bool ReadIntValueByKey(JObject obj, string key, out int returnValue) {
            returnValue = 0;
            JToken token;
            if (GetValueByKey(obj, key, out token)) {
                // Floats fail here even when whole, so 5.0 is rejected.
                if (token.Type != JTokenType.Integer) {
                    return false;
                }
                int parsedResult;
                // Integer tokens outside the int range, such as 3000000000, fail this parse and
                // return false with 0.
                if (int.TryParse(token.ToString(), out parsedResult)) {
                    returnValue = parsedResult;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Given a JSON object key, returns the associated value as a JToken (Json value).
        /// </summary>
        /// <param name="obj">The JSON object containing the value.</param>
        /// <param name="key">The key of the value to find.</param>
        /// <param name="jToken">Contains the token upon success, null upon failure.</param>
        /// <returns>True if the key is found upon success, false otherwise.</returns>
        public bool GetValueByKey(JObject obj, string key, out JToken jToken) {
            try {
                // A missing key gives null here without throwing. A null obj throws, and the catch
                // reports that as false.
                jToken = obj[key];
                return jToken != null;
            }
            catch (Exception e) {
                Logging.TraceError(string.Format("Unable to read key {0} of JObject {1}.", key, obj), e, GetType(), "", "GetValueByKey");
                jToken = null;
                return false;
            }
        }
    }
}
