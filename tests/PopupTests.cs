/*
 * Checks when the newsletter popup appears on storefront pages, detecting it by a fixed fragment
 * in the returned HTML. A visit that shows the popup sets a cookie that hides it later. Tests that
 * need a first visit therefore use a new client from store.NewClient, whose cookie jar is empty.
 * The client from InstallAsync carries the admin's cookies.
 */
using MelveVo.Plugin.Promotion.NewsletterSubscription;

namespace NewsletterSubscription.Tests;

public class PopupTests
{
    private const string Popup = "newsletter-popup-template";

    [Fact]
    public async Task PopupOnTheHomePageOnlyThenOnAllPages()
    {
        using var store = new StoreFactory();
        await store.InstallAsync();

        // By default the popup is placed on the home page only.
        Assert.Contains(Popup, await store.NewClient().GetStringAsync("/"));
        Assert.DoesNotContain(Popup, await store.NewClient().GetStringAsync("/Home/About"));

        await store.ChangeSettingsAsync(settings =>
        {
            settings.PopupWindow = DestinationAdjustment.AllPages;
            settings.DiscountPercentage = 12.5m;
        });
        var page = await store.NewClient().GetStringAsync("/Home/About");
        Assert.Contains(Popup, page);
        // The percentage is written as the decimal stands, so 12.5 gives 12.5%.
        Assert.Contains("<strong>12.5%</strong>", page);
    }

    [Fact]
    public async Task PopupShowsOnceThenTheCookieHidesIt()
    {
        using var store = new StoreFactory();
        var client = await store.InstallAsync();

        Assert.Contains(Popup, await client.GetStringAsync("/"));
        // The same client's second visit carries the cookie set by the first, so no popup appears.
        Assert.DoesNotContain(Popup, await client.GetStringAsync("/"));
    }

    [Fact]
    public async Task NoPopupWhenDisabledOrOnceTheTrialIsOver()
    {
        using var store = new StoreFactory();
        await store.InstallAsync();

        await store.ChangeSettingsAsync(settings => settings.Enabled = false);
        Assert.DoesNotContain(Popup, await store.NewClient().GetStringAsync("/"));

        await store.ChangeSettingsAsync(settings => settings.Enabled = true);
        // Enabled again, but with the trial over the popup must stay hidden.
        await store.EndTrialAsync();
        Assert.DoesNotContain(Popup, await store.NewClient().GetStringAsync("/"));
    }

    [Fact]
    public async Task RewardPointsPopupOnlyForARegisteredCustomerNotSubscribedYet()
    {
        using var store = new StoreFactory();
        await store.InstallAsync();
        await store.ChangeSettingsAsync(settings =>
        {
            settings.BonusType = BonusTypeAdjustment.RewardPoints;
            settings.RewardPointsValue = 100;
            settings.PopupWindowManuallyClosed = true;
        });
        var client = store.NewClient();
        // A guest gets no reward points popup.
        Assert.DoesNotContain(Popup, await client.GetStringAsync("/"));

        await client.GetAsync("/login?email=admin@yourstore.com");
        var page = await client.GetStringAsync("/");
        // The form is filled in with the customer's email and shows the points value of 100.
        Assert.Contains("value=\"admin@yourstore.com\"", page);
        Assert.Contains("<strong>100</strong>", page);

        var token = await StoreFactory.GetTokenAsync(client);
        // Subscribes with a token taken from the page. A customer who has subscribed no longer
        // gets the popup.
        Assert.True((await StoreFactory.SubscribeAsync(client, token, "admin@yourstore.com")).Success);
        Assert.DoesNotContain(Popup, await client.GetStringAsync("/"));
    }
}
