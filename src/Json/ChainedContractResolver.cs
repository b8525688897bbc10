/*
 * Extends Newtonsoft's default contract resolver so that a property is left out of serialization
 * when any registered filter flags it; filters run in the order they were added, and the first
 * match stops the check.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Talrenia.AspNetCore.Web.Json;
public class ChainedContractResolver : DefaultContractResolver
{
   private readonly List<IPropertyFilter> _filters = new List<IPropertyFilter>();

   
   /// <summary>
   /// Returns the resolver itself so filters can be chained.
   /// </summary>
   public ChainedContractResolver AddFilter(IPropertyFilter filter)
   {
      _filters.Add(filter);
      return this;
   }

   protected override JsonProperty CreateProperty(System.Reflection.MemberInfo member, MemberSerialization memberSerialization)
   {
      var prop = base.CreateProperty(member, memberSerialization);
      foreach (var f in _filters)
      {
         if (f.ShouldIgnore(member, prop))
         {
            prop.ShouldSerialize = _ => false;
            prop.Ignored = true;
            break;
         }
      }

      return prop;
   }
}
