using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace ImportExportLib.Bakalari.EntityTypes
{
    /// <summary>
    /// Converts array of items to dictionary using custom key/value property name.
    /// </summary>
    /// <typeparam name="TKey">Type of the dictionary key.</typeparam>
    /// <typeparam name="TValue">Type of the dictionary value.</typeparam>
    public class ArrayToDictionaryConverter<TKey, TValue> : JsonConverter
    {

        #region Properties

        /// <summary>
        /// Gets property name, which values will be used as dictionary key. 
        /// If not specified "Key" will be used.
        /// </summary>
        public string KeyPropertyName { get; private set; }

        /// <summary>
        /// Gets property name, which values will be used as dictionary value. 
        /// If not specified "Value" will be used.
        /// </summary>
        public string ValuePropertyName { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes new instance of ArrayToDictionaryConverter.
        /// </summary>
        /// <param name="keyPropertyName">Custom name of item`s property to be used for key. Default is "Key".</param>
        /// <param name="valuePropertyName">Custom name of item`s property to be used for value. Default is "Value".</param>
        public ArrayToDictionaryConverter(string keyPropertyName = "Key",
            string valuePropertyName = "Value")
        {
            KeyPropertyName = keyPropertyName;
            ValuePropertyName = valuePropertyName;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the JSON representation of the object.
        /// </summary>
        /// <param name="reader">The <see cref="T:Newtonsoft.Json.JsonReader"></see> to read from.</param>
        /// <param name="objectType">Type of the object.</param>
        /// <param name="existingValue">The existing value of object being read.</param>
        /// <param name="serializer">The calling serializer.</param>
        /// <returns>
        /// The object value.
        /// </returns>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            // Each array item must carry both named properties; a missing one throws, and a
            // repeated key makes ToDictionary throw.
            var result = JArray.Load(reader)
                .ToDictionary(
                    item => item[KeyPropertyName].Value<TKey>(),
                    item => item[ValuePropertyName].Value<TValue>());
            return result;
        }

        /// <summary>
        /// Writes the JSON representation of the object.
        /// </summary>
        /// <param name="writer">The <see cref="T:Newtonsoft.Json.JsonWriter"></see> to write to.</param>
        /// <param name="value">The value.</param>
        /// <param name="serializer">The calling serializer.</param>
        /// <exception cref="System.NotSupportedException"></exception>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Determines whether this instance can convert the specified object type.
        /// </summary>
        /// <param name="objectType">Type of the object.</param>
        /// <returns>
        /// <c>true</c> if this instance can convert the specified object type; otherwise, <c>false</c>.
        /// </returns>
        public override bool CanConvert(Type objectType)
        {
            // Returning false means it is used only when named in a JsonConverter attribute, as on
            // Person.ExtraItems.
            return false;
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="JsonConverter"/> can write JSON.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this <see cref="JsonConverter"/> can write JSON; otherwise, <c>false</c>.
        /// </value>
        public override bool CanWrite
        {
            get { return false; }
        }

        #endregion
    }
}
