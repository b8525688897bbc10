/*
 * Sets up a web app whose JSON handling, cookie sign-in and error reporting come from the Talrenia
 * helpers, then exposes small endpoints that exercise each one. Minimal API JSON keeps whatever
 * type resolver is already set and adds a modifier that drops navigation members. Newtonsoft JSON
 * gets its own settings, built once and used only by the Newtonsoft order endpoint. One
 * CookieAuthenticationEvents instance supplies both cookie hooks. PeopleController reports
 * validation problems through ModelState.ToJson.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Security.Claims;
using System.Text.Json.Serialization.Metadata;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Talrenia.AspNetCore.Mvc.Security;
using Talrenia.AspNetCore.Web;
using Talrenia.AspNetCore.Web.Json;
using Talrenia.AspNetCore.Web.ModelBinding;
using Talrenia.Common.Validation;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers();
builder.Services.AddTimezoneConverter();
// Falls back to DefaultJsonTypeInfoResolver only when no resolver is set, so the modifier is added
// on top of an existing one rather than replacing it.
builder.Services.ConfigureHttpJsonOptions(o =>
   o.SerializerOptions.TypeInfoResolver = (o.SerializerOptions.TypeInfoResolver ?? new DefaultJsonTypeInfoResolver())
      .WithAddedModifier(new IgnoreForeignKeysModifier().ModifyTypeInfo));

// This single instance is shared by every request, because its handler delegates are copied into
// the cookie options.
var events = new CookieAuthenticationEvents<User>();
builder.Services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme).AddCookie(o =>
{
   o.Events.OnSigningIn = events.OnSigningIn;
   o.Events.OnValidatePrincipal = events.OnValidatePrincipal;
});
builder.Services.AddAuthorization();

// Newtonsoft does not read System.Text.Json's JsonIgnore, so without SystemTextJsonIgnoreFilter
// the Secret property of Order would be written.
var newtonsoft = new JsonSerializerSettings
{
   ContractResolver = new ChainedContractResolver().AddFilter(new IgnoreForeignKeysFilter()).AddFilter(new SystemTextJsonIgnoreFilter()),
   Converters = { new TimeZoneNewtonsoftJsonConverter() },
};

var app = builder.Build();
app.MapControllers();

app.MapPost("/orders", (Order order) => order);
app.MapPost("/orders/newtonsoft", async (HttpRequest request) =>
{
   // The body is read as text and then passed through the same settings that write the reply, so
   // both directions use the time-zone converter and the filters.
   var order = JsonConvert.DeserializeObject<Order>(await new StreamReader(request.Body).ReadToEndAsync(), newtonsoft);
   return Results.Content(JsonConvert.SerializeObject(order, newtonsoft), "application/json");
});

// Because the route has no name segment, the name is bound from the query string. SignInAsync uses
// the default cookie scheme, so OnSigningIn runs.
app.MapPost("/login", async (HttpContext http, string name) =>
   await http.SignInAsync(new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Name, name)], "cookie"))));
// When the principal has no LastRefreshed claim, ?.Value returns null.
app.MapGet("/me", (ClaimsPrincipal user) => new
{
   user.Identity!.Name,
   LastRefreshed = user.FindFirst(CookieAuthenticationEvents<User>.LastRefreshed)?.Value,
}).RequireAuthorization();

app.Run();

public record User(string Name);

public class Order
{
   public int Id { get; set; }
   public DateTime Placed { get; set; }
   public DateTime? Shipped { get; set; }
   public int? ParentId { get; set; }
   [ForeignKey(nameof(ParentId))]
   public Order? Parent { get; set; }
   [InverseProperty(nameof(Parent))]
   public List<Order>? Children { get; set; }
   [System.Text.Json.Serialization.JsonIgnore]
   public string? Secret { get; set; }
}

public class Person
{
   [Required]
   public string? Name { get; set; }
   public DateTime? Born { get; set; }
}

public class PeopleController : Controller
{
   [HttpPost("/people")]
   public IActionResult Post([FromBody] Person person)
   {
      try
      {
         // If person or Born is null, the lifted comparison is false, so no error is added.
         if (person?.Born > DateTime.Now)
         {
            throw new ModelValidationException(nameof(Person.Born), "Born cannot be in the future.");
         }
      }
      catch (ModelValidationException e)
      {
         // This control is not marked ApiController, so an invalid model is not rejected
         // automatically. The Required error on Name and this error both end up in ModelState.
         ModelState.AddModelError(e);
      }
      // When ModelState holds no errors, ToJson gives an empty object.
      return ModelState.ToJson();
   }
}
