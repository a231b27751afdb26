/*
 * These tests check the reward a subscription earns. Each test starts its own in-process store
 * through StartAsync, then subscribes through the HTTP client and follows activation links with
 * ActivateAsync. It then reads discounts, reward points history and queued emails straight from
 * the store's data. The settings chosen at start decide which reward applies: a percentage coupon,
 * an amount coupon, reward points or nothing. Each store owns a temporary data file, so every test
 * disposes it with using.
 */
using MelveVo.Plugin.Promotion.NewsletterSubscription;
using MelveVo.Plugin.Promotion.NewsletterSubscription.Services;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Messages;
using Nop.Data;

namespace NewsletterSubscription.Tests;

public class RewardTests
{
    /// <summary>
    /// The plugin is installed before the token is read and before the settings change. The
    /// returned store is not disposed here, so the caller owns it and must dispose it.
    /// </summary>
    private static async Task<(StoreFactory Store, HttpClient Client, string Token)> StartAsync(Action<NewsletterSubscriptionSettings> change)
    {
        var store = new StoreFactory();
        var client = await store.InstallAsync();
        var token = await StoreFactory.GetTokenAsync(client);
        await store.ChangeSettingsAsync(change);
        return (store, client, token);
    }

    [Fact]
    public async Task PercentCouponWithPrefixSuffixAndExpiryIsEmailed()
    {
        var (store, client, token) = await StartAsync(settings =>
        {
            settings.DiscountPercentage = 15;
            settings.CouponPrefix = "NL-";
            settings.CouponSufix = "-X";
            settings.CouponExpiryTime = 7;
        });
        using var _ = store;

        await StoreFactory.SubscribeAsync(client, token, "ann@example.com");

        var discount = Assert.Single(store.Data.Query<Discount>());
        Assert.Equal("Newsletter discount for ann@example.com", discount.Name);
        Assert.True(discount.UsePercentage);
        Assert.Equal(15, discount.DiscountPercentage);
        Assert.Matches("^NL-.+-X$", discount.CouponCode);
        // The upper bound is computed after the discount was made, so an expiry set seven days
        // from subscription time falls inside. The lower bound leaves 0.1 day, or 2.4 hours, of
        // slack.
        Assert.InRange(discount.EndDateUtc.Value, DateTime.UtcNow.AddDays(6.9), DateTime.UtcNow.AddDays(7));
        // The coupon is limited to exactly one use.
        Assert.Equal((DiscountLimitationType.NTimesOnly, 1), (discount.DiscountLimitation, discount.LimitationTimes));
        var email = Assert.Single(store.Data.Query<QueuedEmail>());
        Assert.Equal("ann@example.com", email.To);
        Assert.Contains(discount.CouponCode, email.Body);
    }

    [Fact]
    public async Task OneAmountCouponPerEmailForTwoTypesAndAResubscription()
    {
        var (store, client, token) = await StartAsync(settings =>
        {
            settings.BonusType = BonusTypeAdjustment.Amount;
            settings.DiscountAmount = 5;
        });
        using var _ = store;
        store.Data.Insert(new NewsLetterSubscriptionType { TickedByDefault = true });

        await StoreFactory.SubscribeAsync(client, token, "ann@example.com");
        Assert.Equal(2, store.Data.Query<NewsLetterSubscription>(s => s.Active).Count);
        var discount = Assert.Single(store.Data.Query<Discount>());
        Assert.Equal((false, 5m), (discount.UsePercentage, discount.DiscountAmount));

        await store.ActivateAsync(client, "ann@example.com", false);
        await store.ActivateAsync(client, "ann@example.com", true);

        Assert.Equal(1, Assert.Single(store.Data.Query<Discount>()).LimitationTimes);
        // Two coupon emails are expected, one from the first subscription and one from the
        // reactivation, not one per subscription type. Both carry the same code.
        var couponEmails = store.Data.Query<QueuedEmail>(e => e.Body.Contains("Copen Code"));
        Assert.Equal(2, couponEmails.Count);
        Assert.All(couponEmails, e => Assert.Contains(discount.CouponCode, e.Body));
    }

    [Fact]
    public async Task UnsubscribingLimitsAnUnusedCouponToNoUseAndLeavesAUsedOne()
    {
        var (store, client, token) = await StartAsync(_ => { });
        using var _ = store;
        await StoreFactory.SubscribeAsync(client, token, "ann@example.com");
        await StoreFactory.SubscribeAsync(client, token, "bob@example.com");
        var used = store.Data.Query<Discount>(d => d.Name.EndsWith("bob@example.com")).Single();
        // A usage history row tied to an order marks the second address's coupon as used before
        // either address unsubscribes.
        store.Data.Insert(new DiscountUsageHistory { DiscountId = used.Id, OrderId = 1 });

        await store.ActivateAsync(client, "ann@example.com", false);
        await store.ActivateAsync(client, "bob@example.com", false);

        // The unused coupon drops to zero allowed uses, while the used one keeps its single use.
        // Only the unused one triggers a withdrawal email.
        Assert.Equal(0, store.Data.Query<Discount>(d => d.Name.EndsWith("ann@example.com")).Single().LimitationTimes);
        Assert.Equal(1, store.Data.Query<Discount>(d => d.Id == used.Id).Single().LimitationTimes);
        var withdrawn = Assert.Single(store.Data.Query<QueuedEmail>(e => e.Subject.Contains("withdrawn")));
        Assert.Equal("ann@example.com", withdrawn.To);
    }

    [Fact]
    public async Task RewardPointsForARegisteredCustomerOnlyAndTakenBack()
    {
        var (store, client, token) = await StartAsync(settings =>
        {
            settings.BonusType = BonusTypeAdjustment.RewardPoints;
            settings.RewardPointsValue = 50;
        });
        using var _ = store;

        // This address is not a registered customer's, so it gets no points and no email at all.
        await StoreFactory.SubscribeAsync(client, token, "guest@example.com");
        Assert.Empty(store.Data.Query<RewardPointsHistory>());
        Assert.Empty(store.Data.Query<QueuedEmail>());

        // This address, unlike the previous one, belongs to a customer the store knows.
        await StoreFactory.SubscribeAsync(client, token, "admin@yourstore.com");
        Assert.Equal(50, Assert.Single(store.Data.Query<RewardPointsHistory>()).PointsBalance);
        Assert.Equal("admin@yourstore.com", Assert.Single(store.Data.Query<QueuedEmail>()).To);

        await store.ActivateAsync(client, "admin@yourstore.com", false);
        // After deactivation the newest history entry brings the balance from 50 back to 0. The
        // last email reports the 50 points. Reward points mode never creates a discount.
        Assert.Equal(0, store.Data.Query<RewardPointsHistory>().Last().PointsBalance);
        Assert.Contains("Reward points: 50", store.Data.Query<QueuedEmail>().Last().Body);
        Assert.Empty(store.Data.Query<Discount>());
    }

    [Fact]
    public async Task BonusTypeNoneGivesNoReward()
    {
        // With BonusType None, neither subscribing nor unsubscribing produces a discount, points
        // or a withdrawal email.
        var (store, client, token) = await StartAsync(settings => settings.BonusType = BonusTypeAdjustment.None);
        using var _ = store;

        await StoreFactory.SubscribeAsync(client, token, "ann@example.com");
        await store.ActivateAsync(client, "ann@example.com", false);

        Assert.Empty(store.Data.Query<Discount>());
        Assert.Empty(store.Data.Query<RewardPointsHistory>());
        Assert.DoesNotContain(store.Data.Query<QueuedEmail>(), e => e.Subject.Contains("withdrawn"));
    }

    [Fact]
    public async Task PluginTokensAreListedAndFilled()
    {
        var (store, client, token) = await StartAsync(_ => { });
        using var _ = store;
        // The coupon message template is found by its system name, so its Id can be used in the
        // admin edit URL.
        var template = store.Data.Query<MessageTemplate>(t => t.Name == NewsletterSubscriptionMessageTemplateSystemNames.NewsletterSubscriptionCouponMessage).Single();

        // The admin edit page must list the plugin's own tokens among the allowed ones.
        var page = await client.GetStringAsync($"/Admin/MessageTemplate/Edit/{template.Id}");
        Assert.Contains("%ZENDATRANewsLetterSubscription.DiscountCode%", page);
        Assert.Contains("%ZENDATRANewsLetterSubscription.CreateDate%", page);

        // The body is set to only the two tokens, so the queued email can be compared exactly: the
        // coupon code, one space, then the subscription's creation date in the short date format
        // "d" of the current culture.
        template.Body = "%ZENDATRANewsLetterSubscription.DiscountCode% %ZENDATRANewsLetterSubscription.CreateDate%";
        store.Data.Update(template);
        await StoreFactory.SubscribeAsync(client, token, "ann@example.com");

        var subscription = Assert.Single(store.Data.Query<NewsLetterSubscription>());
        Assert.Equal($"{Assert.Single(store.Data.Query<Discount>()).CouponCode} {subscription.CreatedOnUtc:d}", Assert.Single(store.Data.Query<QueuedEmail>()).Body);
    }
}
