/*
 * Checks that the MVC and minimal API options registered by AddTimezoneConverter and the
 * Newtonsoft converter behave the same way. They must write a UTC instant as local time with its
 * offset, whatever the current culture is. They must read Z, offset and empty strings back as
 * local time, or as null for DateTime?. They must reject non-dates with matching messages.
 */
using System.Globalization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Talrenia.AspNetCore.Web;
using Talrenia.AspNetCore.Web.ModelBinding;

namespace Talrenia.AspNetCore.Web.Tests;

public class TimeZoneConverterTests
{
   /// <summary>
   /// The Kind is Utc, so the writers must convert this value to local time before formatting it.
   /// </summary>
   private static readonly DateTime Instant = new(2026, 3, 1, 12, 0, 0, DateTimeKind.Utc);

   public static TheoryData<string> Serializers => new() { "mvc", "minimal", "newtonsoft" };

   // Writes and reads JSON the way the app's MVC, Minimal API or Newtonsoft.Json setup does.
   private static (Func<object, string> Write, Func<string, Type, object?> Read) Serializer(string name)
   {
      // Newtonsoft gets only the converter. The other two setups read the options that
      // AddTimezoneConverter configured in a fresh service provider.
      if (name == "newtonsoft")
      {
         var settings = new JsonSerializerSettings { Converters = { new TimeZoneNewtonsoftJsonConverter() } };
         return (v => JsonConvert.SerializeObject(v, settings), (s, t) => JsonConvert.DeserializeObject(s, t, settings));
      }

      var provider = new ServiceCollection().AddTimezoneConverter().BuildServiceProvider();
      var options = name == "mvc"
         ? provider.GetRequiredService<IOptions<Microsoft.AspNetCore.Mvc.JsonOptions>>().Value.JsonSerializerOptions
         : provider.GetRequiredService<IOptions<Microsoft.AspNetCore.Http.Json.JsonOptions>>().Value.SerializerOptions;
      return (v => System.Text.Json.JsonSerializer.Serialize(v, options), (s, t) => System.Text.Json.JsonSerializer.Deserialize(s, t, options));
   }

   [Theory]
   [MemberData(nameof(Serializers))]
   public void WritesLocalTimeWithOffsetAndReadsInstantsAsLocalTime(string name)
   {
      var (write, read) = Serializer(name);

      var culture = CultureInfo.CurrentCulture;
      // The Thai culture uses the Buddhist calendar. A writer that formatted with the current
      // culture would print year 2569 and fail the exact parse below.
      CultureInfo.CurrentCulture = new CultureInfo("th-TH"); // Buddhist calendar: 2026 is 2569
      try
      {
         // Deserializing as a string removes the JSON quotes and escaping around the written date.
         var text = System.Text.Json.JsonSerializer.Deserialize<string>(write(Instant))!;
         var written = DateTimeOffset.ParseExact(text, "yyyy-MM-ddTHH:mm:ss.fffzzz", CultureInfo.InvariantCulture);
         Assert.Equal(Instant, written.UtcDateTime);
         // The written offset must be the local zone's offset at that instant, which also covers
         // daylight-saving rules.
         Assert.Equal(TimeZoneInfo.Local.GetUtcOffset(Instant), written.Offset);
      }
      finally
      {
         // CurrentCulture is per thread, so it is restored here to keep the change from leaking
         // into later tests.
         CultureInfo.CurrentCulture = culture;
      }
      // In a DateTime? array, a value must be written exactly as a plain DateTime would be, and
      // null must be written as JSON null.
      Assert.Equal($"[{write(Instant)},null]", write(new DateTime?[] { Instant, null }));

      var local = Instant.ToLocalTime();
      Assert.Equal(local, read("\"2026-03-01T12:00:00Z\"", typeof(DateTime)));
      // 14:00 at +02:00 is 12:00Z, so it must give the same local time as the Z string.
      Assert.Equal(local, read("\"2026-03-01T14:00:00+02:00\"", typeof(DateTime?)));
      Assert.Null(read("\"\"", typeof(DateTime?)));
   }

   [Theory]
   [InlineData("minimal", "\"nope\"", "Unable to parse 'nope' as a valid DateTime.")]
   [InlineData("minimal", "\"\"", "Unable to parse empty string as DateTime.")]
   [InlineData("minimal", "1", "Unexpected token type Number when parsing DateTime.")]
   [InlineData("newtonsoft", "\"nope\"", "Unable to parse 'nope' as a valid DateTime.")]
   [InlineData("newtonsoft", "\"\"", "Unable to parse empty string as DateTime.")]
   [InlineData("newtonsoft", "1", "Unexpected token type Integer when parsing DateTime.")]
   public void RejectsWhatIsNotADate(string name, string json, string message)
   {
      var (_, read) = Serializer(name);

      // ThrowsAny and StartsWith accept any exception type, and any text a serializer adds after
      // the converter's message. The Newtonsoft cases expect its reader's token name, Integer,
      // where System.Text.Json reports Number.
      var error = Assert.ThrowsAny<Exception>(() => read(json, typeof(DateTime)));
      Assert.StartsWith(message, error.Message);
   }
}
