using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Buying currency, restoring purchases, sharing and analytics, from the start.
public partial class FrontendTests
{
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
        GoogleIAB.TestReset();
        GoogleIAB.TestSetProducts(new Dictionary<string, string> { { "hc_pack_1", "0.99" }, { "style_bonus", "1.99" } });
        ToMainMenu();
        Application.internetReachability = NetworkReachability.NotReachable;
        Press("BuyHardCurrencyButton");
        Assert.Equal("NO_NET_CURRENCY_MESSAGE", Popup);
        Press("YesButton");
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

        Press("BuyHardCurrencyButton");
        Assert.Equal("0.99", Text(BuyPack + "/ItemTitleText"));
        Assert.Equal("1.99", Text("Panel2/BuyButtonAnimParent/BuyStarButtonMTX/ItemTitleText"));
        Press(BuyPack);
        Assert.Equal("PURCHASE_FAILED_MESSAGE", Popup);
        Press("YesButton");
        Assert.Equal(5f, HardCurrency);

        // The store lets one purchase through: the pack is granted and consumed, once.
        GoogleIAB.TestAllowNextPurchase("hc_pack_1");
        Press(BuyPack);
        Assert.Null(Popup);
        Assert.Equal("15", Text("HardCurrency"));
        Press(BuyPack);
        Assert.Equal("PURCHASE_FAILED_MESSAGE", Popup);
        Press("YesButton");
        Press("CloseButton");
        Assert.Equal(15f, HardCurrency);

        Restart();
        ToMainMenu();
        Assert.Equal(15f, HardCurrency);
    }

    [Fact]
    public void AtStartWhatTheStoreReportsOwnedIsGrantedAndConsumedOnce()
    {
        GoogleIAB.TestReset();
        ToMainMenu();
        Assert.Equal(5f, HardCurrency);

        // A pack paid for whose grant the game never saw (it closed first).
        GoogleIAB.TestAllowNextPurchase("hc_pack_1");
        GoogleIAB.purchaseProduct("hc_pack_1");
        Wait(0.1f);
        Engine.Quit();
        Restart();
        ToMainMenu();
        Assert.Equal(15f, HardCurrency);

        Restart();
        ToMainMenu();
        Assert.Equal(15f, HardCurrency);
    }

    [Fact]
    public void AppEventsReachTheAnalyticsServiceAndTheUserInformationIsSentOnceAfterStart()
    {
        Bedrock.LoggedEvents.Clear();
        ToMainMenu();
        Assert.Single(Logged("user_info", "GamesPlayed"));
        Assert.Single(Logged("event", "Session.FirstPlay"));

        Press("BuyHardCurrencyButton");
        Press("CloseButton");
        Assert.Single(Logged("event", "UI.CurrencyPurchase.Entered"));
        Assert.Equal("False", Logged("event", "UI.CurrencyPurchase.Exited").Single().parameters["Purchase"]);

        Press("PlayAShowButton");
        Press("NoButton");
        Press("YesButton");
        Press("Slot2/TV/BuyStarButton/SC_IconParent/HitBox");
        Press("PopupBuyButton");
        Bedrock.LoggedEvent bought = Logged("virtual_purchase", "Show2").Single();
        Assert.Equal("300", bought.parameters["cost"]);
        Assert.Equal("Show2", Logged("event", "Progression.Unlocks.ShowUnlocked").Single().parameters["ShowId"]);

        Engine.Quit();
        Bedrock.LoggedEvents.Clear();
        Restart();
        ToMainMenu();
        Assert.Single(Logged("user_info", "GamesPlayed"));
        Assert.Empty(Logged("event", "Session.FirstPlay"));
    }
}
