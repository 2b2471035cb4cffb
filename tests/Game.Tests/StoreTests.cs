/*
 * Tests the currency shop and purchases restored at start from the front end, then share rewards
 * and analytics events in the race. The store is driven through GoogleIAB test hooks.
 * TestSetProducts sets the prices, and TestAllowNextPurchase lets one purchase of a product
 * through, while the others fail. Bedrock.LoggedEvents collects the analytics events, and Logged
 * filters them by kind and name.
 */
using System.Collections.Generic;
using System.Linq;
using Prime31;
using Servers;
using UnityEngine;
using Xunit;

// Buying currency, restoring purchases (front end), sharing and analytics (the race), from the start.
public partial class FrontendTests
{
    /// <summary>
    /// Path of the first pack's buy button; its ItemTitleText shows the store price.
    /// </summary>
    const string BuyPack = "Panel1/BuyButtonAnimParent/BuyStarButtonMTX";

    static float HardCurrency
    {
        get { return Game.HardCurrency.m_value; }
    }

    static List<Bedrock.LoggedEvent> Logged(string kind, string name)
    {
        return Bedrock.LoggedEvents.Where(e => e.kind == kind && e.name == name).ToList();
    }

    [Fact]
    public void TheCurrencyShopShowsTheStorePricesAndGrantsOnlyAPurchaseTheStoreLetsThroughOnce()
    {
        GoogleIAB.TestSetProducts(new Dictionary<string, string> { { "hc_pack_1", "0.99" }, { "style_bonus", "1.99" } });
        ToMainMenu();
        // With no network the shop doesn't open, and a popup says so.
        Application.internetReachability = NetworkReachability.NotReachable;
        Press("BuyHardCurrencyButton");
        Assert.Equal("NO_NET_CURRENCY_MESSAGE", Popup);
        Press("YesButton");
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

        Press("BuyHardCurrencyButton");
        // The prices come from the store's product list: hc_pack_1 at 0.99 in panel 1, style_bonus
        // at 1.99 in panel 2.
        Assert.Equal("0.99", Text(BuyPack + "/ItemTitleText"));
        Assert.Equal("1.99", Text("Panel2/BuyButtonAnimParent/BuyStarButtonMTX/ItemTitleText"));
        // No purchase has been allowed, so the store refuses and the balance stays at its starting
        // 5.
        Press(BuyPack);
        Assert.Equal("PURCHASE_FAILED_MESSAGE", Popup);
        Press("YesButton");
        Assert.Equal(5f, HardCurrency);

        // The store lets one purchase through: the pack is granted and consumed, once.
        GoogleIAB.TestAllowNextPurchase("hc_pack_1");
        // 5 + 10 = 15, and the purchase is logged with amount 10.
        Press(BuyPack);
        Assert.Null(Popup);
        Assert.Equal("15", Text("HardCurrency"));
        Assert.Equal("10", Logged("real_purchase", "HardCurrency").Single().parameters["amount"]);
        // The one allowed purchase is used up, so this one fails and the balance stays at 15.
        Press(BuyPack);
        Assert.Equal("PURCHASE_FAILED_MESSAGE", Popup);
        Press("YesButton");
        Press("CloseButton");
        Assert.Equal(15f, HardCurrency);

        // After a restart it is still 15: the grant was saved and not applied again.
        Restart();
        ToMainMenu();
        Assert.Equal(15f, HardCurrency);
    }

    [Fact]
    public void AtStartWhatTheStoreReportsOwnedIsGrantedAndConsumedOnce()
    {
        ToMainMenu();
        Assert.Equal(5f, HardCurrency);

        // A pack paid for whose grant the game never saw (it closed first).
        GoogleIAB.TestAllowNextPurchase("hc_pack_1");
        // Buys through the store directly, not through the shop, and quits 0.1 s later.
        GoogleIAB.purchaseProduct("hc_pack_1");
        Wait(0.1f);
        Engine.Quit();
        Restart();
        ToMainMenu();
        // At start the owned pack is granted: 5 + 10 = 15.
        Assert.Equal(15f, HardCurrency);

        // A second start leaves 15, so the pack was consumed at the first.
        Restart();
        ToMainMenu();
        Assert.Equal(15f, HardCurrency);
    }
}

public partial class RaceTests
{
    [Fact]
    public void TheOutroAndResultsShareButtonsPostTheRoundsMessageAndAShareRewardsOncePerNetwork()
    {
        ToRound("QualifierButton");
        ToRacing();
        // Three right-arrow presses finish the qualifier.
        Key(KeyCode.RightArrow, 3);
        WaitFor(() => Shown("Outro"));
        Achievement bragging = AchievementManager.Instance.Achievements.Single(a => a.id == "bragging_rights");
        float coins = Game.SoftCurrency.m_value;
        // Facebook: the login opens the social stand-in's session; a screenshot goes to the replay
        // server and is posted with its address.
        using (ReplayServer server = new ReplayServer(System.IO.Path.Combine(SaveFolder, "server"), 0))
        {
            GameObject.Find("Outro").transform.Find("ReplayTransfer").GetComponent<ReplayTransfer>().m_serverUrl = server.Url;
            int posts = Facebook.Posts.Count;
            Press("Outro/FacebookButton", 0f);
            WaitFor(() => Facebook.Posts.Count > posts);
            // The post ends with the uploaded screenshot's address, picture 1.
            Assert.EndsWith(" image " + server.Url + "pictures/1.jpg", Facebook.Posts.Last());
        }
        Press("Outro/TwitterButton", 0.3f);
        Press("Outro/TwitterButton", 0.3f);
        // The outro post and two Twitter presses add 100 coins in all and bring bragging_rights to
        // 2.
        Assert.Equal(coins + 100, Game.SoftCurrency.m_value);
        Assert.Equal(2, bragging.currentValue);

        WaitFor(() => Shown("ShareScore(Clone)"));
        Wait(7f);
        coins = Game.SoftCurrency.m_value;
        Press("ShareScore(Clone)/TwitterButton");
        // The message names the level's key and the last time as TimeUtils formats it.
        Assert.Equal("I finished LEVEL_QUALIFIER in " + TimeUtils.GetTimeString(Game.CurrentLevel.m_lastTime) + "! Can you beat my time?", Text("SocialPopup(Clone)/Message"));
        // Declining closes the popup with no reward.
        Press("SocialPopup(Clone)/NoButton");
        Assert.False(Shown("SocialPopup(Clone)"));
        Assert.Equal(coins, Game.SoftCurrency.m_value);
        Press("ShareScore(Clone)/TwitterButton");
        Press("SocialPopup(Clone)/YesButton");
        // Accepting adds 50, completes bragging_rights, and logs both the award and the post with
        // its level.
        Assert.Equal(coins + 50, Game.SoftCurrency.m_value);
        Assert.True(bragging.isCompleted);
        Assert.Equal("bragging_rights", Logged("event", "Metagame.Achievements.Awarded").Single().parameters["AchievementId"]);
        Assert.Equal("Qualifier", Logged("event", "Metagame.Social.Posted.Twitter").Single().parameters["Level"]);
        // Once posted, the Twitter button opens no popup again.
        Press("ShareScore(Clone)/TwitterButton");
        Assert.False(Shown("SocialPopup(Clone)"));

        Press("ShareScore(Clone)/FacebookButton");
        Assert.Equal("POST THIS TO FACEBOOK?", Text("SocialPopup(Clone)/Prompt"));
        Press("SocialPopup(Clone)/YesButton");
        // The other network's post adds another 50, 100 since coins was read.
        Assert.Equal(coins + 100, Game.SoftCurrency.m_value);
        Assert.StartsWith("post \"I finished LEVEL_QUALIFIER", Facebook.Posts.Last());
    }

    static List<Bedrock.LoggedEvent> Logged(string kind, string name)
    {
        return Bedrock.LoggedEvents.Where(e => e.kind == kind && e.name == name).ToList();
    }

    [Fact]
    public void TheRoundsEventsReachTheAnalyticsServiceAndTheUserInformationIsSentOnceAfterStart()
    {
        ToRound("WipeoutButton");
        ToRacing();
        // By the first race, OsVersion and FirstPlay have each been logged once and GamesPlayed is
        // 1.
        Assert.Single(Logged("user_info", "OsVersion"));
        Assert.Single(Logged("event", "Session.FirstPlay"));
        Assert.Equal("1", Logged("user_info", "GamesPlayed").Last().parameters["value"]);

        Key(KeyCode.RightArrow, 2);
        WaitFor(() => Shown("WipeoutScreen(Clone)"));
        Bedrock.LoggedEvent wipeout = Logged("event", "Gameplay.Game.Wipeout").Single();
        Assert.Equal("WipeoutZone", wipeout.parameters["RoundId"]);
        // The wipe-out event names the round and the obstacle clone the contestant fell into.
        Assert.Equal("Gap(Clone)", wipeout.parameters["ObstacleId"]);
        ToRacing();
        // Skipping the replay and racing on to the outro completes the round.
        Press("SkipButton", 0.1f);
        RaceOn(() => In<StageStateOutro>());
        WaitFor(() => Shown("RoundResults(Clone)"));
        // The completion event reports the stage's own wipe-out count.
        Assert.Equal(Stage.m_numWipedout.ToString(), Logged("event", "Gameplay.Round.Completed_WipeoutZone").Single().parameters["Wipeouts"]);

        Engine.Quit();
        // Clearing the log lets the second start's events be counted alone: OsVersion is sent
        // again, FirstPlay is not.
        Bedrock.LoggedEvents.Clear();
        Restart();
        Engine.Start("Splash");
        Wait(7f);
        Assert.Single(Logged("user_info", "OsVersion"));
        Assert.Empty(Logged("event", "Session.FirstPlay"));
    }
}
