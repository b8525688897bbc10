/*
 * Moves validation errors between ModelStateDictionary and other shapes: it removes entries by key
 * prefix, flattens errors into a key-to-messages dictionary that feeds both the JSON error
 * response and the tracker, and copies messages from dictionaries or a validation exception back
 * into model state.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Talrenia.Common.Validation;

namespace Talrenia.AspNetCore.Web;

public static class ExtensionMethods
{
   public static void RemoveStartsWith(this ModelStateDictionary msdict, string value)
   {
      // Matching entries are copied to a list first, because removing them while enumerating the
      // dictionary itself would break the enumeration.
      var keysToRemove = msdict.Where(k => k.Key.StartsWith(value)).ToList();
      foreach (var key in keysToRemove)
      {
         msdict.Remove(key.Key);
      }
   }

   public static JsonResult ToJson(this ModelStateDictionary msdict)
   {
      // An invalid state yields {Status = "ERROR", Errors = ...}, and a valid one yields an empty
      // JSON object.
      if (!msdict.IsValid)
      {
         var errors = msdict.ToDictionaryStringArray();
         return new JsonResult(new { Status = "ERROR", Errors = errors });
      }
      return new JsonResult(new { });
   }

   public static Dictionary<string, string[]> ToDictionaryStringArray(this ModelStateDictionary msdict)
   {
      // Every key appears, including keys without errors, which map to an empty array.
      var modelStateErrors = msdict.ToDictionary(
          kvp => kvp.Key,
          kvp => kvp.Value.Errors.Select(e => e.ErrorMessage).ToArray()
      );

      return modelStateErrors;
   }

   public static ModelStateTracker ToModelStateTracker(this ModelStateDictionary msdict)
   {
      ModelStateTracker mst = new ModelStateTracker();
      mst.AddErrors(msdict.ToDictionaryStringArray());
      return mst;
   }

   public static void AddModelErrors(this ModelStateDictionary ModelState, IReadOnlyDictionary<string, IReadOnlyCollection<string>> modelState)
   {
      foreach (var state in modelState)
      {
         foreach (var message in state.Value)
         {
            ModelState.AddModelError(state.Key, message);
         }
      }
   }

   public static void AddModelErrors(this ModelStateDictionary ModelState, IReadOnlyDictionary<string, IReadOnlySet<string>> modelState)
   {
      foreach (var state in modelState)
      {
         foreach (var message in state.Value)
         {
            ModelState.AddModelError(state.Key, message);
         }
      }
   }

   public static void AddModelError(this ModelStateDictionary ModelState, ModelValidationException modelValidationException)
   {
      // The exception's FieldName becomes the model-state key, so the message is attached to that
      // field's entry.
      ModelState.AddModelError(modelValidationException.FieldName, modelValidationException.Message);
   }

}
