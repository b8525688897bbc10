/*
 * Converts DateTime to and from JSON strings in the server's local time. Reading accepts only
 * string tokens. An empty string becomes null, which the non-nullable Read turns into a
 * JsonException. Offset-bearing text is shifted to local time. Writing always emits local time
 * with its offset, so 12:00Z on a +01:00 server is written as 13:00:00.000+01:00.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Talrenia.AspNetCore.Web.ModelBinding;

public class TimeZoneJsonConverter : JsonConverter<DateTime>
{
   public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
   {
      return ReadLocal(ref reader) ?? throw new JsonException("Unable to parse empty string as DateTime.");
   }

   // Reads a string as local time; null for an empty string.
   internal static DateTime? ReadLocal(ref Utf8JsonReader reader)
   {
      if (reader.TokenType != JsonTokenType.String)
      {
         throw new JsonException($"Unexpected token type {reader.TokenType} when parsing DateTime.");
      }

      var s = reader.GetString();
      if (string.IsNullOrEmpty(s))
      {
         return null;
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

      throw new JsonException("Unable to parse '" + s + "' as a valid DateTime.");
   }

   public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
   {
      // Local and Unspecified values are written as they are, and zzz gives them the local offset.
      var local = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
      // Write ISO 8601 string including local offset so clients can properly interpret
      writer.WriteStringValue(local.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz", CultureInfo.InvariantCulture));
   }
}
