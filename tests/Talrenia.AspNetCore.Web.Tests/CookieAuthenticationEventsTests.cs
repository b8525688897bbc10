/*
 * Drives the two cookie hooks directly, using hand-built contexts and no running server. A sign-in
 * that is not persistent must become persistent and expire about ExpireInterval from now, while a
 * sign-in that is already persistent keeps its missing expiry. Validation must renew, replacing
 * the stamp, when the LastRefreshed stamp is missing, 11 minutes old, or the request sends
 * no-cache. A 1-minute-old stamp with max-age=0 is not renewed. Every case must end with exactly
 * one recent stamp.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Talrenia.AspNetCore.Mvc.Security;

namespace Talrenia.AspNetCore.Web.Tests;

public class CookieAuthenticationEventsTests
{
   private const string LastRefreshed = CookieAuthenticationEvents<object>.LastRefreshed;
   private static readonly AuthenticationScheme Scheme = new("Cookies", null, typeof(CookieAuthenticationHandler));
   private readonly CookieAuthenticationEvents<object> _events = new();

   private Task SignIn(AuthenticationProperties properties)
   {
      // The caller's properties object goes into the context, so the test can inspect what
      // OnSigningIn changed on it.
      return _events.OnSigningIn(new CookieSigningInContext(new DefaultHttpContext(), Scheme, new CookieAuthenticationOptions(), new ClaimsPrincipal(), properties, new CookieOptions()));
   }

   [Fact]
   public async Task OnSigningInMakesASignInPersistentWithAnExpiry()
   {
      var properties = new AuthenticationProperties();
      var persistent = new AuthenticationProperties { IsPersistent = true };

      await SignIn(properties);
      await SignIn(persistent);

      Assert.True(properties.IsPersistent);
      // The lower bound allows one minute of slack for the time between the sign-in and this
      // check.
      Assert.InRange(properties.ExpiresUtc!.Value - DateTimeOffset.UtcNow, _events.ExpireInterval - TimeSpan.FromMinutes(1), _events.ExpireInterval);
      Assert.Null(persistent.ExpiresUtc);
   }

   [Theory]
   [InlineData(null, null, true)]
   [InlineData(-11, null, true)]
   [InlineData(-1, "no-cache", true)]
   [InlineData(-1, "max-age=0", false)]
   public async Task OnValidatePrincipalStampsAndRenewsWhenStaleOrAsked(int? stampedMinutesAgo, string? cacheControl, bool renews)
   {
      var identity = new ClaimsIdentity("Cookies");
      // For the null case the stamp is computed but never added, so any claim found afterwards was
      // created by the hook.
      var stamp = DateTimeOffset.UtcNow.AddMinutes(stampedMinutesAgo ?? 0).ToString("o");
      if (stampedMinutesAgo != null)
      {
         identity.AddClaim(new Claim(LastRefreshed, stamp));
      }
      var http = new DefaultHttpContext();
      http.Request.Headers.CacheControl = cacheControl;
      var context = new CookieValidatePrincipalContext(http, Scheme, new CookieAuthenticationOptions(), new AuthenticationTicket(new ClaimsPrincipal(identity), "Cookies"));

      await _events.OnValidatePrincipal(context);

      Assert.Equal(renews, context.ShouldRenew);
      // Single proves that a renewal replaces the old stamp rather than adding a second one.
      var claim = Assert.Single(context.Principal!.FindAll(LastRefreshed));
      Assert.Equal(renews, claim.Value != stamp);
      // This also holds when nothing is renewed, because the kept stamp is only one minute old.
      Assert.InRange(DateTimeOffset.UtcNow - DateTimeOffset.Parse(claim.Value), TimeSpan.Zero, TimeSpan.FromMinutes(2));
   }
}
