/*
 * Holds the credentials for an Office 365 account: an access token, its expiry, the account email
 * and a serialized token cache with its format. It is filled in one of three ways: through the
 * full constructor, from an MSAL AuthenticationResult, or from values stored on an
 * ExchangeCalendarTimeline.
 */
using System;
using System.Linq;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public class Office365Credentials
{
    internal DateTimeOffset ValidUntil { get; private set; }
    internal string AccessToken { get; private set; }
    internal string Email { get; private set; }
    internal byte[] SerializedTokenCache { get; private set; }
    internal string SerializedTokenCacheFormat { get; private set; }

    /// <summary>
    /// The expiry is stored exactly as passed in. SerializedTokenCacheFormat is left unset here,
    /// because only the two setter methods assign it.
    /// </summary>
    public Office365Credentials(
        DateTimeOffset validUntilUtc, 
        string accessToken,
        string email,
        byte[] serializedTokenCache)
    {
        ValidUntil = validUntilUtc;
        AccessToken = accessToken;
        Email = email;
        SerializedTokenCache = serializedTokenCache;
    }

    public Office365Credentials()
    {
        
    }

    public void SetGlobalCredentials(AuthenticationResult authResult, byte[] serializedTokenCache, string serializedTokenCacheFormat)
    {
        // ExpiresOn is converted to UTC, so the stored expiry uses the same offset whichever way
        // the credentials were filled.
        ValidUntil = authResult.ExpiresOn.ToUniversalTime();
        AccessToken = authResult.AccessToken;
        Email = authResult.Account.Username;
        SerializedTokenCacheFormat = serializedTokenCacheFormat;
        SerializedTokenCache = serializedTokenCache;
    }

    public void SetGlobalCredentialsFromTimelineOptions(ExchangeCalendarTimeline timeline)
    {
        try
        {
            // If the stored text cannot be parsed, ValidUntil falls back to MinValue, which is
            // earlier than any real time, so the token reads as already expired.
            ValidUntil = DateTimeOffset.Parse(timeline.ValidUntilUtc);
        }
        catch (FormatException)
        {
            ValidUntil = DateTimeOffset.MinValue;
        }

        AccessToken = timeline.AccessToken;
        // Each stored element is cast to byte to rebuild the cache as a byte array.
        SerializedTokenCache = timeline.SerializedTokenCache.Select(n => (byte)n).ToArray();
        SerializedTokenCacheFormat = timeline.SerializedTokenCacheFormat;
    }
}
