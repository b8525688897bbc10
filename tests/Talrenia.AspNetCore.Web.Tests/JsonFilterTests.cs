/*
 * Checks that both JSON stacks leave only Id and ParentId when they serialize an entity that has a
 * parent, children and an ignored secret. Newtonsoft needs the chained resolver with both filters.
 * System.Text.Json needs only the foreign-key modifier, because it honours its own JsonIgnore.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization.Metadata;
using Newtonsoft.Json;
using Talrenia.AspNetCore.Web.Json;

namespace Talrenia.AspNetCore.Web.Tests;

public class JsonFilterTests
{
   public class Entity
   {
      public int Id { get; set; }
      public int? ParentId { get; set; }
      [ForeignKey(nameof(ParentId))]
      public Entity? Parent { get; set; }
      [InverseProperty(nameof(Parent))]
      public List<Entity>? Children { get; set; }
      [System.Text.Json.Serialization.JsonIgnore]
      public string? Secret { get; set; }
   }

   /// <summary>
   /// Every member is filled in, so any member a filter failed to remove would show up in the
   /// output.
   /// </summary>
   private static readonly Entity Child = new() { Id = 1, ParentId = 2, Parent = new Entity { Id = 2 }, Children = [], Secret = "s" };

   [Fact]
   public void ChainedContractResolverLeavesOutFilteredMembers()
   {
      var resolver = new ChainedContractResolver()
         .AddFilter(new IgnoreForeignKeysFilter())
         .AddFilter(new SystemTextJsonIgnoreFilter());

      // Together the two filters must remove Parent, Children and Secret. Each filter's share of
      // that work is not shown separately.
      var json = JsonConvert.SerializeObject(Child, new JsonSerializerSettings { ContractResolver = resolver });

      Assert.Equal("{\"Id\":1,\"ParentId\":2}", json);
   }

   [Fact]
   public void IgnoreForeignKeysModifierLeavesOutNavigations()
   {
      var options = new System.Text.Json.JsonSerializerOptions
      {
         TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { new IgnoreForeignKeysModifier().ModifyTypeInfo } },
      };

      // Secret is left out by System.Text.Json's own attribute, so this output shows that the
      // modifier alone removes Parent and Children.
      Assert.Equal("{\"Id\":1,\"ParentId\":2}", System.Text.Json.JsonSerializer.Serialize(Child, options));
   }
}
