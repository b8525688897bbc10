using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;

using Newtonsoft.Json.Serialization;

namespace Talrenia.AspNetCore.Web.Json;
public class IgnoreForeignKeysFilter : IPropertyFilter
{
   public bool ShouldIgnore(System.Reflection.MemberInfo member, JsonProperty property)
   {
      var fkAttr = member.GetCustomAttribute<ForeignKeyAttribute>() != null;
      var invAttr = member.GetCustomAttribute<InversePropertyAttribute>() != null;
      return fkAttr || invAttr;
   }
}
