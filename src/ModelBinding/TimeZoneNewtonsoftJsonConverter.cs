/*
 * Newtonsoft converter that hands DateTime values to the app in server-local time. Reads accept
 * native date tokens or strings and convert UTC to local, and writes emit local time with its
 * offset. Nullable DateTime is handled too, with null tokens and empty strings mapped to null.
 */
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Talrenia.AspNetCore.Web.ModelBinding;

public class TimeZoneNewtonsoftJsonConverter : DateTimeConverterBase
{
   public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
   {
      if (reader.TokenType == JsonToken.Null)
      {
         if (objectType == typeof(DateTime?))
            return null;
         throw new JsonSerializationException($"Cannot convert null value to {objectType}.");
      }

      if (reader.TokenType == JsonToken.Date)
      {
         var dt = (DateTime)reader.Value!;
         // Local and Unspecified values are kept as they are; only UTC values are shifted.
         return dt.Kind == DateTimeKind.Utc ? dt.ToLocalTime() : dt;
      }

      if (reader.TokenType == JsonToken.String)
      {
         var s = reader.Value?.ToString();
         if (string.IsNullOrEmpty(s))
         {
            if (objectType == typeof(DateTime?))
               return null;
            throw new JsonSerializationException("Unable to parse empty string as DateTime.");
         }

         // Accept timezone-aware strings first
         if (DateTimeOffset.TryParse(s, out var doff))
         {
            return doff.LocalDateTime;
         }

         if (DateTime.TryParse(s, out var dt))
         {
            return dt.Kind == DateTimeKind.Utc ? dt.ToLocalTime() : dt;
         }

         throw new JsonSerializationException("Unable to parse '" + s + "' as a valid DateTime.");
      }

      throw new JsonSerializationException($"Unexpected token type {reader.TokenType} when parsing DateTime.");
   }

   public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
   {
      if (value == null)
      {
         writer.WriteNull();
         return;
      }

      var dt = (DateTime)value;
      // The zzz specifier adds the local offset, so 10:00 UTC is written as 12:00:00.000+02:00 on
      // a UTC+2 server.
      var local = dt.Kind == DateTimeKind.Utc ? dt.ToLocalTime() : dt;
      // Write ISO 8601 string including local offset so clients can properly interpret
      writer.WriteValue(local.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz", CultureInfo.InvariantCulture));
   }

   public override bool CanConvert(Type objectType)
   {
      return objectType == typeof(DateTime) || objectType == typeof(DateTime?);
   }
}
