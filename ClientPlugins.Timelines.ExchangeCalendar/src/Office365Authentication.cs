/*
 * Gets Microsoft Graph tokens through MSAL and hands each result, with the serialized token cache,
 * to the shared Office365Credentials object. RefreshTokenSilentlyAsync copies the saved cache
 * bytes into _tokenCache. The before-access hook feeds those bytes to MSAL, and the after-access
 * hook overwrites them when MSAL changes the cache. A silent acquisition runs first, with
 * interactive sign-in used instead when the caller asks for it or when MSAL says user interaction
 * is required.
 */
using Finkit.ManicTime.Shared.Logging;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public static class AuthenticationConstants
{
    public const string ClientId = "<your-client-id>";
    public const string ReplyUri = "http://localhost";

    /// <summary>
    /// Both the interactive and silent token calls request these scopes, so a change here applies
    /// to both.
    /// </summary>
    public static string[] GraphScopes = ["Calendars.Read", "Calendars.Read.Shared", "Directory.Read.All", "User.Read"];
}

public class Office365Authentication
{
    private readonly Office365Credentials _globalCredentials;

    public Office365Authentication(Office365Credentials globalCredentials)
    {
        _globalCredentials = globalCredentials;
    }

    /// <summary>
    /// Cache bytes shared by the refresh method and both cache hooks; null means there is nothing
    /// to load into MSAL.
    /// </summary>
    private byte[]? _tokenCache;

    private const string MsalV3TokenCacheFormat = "MsalV3";

    public async Task AuthenticateAsync(CancellationToken cancellationToken)
    {
        var publicClientApplication = PublicClientApplicationBuilder.Create(AuthenticationConstants.ClientId)
            .WithAuthority(AadAuthorityAudience.AzureAdAndPersonalMicrosoftAccount)
            .WithRedirectUri(AuthenticationConstants.ReplyUri)
            .Build();
        // Only an after-access hook is set, so sign-in starts from an empty cache and _tokenCache
        // receives what MSAL writes afterwards.
        publicClientApplication.UserTokenCache.SetAfterAccess(TokenCache_SetAfterAccess);
        var authenticationResult = await publicClientApplication
            .AcquireTokenInteractive(AuthenticationConstants.GraphScopes).ExecuteAsync(cancellationToken);
        _globalCredentials.SetGlobalCredentials(authenticationResult, _tokenCache, MsalV3TokenCacheFormat);
    }

    public async Task RefreshTokenSilentlyAsync(bool shouldAuthenticate, CancellationToken cancellationToken)
    {
        try
        {
            // Must be set before any MSAL call, because TokenCache_SetBeforeAccess reads this
            // field to rebuild the cache.
            _tokenCache = _globalCredentials.SerializedTokenCache;
            if (shouldAuthenticate)
            {
                await AuthenticateAsync(cancellationToken).ConfigureAwait(false);
                return;
            }

            var publicClientApplication = PublicClientApplicationBuilder.Create(AuthenticationConstants.ClientId)
                .WithRedirectUri(AuthenticationConstants.ReplyUri)
                .Build();
            publicClientApplication.UserTokenCache.SetBeforeAccess(TokenCache_SetBeforeAccess);
            // The account lookup triggers the before-access hook, which loads the saved cache;
            // with no saved account, account is null, the silent call throws
            // MsalUiRequiredException, and the catch below signs in interactively.
            var account = (await publicClientApplication.GetAccountsAsync().ConfigureAwait(false)).FirstOrDefault();
            // Any cache change made by the silent call, such as a refreshed token, is copied into
            // _tokenCache before it is stored below.
            publicClientApplication.UserTokenCache.SetAfterAccess(TokenCache_SetAfterAccess);
            var authenticationResult = await publicClientApplication
                .AcquireTokenSilent(AuthenticationConstants.GraphScopes, account)
                .ExecuteAsync();
            _globalCredentials.SetGlobalCredentials(authenticationResult, _tokenCache, MsalV3TokenCacheFormat);
        }
        catch (MsalUiRequiredException)
        {
            await AuthenticateAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            // Any other failure, including one from the interactive path, is logged and not
            // rethrown, so the caller sees normal completion.
            ApplicationLog.WriteError(e);
        }
    }

    private void TokenCache_SetBeforeAccess(TokenCacheNotificationArgs args)
    {
        if (_tokenCache == null) return;

        try
        {
            // Tries the MSAL v3 format first, then the ADAL v3 format. If both fail, both errors
            // are logged and MSAL continues with an empty cache.
            args.TokenCache.DeserializeMsalV3(_tokenCache);
        }
        catch (Exception e)
        {
            ApplicationLog.WriteError(e);
            try
            {
                args.TokenCache.DeserializeAdalV3(_tokenCache);
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }
        }
    }

    private void TokenCache_SetAfterAccess(TokenCacheNotificationArgs args)
    {
        // Skips accesses that left the cache unchanged, so _tokenCache keeps its previous bytes.
        if (!args.HasStateChanged) return;

        _tokenCache = args.TokenCache.SerializeMsalV3();
    }
}
