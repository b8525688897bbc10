/*
 * Lets DateTime? values use the same text format as TimeZoneJsonConverter. On reading, an empty
 * string becomes null instead of throwing. On writing, null becomes a JSON null and any other
 * value goes to the non-nullable writer.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Talrenia.AspNetCore.Web.ModelBinding;

public class NullableTimeZoneJsonConverter : JsonConverter<DateTime?>
{
   private readonly TimeZoneJsonConverter _converter = new();

   public override DateTime? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
   {
      return TimeZoneJsonConverter.ReadLocal(ref reader);
   }

   public override void Write(Utf8JsonWriter writer, DateTime? value, JsonSerializerOptions options)
   {
      if (value == null)
      {
         writer.WriteNullValue();
         return;
      }

      _converter.Write(writer, value.Value, options);
   }
}
