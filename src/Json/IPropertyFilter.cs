/*
 * Decides whether a reflected member is left out of Newtonsoft serialization.
 */
using Newtonsoft.Json.Serialization;

namespace Talrenia.AspNetCore.Web.Json;
public interface IPropertyFilter
{
   bool ShouldIgnore(System.Reflection.MemberInfo member, JsonProperty property);
}
