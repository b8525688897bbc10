/*
 * Flags any member carrying ForeignKeyAttribute or InversePropertyAttribute, so a
 * ChainedContractResolver using this filter leaves those members out of the JSON.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;

using Newtonsoft.Json.Serialization;

namespace Talrenia.AspNetCore.Web.Json;
public class IgnoreForeignKeysFilter : IPropertyFilter
{
   public bool ShouldIgnore(System.Reflection.MemberInfo member, JsonProperty property)
   {
      var hasForeignKey = member.GetCustomAttribute<ForeignKeyAttribute>() != null;
      var hasInverseProperty = member.GetCustomAttribute<InversePropertyAttribute>() != null;
      return hasForeignKey || hasInverseProperty;
   }
}
