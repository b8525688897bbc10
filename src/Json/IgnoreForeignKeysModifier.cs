/*
 * Acts as the System.Text.Json counterpart of IgnoreForeignKeysFilter: it drops each property of
 * an object contract whose attributes, inherited ones included, contain ForeignKeyAttribute or
 * InversePropertyAttribute.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization.Metadata;

namespace Talrenia.AspNetCore.Web.Json;
public class IgnoreForeignKeysModifier
{
   public void ModifyTypeInfo(JsonTypeInfo ti)
   {
      // Other kinds, such as collections, have no property list to edit.
      if (ti.Kind != JsonTypeInfoKind.Object)
      {
         return;
      }

      // Matches are collected first and removed afterwards, so the list isn't changed during
      // enumeration.
      var depPropertiesToRemove = new List<JsonPropertyInfo>();

      foreach (var property in ti.Properties)
      {
         if (property.AttributeProvider != null)
         {
            bool hasExcludeAttribute = property.AttributeProvider.GetCustomAttributes(typeof(ForeignKeyAttribute), true).Any()
                                    || property.AttributeProvider.GetCustomAttributes(typeof(InversePropertyAttribute), true).Any();

            if (hasExcludeAttribute)
            {
               depPropertiesToRemove.Add(property);
            }
         }
      }

      foreach (var prop in depPropertiesToRemove)
      {
         ti.Properties.Remove(prop);
      }
   }
}
