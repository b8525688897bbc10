/*
 * Registers the same two date converters with both the MVC JSON options and the minimal API JSON
 * options, so controller JsonResults and minimal API endpoints serialize dates the same way.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Talrenia.AspNetCore.Web.ModelBinding;

namespace Talrenia.AspNetCore.Web;

public static class DateTimeUtcExtensions
{
   public static IServiceCollection AddTimezoneConverter(this IServiceCollection services)
   {
      // For MVC (JsonResult)
      services.Configure<JsonOptions>(options =>
      {
         options.JsonSerializerOptions.Converters.Add(new TimeZoneJsonConverter());
         options.JsonSerializerOptions.Converters.Add(new NullableTimeZoneJsonConverter());
      });

      // For Minimal API
      services.Configure<Microsoft.AspNetCore.Http.Json.JsonOptions>(options =>
      {
         options.SerializerOptions.Converters.Add(new TimeZoneJsonConverter());
         options.SerializerOptions.Converters.Add(new NullableTimeZoneJsonConverter());
      });

      // Returns the collection so registration calls can be chained.
      return services;
   }
}
