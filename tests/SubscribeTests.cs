/*
 * Checks what the subscribe endpoint answers and stores on a freshly installed store: a trimmed
 * address with a consent log entry, a refusal for a repeat, for malformed addresses, when disabled
 * and when no type is ticked by default. It also checks activation-email mode, where the
 * subscription stays inactive until the emailed link is followed.
 */
using System.Text.RegularExpressions;
using MelveVo.Plugin.Promotion.NewsletterSubscription;
using Nop.Core.Domain.Messages;
using Nop.Data;

namespace NewsletterSubscription.Tests;

public class SubscribeTests
{
    [Fact]
    public async Task SubscribeCreatesTheSubscriptionLogsConsentThenSaysAlreadySubscribed()
    {
        using var store = new StoreFactory();
        var client = await store.InstallAsync();
        var token = await StoreFactory.GetTokenAsync(client);

        // Surrounding spaces are trimmed before saving, and success comes with an empty Result.
        Assert.Equal((true, ""), await StoreFactory.SubscribeAsync(client, token, " ann@example.com "));
        var subscription = Assert.Single(store.Data.Query<NewsLetterSubscription>());
        Assert.Equal("ann@example.com", subscription.Email);
        Assert.True(subscription.Active);
        // Subscribing directly records exactly one GDPR consent entry with this wording.
        Assert.Equal("I agree to receive the newsletter", Assert.Single(store.Data.Query<GdprLog>()).RequestDetails);

        // A second attempt with the same address is refused with a message rather than stored
        // again.
        Assert.Equal((false, "You are already subscribed to our newsletter."), await StoreFactory.SubscribeAsync(client, token, "ann@example.com"));
    }

    [Fact]
    public async Task SubscribeRefusesAWrongEmailAndWhenDisabled()
    {
        using var store = new StoreFactory();
        var client = await store.InstallAsync();
        var token = await StoreFactory.GetTokenAsync(client);

        Assert.Equal((false, "Wrong email"), await StoreFactory.SubscribeAsync(client, token, ""));
        // Both an empty address and one whose domain lacks a dot count as wrong.
        Assert.Equal((false, "Wrong email"), await StoreFactory.SubscribeAsync(client, token, "ann@example"));

        await store.ChangeSettingsAsync(settings => settings.Enabled = false);
        Assert.Equal((false, "The newsletter subscription is disabled."), await StoreFactory.SubscribeAsync(client, token, "ann@example.com"));

        //no type ticked by default: nothing to subscribe to
        await store.ChangeSettingsAsync(settings => settings.Enabled = true);
        // Install leaves exactly one subscription type, which is unticked here.
        var type = Assert.Single(store.Data.Query<NewsLetterSubscriptionType>());
        type.TickedByDefault = false;
        store.Data.Update(type);
        // This case gives the same answer as the disabled setting, and nothing is stored.
        Assert.Equal((false, "The newsletter subscription is disabled."), await StoreFactory.SubscribeAsync(client, token, "ann@example.com"));
        Assert.Empty(store.Data.Query<NewsLetterSubscription>());
    }

    [Fact]
    public async Task ActivationEmailThenTheLinkActivates()
    {
        using var store = new StoreFactory();
        var client = await store.InstallAsync();
        await store.ChangeSettingsAsync(settings => settings.ActionType = ActionTypeAdjustment.SendActivationEmail);
        var token = await StoreFactory.GetTokenAsync(client);

        Assert.True((await StoreFactory.SubscribeAsync(client, token, "ann@example.com")).Success);
        // In this mode the subscription waits inactive, and no consent is logged until activation.
        Assert.False(Assert.Single(store.Data.Query<NewsLetterSubscription>()).Active);
        Assert.Empty(store.Data.Query<GdprLog>());
        var email = Assert.Single(store.Data.Query<QueuedEmail>());
        Assert.Equal("ann@example.com", email.To);

        // The first href in the email is the link, and its path ends in /true, meaning activate.
        // Only PathAndQuery is requested, so the call goes to the test server whatever host the
        // link names.
        var link = new Uri(Regex.Match(email.Body, "href=\"([^\"]+)\"").Groups[1].Value);
        Assert.EndsWith("/true", link.AbsolutePath);
        (await client.GetAsync(link.PathAndQuery)).EnsureSuccessStatusCode();
        Assert.True(Assert.Single(store.Data.Query<NewsLetterSubscription>()).Active);
    }
}
