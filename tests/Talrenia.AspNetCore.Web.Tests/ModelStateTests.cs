/*
 * Exercises the ModelStateDictionary extensions. It checks the error JSON shape, removal of
 * entries by key prefix, and adding errors from dictionaries or from a ModelValidationException.
 * It also checks a round trip through ModelStateTracker. Each assertion turns the state into a
 * field-to-messages dictionary or into serialized text so the result can be compared exactly.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Talrenia.Common.Validation;

namespace Talrenia.AspNetCore.Web.Tests;

public class ModelStateTests
{
   [Fact]
   public void ToJsonGivesTheErrorsByFieldOrAnEmptyObject()
   {
      var modelState = new ModelStateDictionary();
      modelState.AddModelError("Name", "Name is required.");

      // An empty state serializes to {} and carries no Status, so callers cannot rely on Status
      // being present.
      Assert.Equal("{\"Status\":\"ERROR\",\"Errors\":{\"Name\":[\"Name is required.\"]}}", JsonSerializer.Serialize(modelState.ToJson().Value));
      Assert.Equal("{}", JsonSerializer.Serialize(new ModelStateDictionary().ToJson().Value));
   }

   [Fact]
   public void RemoveStartsWithDropsTheEntriesUnderThePrefix()
   {
      var modelState = new ModelStateDictionary();
      modelState.AddModelError("Address.City", "a");
      modelState.AddModelError("Address.Zip", "b");
      modelState.AddModelError("Name", "c");

      // The entries Address.City and Address.Zip share the prefix and are dropped, while Name is
      // kept.
      modelState.RemoveStartsWith("Address");

      Assert.Equal(["Name"], modelState.Keys);
   }

   [Fact]
   public void AddModelErrorsPutsTheMessagesUnderTheirFields()
   {
      var modelState = new ModelStateDictionary();

      // One overload takes collections and another takes sets. Both put every message under its
      // own key.
      modelState.AddModelErrors(new Dictionary<string, IReadOnlyCollection<string>> { ["Name"] = ["a", "b"] });
      modelState.AddModelErrors(new Dictionary<string, IReadOnlySet<string>> { ["Born"] = new HashSet<string> { "c" } });
      // The exception's FieldName becomes the key and its Message becomes the error text.
      modelState.AddModelError(new ModelValidationException("Email", "d"));

      Assert.Equal(new Dictionary<string, string[]> { ["Name"] = ["a", "b"], ["Born"] = ["c"], ["Email"] = ["d"] }, modelState.ToDictionaryStringArray());
   }

   [Fact]
   public void ToModelStateTrackerHoldsTheErrorsAndHandsThemBack()
   {
      var modelState = new ModelStateDictionary();
      modelState.AddModelError("Name", "a");
      modelState.AddModelError("Name", "b");

      // Name with a and b becomes one set of two messages. Those messages are fed back into a new
      // state and must come out the same.
      var tracker = modelState.ToModelStateTracker();
      var fresh = new ModelStateDictionary();
      fresh.AddModelErrors(tracker.Errors);

      Assert.Equal(new HashSet<string> { "a", "b" }, tracker.Errors["Name"]);
      Assert.Equal(modelState.ToDictionaryStringArray(), fresh.ToDictionaryStringArray());
   }
}
