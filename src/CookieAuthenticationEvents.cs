using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authentication.Cookies;


namespace Talrenia.AspNetCore.Mvc.Security;

/// <summary>
/// Cookie events that make sign-ins persistent and restamp a last-refreshed claim on validation.
/// </summary>
public class CookieAuthenticationEvents<TUser>
   where TUser : class
{
   public const string LastRefreshed = "http://schemas.talrenia.com/identity/claims/lastrefreshed";
   public TimeSpan ExpireInterval { get; set; } = TimeSpan.FromDays(1);
   public TimeSpan RefreshInterval { get; set; } = TimeSpan.FromMinutes(10);

   public Task OnSigningIn(CookieSigningInContext context)
   {
      // A sign-in already marked persistent keeps its own expiry, even when it has none.
      if (!context.Properties.IsPersistent)
      {
         context.Properties.ExpiresUtc = DateTimeOffset.UtcNow.Add(ExpireInterval);
         context.Properties.IsPersistent = true;
      }

      return Task.CompletedTask;
   }

   public async Task OnValidatePrincipal(CookieValidatePrincipalContext context)
   {
      var shouldRefreshTimestamp = false;

      var principal = context.Principal ?? throw new System.ArgumentNullException("Principal");

      // The stamp is written to the first identity only, while FindFirst below searches all
      // identities.
      var id = principal.Identities.First();

      var lastRefreshedClaim = principal.FindFirst(LastRefreshed);

      // if the timestamp is present and it's older then expiration,
      // then we need to force replacing the cookie.
      if (lastRefreshedClaim != null && DateTimeOffset.TryParse(lastRefreshedClaim.Value, out var lastRefreshedTime))
      {
         // A stamp in the future gives a negative age and never triggers a refresh.
         if (DateTimeOffset.UtcNow - lastRefreshedTime > RefreshInterval)
         {
            shouldRefreshTimestamp = true;
         }
      }
      else
      {
         // A missing or unparsable stamp counts as stale, so a fresh sign-in is stamped on its
         // first validated request.
         shouldRefreshTimestamp = true;
      }

      // if the client sends cache-control: no-cache, we should rewnew as well.
      if (context.Request.Headers.TryGetValue("Cache-Control", out var cacheControl))
      {
         // Substring match: "no-cache" anywhere in any header value counts, while "max-age=0"
         // alone does not.
         if (cacheControl.Any(v => v?.Contains("no-cache", StringComparison.OrdinalIgnoreCase) == true))
         {
            shouldRefreshTimestamp = true;
         }
      }

      // if we determined that we need to refresh the last timestamp...
      if (shouldRefreshTimestamp)
      {
         // We replace principal only if there has been a change to avoid unnecessary recomputations.
         // Remove existing claim to avoid duplicates and update it.
         var existingClaims = id.FindAll(LastRefreshed).ToList(); // ToList to avoid enumeration change error
         foreach (var claim in existingClaims)
         {
            id.RemoveClaim(claim);
         }

         // The "o" round-trip format keeps the offset, which DateTimeOffset.TryParse reads back
         // above.
         id.AddClaim(new Claim(LastRefreshed, DateTimeOffset.UtcNow.ToString("o")));

        context.ReplacePrincipal(principal);

        // Mark for the cookie to be renewed (sliding expiration semantics)
        context.ShouldRenew = true;

        await Task.CompletedTask;
      }
   }
}
