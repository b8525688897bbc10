/*
 * Lets the Newtonsoft resolver honor System.Text.Json's JsonIgnore, flagging any member that
 * carries it whatever its Condition setting.
 */
using System.Reflection;
using System.Text.Json.Serialization;

using Newtonsoft.Json.Serialization;

namespace Talrenia.AspNetCore.Web.Json;
public class SystemTextJsonIgnoreFilter : IPropertyFilter
{
   public  bool ShouldIgnore(System.Reflection.MemberInfo member, JsonProperty property)
   {
      var attr = member.GetCustomAttribute<JsonIgnoreAttribute>();
      return attr != null;
   }
}
