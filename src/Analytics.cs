/*
 * Connects the game to the Bedrock analytics and remote-configuration calls for the lifetime of
 * the app. Start subscribes to ApplicationEventManager.onAppEvent and to
 * Bedrock.UserResourcesChanged. The app-event handler turns each AppEvent into a Bedrock event
 * log, purchase log or custom user value. The resources handler reads remote key-value
 * dictionaries into the character, show, level, hat, link and ticker data held by GameManager,
 * ItemDataBank and SocialSettings, then saves. Update waits until Bedrock is active and connected,
 * then uploads user totals once, logs a first play and requests an asynchronous resource refresh.
 */
using System.Collections.Generic;
using UnityEngine;

public class Analytics : MonoBehaviour {
    /// <summary>
    /// Upload custom user database to SWRVE server.
    /// </summary> 
    private bool m_uploadCustomUserInfo = true;

    /// <summary>
    /// Serialized switch; when false, HandleBedrockUserResourcesChanged returns at once and every
    /// cost, attribute, prize, timer and link keeps its current local value.
    /// </summary>
    [SerializeField] private bool m_retrieveSWRVEValues = true;

    /// <summary>
    /// DontDestroyOnLoad keeps this object and both subscriptions alive across scene loads.
    /// ApplicationEventManager.Instance is dereferenced without a null check, so an
    /// ApplicationEventManager must already exist in the scene when this runs. IsCracked is sent
    /// once per start, as its string form.
    /// </summary>
    void Start() {
        DontDestroyOnLoad(gameObject);
        ApplicationEventManager.Instance.onAppEvent += HandleApplicationEventManagerInstanceOnAppEvent;
        Bedrock.UserResourcesChanged += HandleBedrockUserResourcesChanged;
		Bedrock.AnalyticsSetCustomUserInformation("IsCracked", TBFUtils.IsCracked.ToString());
    }

    /// <summary>
    /// The event manager may already be destroyed during teardown, hence the null check.
    /// Bedrock.UserResourcesChanged is static, so it is always unsubscribed; otherwise it would
    /// keep a delegate pointing at this destroyed component.
    /// </summary>
    void OnDestroy() {
        if(ApplicationEventManager.Instance != null) {
            ApplicationEventManager.Instance.onAppEvent -= HandleApplicationEventManagerInstanceOnAppEvent;
        }

        Bedrock.UserResourcesChanged -= HandleBedrockUserResourcesChanged;
    }

#region swrveResources

    /// <summary>
    /// Applies remote data in a fixed order: contestant ratios, characters and their outfits,
    /// shows, levels, hats, links, more-games entries and the news ticker, then saves. A lookup
    /// that yields null leaves that item as it is. Keys read without ContainsKey must be present in
    /// a returned dictionary; otherwise the indexer throws KeyNotFoundException and the rest of the
    /// handler, SaveGame included, does not run.
    /// </summary>
    void HandleBedrockUserResourcesChanged(object sender, System.EventArgs e) {
        if(!m_retrieveSWRVEValues)
            return;

        // Set when at least one targetTime_contestant key returned data; only then are the ratios
        // copied into every show further down.
        bool newvaluefound = false;

        /* TargetTime Config management*/
        float[] bronzepercent_values = new float[11];
        Dictionary<string, string> mapped_results = null;
        // Reads targetTime_contestant1 to targetTime_contestant11 (i + 1, since i starts at 0),
        // each time_best_percentage being a percentage. Slots whose key returned nothing stay 0,
        // and they are still copied once any other slot was filled.
        for(int i = 0; i < bronzepercent_values.Length; i++) {
            Bedrock.GetRemoteUserResources("targetTime_contestant" + (i + 1), out mapped_results);
            if(mapped_results != null) {
                newvaluefound = true;
                bronzepercent_values[i] = float.Parse(mapped_results["time_best_percentage"]);
            }
        }

        /* Character Config management*/
        Dictionary<string, string> charact_results = null;
        // charact_results is reused for the outfit lookups at the end of this block, so every
        // character field must be read before the outfit loop overwrites it.
        foreach(CharacterSelectionData csd in GameManager.Instance.Characters) {
            Bedrock.GetRemoteUserResources(csd.id, out charact_results);

            if(charact_results != null) {
                // Costs are specifics and depends on whether we are using in-Game Currency, or in-App Purchase.
                if(charact_results.ContainsKey("cost_soft")) {
                    // For characters, cost_soft goes to the alternative purchase and cost_hard to
                    // the main Cost; shows map the two keys the other way round.
                    csd.m_alternativePurchase.Cost = charact_results["cost_soft"];
                }

                if(charact_results.ContainsKey("cost_hard")) {
                    // The zero check that follows reads Cost after this override. A remote
                    // cost_hard of "0" unlocks the character, while a non-zero value leaves
                    // m_isLocked as it was.
                    csd.Cost = charact_results["cost_hard"];
                }
                // Check if the character cost 0, in that case it's unlocked by default. In this case it is OK to show the Text 'Unlocked'
                if(Number.Parse(csd.Cost) == 0)
                    csd.m_isLocked = false;

                // Update skater attributes
                if(charact_results.ContainsKey("mod_sprint_speed")) {
                    // Each attribute key is optional and replaces one float of m_attributes;
                    // float.Parse throws FormatException on text that is not a number.
                    csd.m_attributes.m_sprintSpeed = float.Parse(charact_results["mod_sprint_speed"]);
                }

                if(charact_results.ContainsKey("mod_jog_speed")) {
                    csd.m_attributes.m_jogSpeed = float.Parse(charact_results["mod_jog_speed"]);
                }

                if(charact_results.ContainsKey("mod_acceleration")) {
                    csd.m_attributes.m_acceleration = float.Parse(charact_results["mod_acceleration"]);
                }

                if(charact_results.ContainsKey("mod_jump_height")) {
                    csd.m_attributes.m_jumpHeight = float.Parse(charact_results["mod_jump_height"]);
                }

                if(charact_results.ContainsKey("mod_jump_distance")) {
                    csd.m_attributes.m_jumpDistance = float.Parse(charact_results["mod_jump_distance"]);
                }

                if(charact_results.ContainsKey("mod_agility")) {
                    csd.m_attributes.m_agility = float.Parse(charact_results["mod_agility"]);
                }

                if(charact_results.ContainsKey("mod_recovery")) {
                    csd.m_attributes.m_recovery = float.Parse(charact_results["mod_recovery"]);
                }

                if(charact_results.ContainsKey("mod_grip")) {
                    csd.m_attributes.m_grip = float.Parse(charact_results["mod_grip"]);
                }

                if(charact_results.ContainsKey("mod_dive_height")) {
                    csd.m_attributes.m_diveHeight = float.Parse(charact_results["mod_dive_height"]);
                }

                if(charact_results.ContainsKey("mod_dive_distance")) {
                    csd.m_attributes.m_diveDistance = float.Parse(charact_results["mod_dive_distance"]);
                }

                // Outfit Part
                foreach(ItemDataBank.ShopItem si in csd.m_outfits) {
                    // Outfits are refreshed only for characters that had their own remote data,
                    // because this loop sits inside that null check.
                    Bedrock.GetRemoteUserResources(si.id, out charact_results);
                    if(charact_results != null) {
                        // A non-zero cost_soft wins; otherwise cost_hard is used if present.
                        // Example: cost_soft "0" with cost_hard "5" gives Cost "5", and neither
                        // key leaves Cost unchanged.
                        if(charact_results.ContainsKey("cost_soft") && Number.Parse(charact_results["cost_soft"]) != 0) {
                            si.Cost = charact_results["cost_soft"];
                        } else if(charact_results.ContainsKey("cost_hard")) {
                            si.Cost = charact_results["cost_hard"];
                        }
                    }
                }
            }
        }

        /* Show Config management */
        Dictionary<string, string> show_results = null;
        // Any show whose dictionary exists needs cost_soft, since it is read without ContainsKey.
        // A cost of 0 clears m_isLocked, and a non-zero cost leaves it as it was.
        foreach(ShowData sd in GameManager.Instance.ShowDataList) {
            Bedrock.GetRemoteUserResources(sd.id, out show_results);
            if(show_results != null) {
                sd.Cost = show_results["cost_soft"];
                // Should not be locked if the cost is zero
                if(Number.Parse(sd.Cost) == 0)
                    sd.m_isLocked = false;
                // Some shows have a cost in hard currency
                if(show_results.ContainsKey("cost_hard")) {
                    sd.m_alternativePurchase.Cost = show_results["cost_hard"];
                }

                // Update First Prize reward
                if(show_results.ContainsKey("prize_max_1st")) {
                    // Each prize bound is set on its own, so a remote max without a min keeps the
                    // local min, and the reverse.
                    sd.FirstPrize.max = Number.Parse(show_results["prize_max_1st"]);
                }
                
                if(show_results.ContainsKey("prize_min_1st")) {
                    sd.FirstPrize.min = Number.Parse(show_results["prize_min_1st"]);
                }

                // Update Second Prize reward
                if(show_results.ContainsKey("prize_max_2nd")) {
                    sd.SecondPrize.max = Number.Parse(show_results["prize_max_2nd"]);
                }

                if(show_results.ContainsKey("prize_min_2nd")) {
                    sd.SecondPrize.min = Number.Parse(show_results["prize_min_2nd"]);
                }

                // Update Third Prize reward
                if(show_results.ContainsKey("prize_max_3rd")) {
                    sd.ThirdPrize.max = Number.Parse(show_results["prize_max_3rd"]);
                }

                if(show_results.ContainsKey("prize_min_3rd")) {
                    sd.ThirdPrize.min = Number.Parse(show_results["prize_min_3rd"]);
                }

                //Update First Event Level Timer
                if(show_results.ContainsKey("time_max_round1")) {
                    // round1, round2 and round3 map to the qualifier, knockout and wipeoutzone
                    // level data; time_max sets the slowest time and time_min the fastest.
                    sd.m_qualifierLevelData.m_slowestTime = float.Parse(show_results["time_max_round1"]);
                }
                if(show_results.ContainsKey("time_min_round1")) {
                    sd.m_qualifierLevelData.m_fastestTime = float.Parse(show_results["time_min_round1"]);
                }
                
                //Update Second Event Level Timer
                if(show_results.ContainsKey("time_max_round2")) {
                    sd.m_knockoutLevelData.m_slowestTime = float.Parse(show_results["time_max_round2"]);
                }
                if(show_results.ContainsKey("time_min_round2")) {
                    sd.m_knockoutLevelData.m_fastestTime = float.Parse(show_results["time_min_round2"]);
                }

                //Update Third Event Level Timer
                if(show_results.ContainsKey("time_max_round3")) {
                    sd.m_wipeoutzoneLevelData.m_slowestTime = float.Parse(show_results["time_max_round3"]);
                }
                if(show_results.ContainsKey("time_min_round3")) {
                    sd.m_wipeoutzoneLevelData.m_fastestTime = float.Parse(show_results["time_min_round3"]);
                }
            }

            // Runs for every show, with or without its own remote data. Copying stops at the
            // shorter array and divides by 100. For example, 85 becomes 0.85, and a show with 8
            // ratios takes only contestants 1 to 8.
            if(newvaluefound) {
                for(int j = 0; j < bronzepercent_values.Length && j < sd.m_desiredContestantTimeRatios.Length; j++) {
                    sd.m_desiredContestantTimeRatios[j] = bronzepercent_values[j] / 100.0f;
                }
            }
        }


        //////////////////////////////
        // Level Config Management  //
        //////////////////////////////

        Dictionary<string, string> level_results = null;
        // Levels are looked up by m_name. Only prize_gold_hard sets the hard-currency reward; the
        // other prizes are soft currency.
        foreach(LevelData ld in GameManager.Instance.LevelDataList) {
            Bedrock.GetRemoteUserResources(ld.m_name, out level_results);
            if(level_results != null) {
                if(level_results.ContainsKey("prize_bronze_soft")) {
                    ld.m_bronzeReward = Number.Parse(level_results["prize_bronze_soft"]);
                }
                
                if(level_results.ContainsKey("prize_silver_soft")) {
                    ld.m_silverReward = Number.Parse(level_results["prize_silver_soft"]);
                }
                
                if(level_results.ContainsKey("prize_gold_soft")) {
                    ld.m_goldReward = Number.Parse(level_results["prize_gold_soft"]);
                }

                if(level_results.ContainsKey("prize_gold_hard")) {
                    ld.m_goldRewardHardC = Number.Parse(level_results["prize_gold_hard"]);
                }

                // time_bronze, time_silver and time_gold each replace one entry of m_targetTimes
                // and are optional one by one.
                if(level_results.ContainsKey("time_bronze")) {
                    ld.m_targetTimes.m_bronze = float.Parse(level_results["time_bronze"]);
                }

                if(level_results.ContainsKey("time_silver")) {
                    ld.m_targetTimes.m_silver = float.Parse(level_results["time_silver"]);
                }

                if(level_results.ContainsKey("time_gold")) {
                    ld.m_targetTimes.m_gold = float.Parse(level_results["time_gold"]);
                }
            }
        }

        //////////////////
        // Items Config //
        //////////////////
        // For now, only Item Hat are using Swrve config
        Dictionary<string, string> item_results = null;
        // All four keys are read without ContainsKey, and m_extraPriceForQuantity must hold at
        // least two entries: cost_soft_2 goes to index 0 and cost_soft_3 to index 1.
        foreach(ItemDataBank.ShopItem hat in ItemDataBank.Instance.Hats) {
            Bedrock.GetRemoteUserResources(hat.id, out item_results);
            if(item_results != null) {
                hat.m_alternativePurchase.Cost = item_results["cost_hard"];
                hat.Cost = item_results["cost_soft"];
                hat.m_extraPriceForQuantity[0] = Number.Parse(item_results["cost_soft_2"]);
                hat.m_extraPriceForQuantity[1] = Number.Parse(item_results["cost_soft_3"]);
            }
        }

        //////////////////////
        // Permanent Config //
        //////////////////////
        
        // Webpages Management
        Dictionary<string, string> permanent_results = null;
        // Each link key is optional, but a returned dictionary must contain url. The out call
        // reassigns permanent_results every time, so a missing key cannot reuse the previous
        // link's dictionary.
        Bedrock.GetRemoteUserResources("link_Facebook", out permanent_results);

        if(permanent_results != null) {
            GameManager.Instance.FaceBookWebLink = permanent_results["url"];
        }

        Bedrock.GetRemoteUserResources("link_Twitter", out permanent_results);

        if(permanent_results != null) {
            GameManager.Instance.TwitterWebLink = permanent_results["url"];
        }

        Bedrock.GetRemoteUserResources("link_AppStoreRate", out permanent_results);

        if(permanent_results != null) {
            GameManager.Instance.AppStoreRate = permanent_results["url"];
        }

        Bedrock.GetRemoteUserResources("link_WipeoutWebsite", out permanent_results);

        if(permanent_results != null) {
            GameManager.Instance.WipeoutWebLink = permanent_results["url"];
        }

        Bedrock.GetRemoteUserResources("link_WipeoutIcon", out permanent_results);

        if(permanent_results != null) {
            GameManager.Instance.WipeoutIconLink = permanent_results["url"];
        }

        Bedrock.GetRemoteUserResources("link_WipeoutFacebookApp", out permanent_results);

        if(permanent_results != null) {
            GameManager.Instance.WipeoutFacebookAppLink = permanent_results["url"];
        }

        //Screenshot Link
        Bedrock.GetRemoteUserResources("link_FacebookPostAmazon", out permanent_results);

        // The three post links go to the Facebook entry of SocialSettings rather than to
        // GameManager, and each assignment is logged with its URL.
        if(permanent_results != null) {
            Debug.Log(string.Format("Setting amazon post link {0}", permanent_results["url"]));
            SocialSettings.Instance.Facebook.m_amazonLinkURL = permanent_results["url"];
        }

        Bedrock.GetRemoteUserResources("link_FacebookPostGoogle", out permanent_results);

        if(permanent_results != null) {
            Debug.Log(string.Format("Setting google post link {0}", permanent_results["url"]));
            SocialSettings.Instance.Facebook.m_googleLinkURL = permanent_results["url"];
        }

        Bedrock.GetRemoteUserResources("link_FacebookPostiOS", out permanent_results);

        if(permanent_results != null) {
            Debug.Log(string.Format("Setting iOS post link {0}", permanent_results["url"]));
            SocialSettings.Instance.Facebook.m_iosLinkURL = permanent_results["url"];
        }

        Dictionary<string, string> dJSON;
        Bedrock.GetRemoteUserResources("link_MoreGames", out dJSON);     

        // Only this link is guarded with ContainsKey("url"), so a dictionary without url is
        // skipped here instead of throwing.
        if(dJSON != null && dJSON.ContainsKey("url")) {
            GameManager.Instance.MoreGamesLink = dJSON["url"];
        }

        // Reads more_Games1 to more_Games4 inclusive. Each returned dictionary must contain game,
        // gameDescr, url and icon, and AddMoreGames is called again on every run of this handler.
        for(int i = 1; i <= 4; i++)
        {
            Bedrock.GetRemoteUserResources("more_Games" + i, out dJSON);

            if (dJSON != null)
            {
                GameManager.Instance.AddMoreGames(dJSON["game"], dJSON["gameDescr"], dJSON["url"], dJSON["icon"]);
            }
        }

        // Cleared first, so repeated notifications replace the ticker instead of appending to it;
        // with no news_ticker data it stays empty. news_1 to news_3 are added in that order, and
        // missing ones are skipped.
        GameManager.Instance.m_ticker.Clear();
        Bedrock.GetRemoteUserResources("news_ticker", out dJSON);

        if (dJSON != null)
        {
            if (dJSON.ContainsKey("news_1"))
                GameManager.Instance.m_ticker.Add(dJSON["news_1"]);
            if (dJSON.ContainsKey("news_2"))
                GameManager.Instance.m_ticker.Add(dJSON["news_2"]);
            if (dJSON.ContainsKey("news_3"))
                GameManager.Instance.m_ticker.Add(dJSON["news_3"]);
        }
        // Saved once, after every section has been applied.
        GameManager.Instance.SaveGame();
    }

    void RefreshServerData() {
    }

#endregion

    /// <summary>
    /// Maps each AppEvent.Type to Bedrock calls; types without a case log nothing. Suffixed-name
    /// cases take m_data[1] as the suffix and drop entries 0 and 1 before hashing, and
    /// Meta_Social_Post drops entry 0. These removals change the list held by the AppEvent, which
    /// every onAppEvent subscriber receives in turn, so subscribers called after this one see the
    /// shortened list.
    /// </summary>
    void HandleApplicationEventManagerInstanceOnAppEvent(AppEvent appEvent) {
        string eventString = string.Empty;
        string network;
        // ud supplies the cumulative totals sent as custom user information; those values come
        // from UserData, not from m_data.
        UserData ud = GameManager.Instance.m_userData;
        switch(appEvent.m_type) {
            case AppEvent.Type.PAR_Finished:
                Bedrock.AnalyticsLogEvent("Gameplay.Round.Completed", BedrockUtils.Hash(appEvent.m_data.ToArray()));
            break;
            case AppEvent.Type.PAR_Finished_Score:
                Bedrock.AnalyticsLogEvent("Gameplay.Round.CompletedScore", BedrockUtils.Hash(appEvent.m_data.ToArray()));
            break;
            case AppEvent.Type.PAR_Quit:
                Bedrock.AnalyticsLogEvent("Gameplay.Round.RoundQuit", BedrockUtils.Hash(appEvent.m_data.ToArray()));
            break;
            case AppEvent.Type.PAR_Wipeout:
                Bedrock.AnalyticsLogEvent("Gameplay.Game.Wipeout", BedrockUtils.Hash(appEvent.m_data.ToArray()));
            break;
            case AppEvent.Type.PAS_Specific_Failed:
                // Example: m_data ["a", "Show2", "b", "c"] logs Gameplay.Show.ShowFailed_Show2
                // with the hash of ["b", "c"]. m_data needs at least two entries, or the index and
                // RemoveRange throw.
                eventString = appEvent.m_data[1];
                appEvent.m_data.RemoveRange(0, 2);
                Bedrock.AnalyticsLogEvent("Gameplay.Show.ShowFailed_" + eventString, BedrockUtils.Hash(appEvent.m_data.ToArray()));
            break;
            case AppEvent.Type.PAS_Finished:
                Bedrock.AnalyticsLogEvent("Gameplay.Show.ShowEnded", BedrockUtils.Hash(appEvent.m_data.ToArray()));
            break;
            case AppEvent.Type.PAR_ObstaclePassed:
                eventString = appEvent.m_data[1];
                appEvent.m_data.RemoveRange(0, 2);
                Bedrock.AnalyticsLogEvent("Gameplay.Game.Obstacle.Attempt_" + eventString, BedrockUtils.Hash(appEvent.m_data.ToArray()));
            break;
            case AppEvent.Type.PAR_StartWithHat:
                Bedrock.AnalyticsLogEvent("Gameplay.Game.HatUsed", BedrockUtils.Hash(appEvent.m_data.ToArray()));
            break;
            case AppEvent.Type.PAS_Specific_Finished:
                eventString = appEvent.m_data[1];
                appEvent.m_data.RemoveRange(0, 2);
                Bedrock.AnalyticsLogEvent("Gameplay.Show.ShowCompleted_" + eventString, BedrockUtils.Hash(appEvent.m_data.ToArray()));
            break;
            case AppEvent.Type.PAR_Specific_Finished:
                eventString = appEvent.m_data[1];
                appEvent.m_data.RemoveRange(0, 2);
                Bedrock.AnalyticsLogEvent("Gameplay.Round.Completed_" + eventString, BedrockUtils.Hash(appEvent.m_data.ToArray()));
            break;
            case AppEvent.Type.PAR_Specific_Finished_Score:
                eventString = appEvent.m_data[1];
                appEvent.m_data.RemoveRange(0, 2);
                Bedrock.AnalyticsLogEvent("Gameplay.Round.CompletedScore_" + eventString, BedrockUtils.Hash(appEvent.m_data.ToArray()));
            break;
            case AppEvent.Type.Meta_GCConnected:
                Bedrock.AnalyticsLogEvent("Metagame.Social.GameCenterConnected");
            break;
            case AppEvent.Type.Meta_AchievementAwarded:
                Bedrock.AnalyticsLogEvent("Metagame.Achievements.Awarded", BedrockUtils.Hash(appEvent.m_data.ToArray()));
            break;
            case AppEvent.Type.Show_Unlocked:
                Bedrock.AnalyticsLogEvent("Progression.Unlocks.ShowUnlocked", BedrockUtils.Hash(appEvent.m_data.ToArray()));
            break;
            case AppEvent.Type.Char_Unlocked:
                Bedrock.AnalyticsLogEvent("Progression.Unlocks.CharacterUnlocked", BedrockUtils.Hash(appEvent.m_data.ToArray()));
            break;
            case AppEvent.Type.User_SC_Collect:
                // No extra key-value data is attached, so size is 0. m_data[0] is the amount, and
                // Convert.ToUInt64 throws on negative or non-numeric text.
                Bedrock.KeyValueArray additionalData = new Bedrock.KeyValueArray();
                additionalData.size = 0;
                Bedrock.AnalyticsLogVirtualCurrencyAwarded(System.Convert.ToUInt64(appEvent.m_data[0]), "Coins", additionalData);
                Bedrock.AnalyticsSetCustomUserInformation("TotalSoftCollected", ud.m_softCurrencyCollected.ToString());
            break;
            // These User_ cases send one UserData counter each and ignore m_data.
            case AppEvent.Type.User_SC_Spent:
                Bedrock.AnalyticsSetCustomUserInformation("TotalSoftSpent", ud.m_softCurrencySpent.ToString());
            break;
            case AppEvent.Type.User_HC_Collect:
                Bedrock.AnalyticsSetCustomUserInformation("TotalHardCollected", ud.m_hardCurrencyCollected.ToString());
            break;
            case AppEvent.Type.User_HC_Spent:
                Bedrock.AnalyticsSetCustomUserInformation("TotalHardSpent", ud.m_hardCurrencySpent.ToString());
            break;
            case AppEvent.Type.User_Round_Started:
                Bedrock.AnalyticsSetCustomUserInformation("GamesPlayed", ud.m_numRoundStarted.ToString());
            break;
            case AppEvent.Type.User_Finished_All:
                Bedrock.AnalyticsSetCustomUserInformation("CompletedInitialEps", ud.m_hasFinishedDefaultGame.ToString());
            break;
            case AppEvent.Type.User_Finished_Tuto:
                Bedrock.AnalyticsSetCustomUserInformation("CompletedTutorial", ud.m_hasFinishedTutorial.ToString());
            break;
            case AppEvent.Type.Shop_CurrencyPurchased:
                // The price in m_data[2] is sent in hundredths. For example, 1.99 becomes 199:
                // the product is rounded, because float rounding can give 198.99. The other fields
                // are: m_data[1] the quantity, m_data[3] and m_data[4] the remaining purchase
                // fields.
                Bedrock.AnalyticsLogRealPurchase((ulong)Mathf.RoundToInt(System.Convert.ToSingle(appEvent.m_data[2]) * 100), appEvent.m_data[3], "InAppPurchase", System.Convert.ToUInt64(appEvent.m_data[1]), appEvent.m_data[4]);
                // Both collected totals are re-sent after a real-money purchase.
                Bedrock.AnalyticsSetCustomUserInformation("TotalHardCollected", ud.m_hardCurrencyCollected.ToString());
                Bedrock.AnalyticsSetCustomUserInformation("TotalSoftCollected", ud.m_softCurrencyCollected.ToString());
            break;
            case AppEvent.Type.Shop_ItemPurchased:
                // m_data[0] and m_data[2] pass through as strings, and m_data[1] is parsed by
                // Number.Parse and cast to ulong; the quantity is always 1. Soft collected and
                // both spent totals are re-sent afterwards.
                Bedrock.AnalyticsLogVirtualPurchase(appEvent.m_data[0], (ulong)Number.Parse(appEvent.m_data[1]), 1, appEvent.m_data[2]);
                Bedrock.AnalyticsSetCustomUserInformation("TotalSoftCollected", ud.m_softCurrencyCollected.ToString());
                Bedrock.AnalyticsSetCustomUserInformation("TotalSoftSpent", ud.m_softCurrencySpent.ToString());
                Bedrock.AnalyticsSetCustomUserInformation("TotalHardSpent", ud.m_hardCurrencySpent.ToString());
            break;
            // HasCrackedIAP is set to "false" on a verified receipt and to "true" on a failed one;
            // Shop_ReceiptVerify_Error leaves it unchanged.
            case AppEvent.Type.Shop_ReceiptVerify_Success:
                Bedrock.AnalyticsLogEvent("Purchasing.Receipt.Verified", BedrockUtils.Hash(appEvent.m_data.ToArray()));
                Bedrock.AnalyticsSetCustomUserInformation("HasCrackedIAP", "false");
            break;
            case AppEvent.Type.Shop_ReceiptVerify_Failure:
                Bedrock.AnalyticsLogEvent("Purchasing.Receipt.Failed", BedrockUtils.Hash(appEvent.m_data.ToArray()));
                Bedrock.AnalyticsSetCustomUserInformation("HasCrackedIAP", "true");
            break;
            case AppEvent.Type.Shop_ReceiptVerify_Error:
                Bedrock.AnalyticsLogEvent("Purchasing.Receipt.Error", BedrockUtils.Hash(appEvent.m_data.ToArray()));
            break;
            case AppEvent.Type.Tuto_Start:
                Bedrock.AnalyticsLogEvent("Tutorial.Start");
            break;
            case AppEvent.Type.Tuto_Step:
                Bedrock.AnalyticsLogEvent("Tutorial.Step", BedrockUtils.Hash(appEvent.m_data.ToArray()));
            break;
            case AppEvent.Type.Tuto_Complete:
                Bedrock.AnalyticsLogEvent("Tutorial.Complete");
            break;
            case AppEvent.Type.UI_CurrencyPopupEntered:
                Bedrock.AnalyticsLogEvent("UI.CurrencyPurchase.Entered");
            break;
            case AppEvent.Type.UI_CurrencyPopupExited:
                Bedrock.AnalyticsLogEvent("UI.CurrencyPurchase.Exited", BedrockUtils.Hash(appEvent.m_data.ToArray()));
            break;
            case AppEvent.Type.UI_PlayTutorialMessage:
                Bedrock.AnalyticsLogEvent("UI.Message.PlayTutorial");
            break;
            case AppEvent.Type.UI_CostumePanelSelected:
                Bedrock.AnalyticsLogEvent("UI.CostumePanelSelected", BedrockUtils.Hash(appEvent.m_data.ToArray()));
            break;
            case AppEvent.Type.UI_MoreGameSelected:
                Bedrock.AnalyticsLogEvent("UI.MoreGamesSelected");
            break;
            case AppEvent.Type.Purchasing_HatBoughtSoft:
                Bedrock.AnalyticsLogEvent("Purchasing.HatBoughtSoft", BedrockUtils.Hash(appEvent.m_data.ToArray()));
            break;
            case AppEvent.Type.Purchasing_HatBoughtHard:
                Bedrock.AnalyticsLogEvent("Purchasing.HatBoughtHard", BedrockUtils.Hash(appEvent.m_data.ToArray()));
            break;
            case AppEvent.Type.PAS_Show_Started:
                // Nothing is hashed here; m_data[0] only becomes the name suffix.
                Bedrock.AnalyticsLogEvent("GamePlay.Show_ShowStarted_" + appEvent.m_data[0]);
            break;
            case AppEvent.Type.PAR_New_Start_Earned:
                // Needs three entries: m_data[0] is the name suffix, and m_data[1] and m_data[2]
                // are passed unhashed as the two extra arguments, the same way Update passes a key
                // and a value.
                Bedrock.AnalyticsLogEvent("Gameplay.TimeTrial.NewStarsEarned_" + appEvent.m_data[0], appEvent.m_data[1], appEvent.m_data[2]);
            break;
            case AppEvent.Type.DailyGift:
                Bedrock.AnalyticsLogEvent("UI.DailyGift", BedrockUtils.Hash(appEvent.m_data.ToArray()));
            break;
            case AppEvent.Type.Meta_Social_Post:
                // expected[0] = network
                network = appEvent.m_data[0];
                // Removing the network entry changes the shared list, so only the remaining
                // entries are hashed.
                appEvent.m_data.RemoveAt(0);
                Bedrock.AnalyticsLogEvent("Metagame.Social.Posted." + network, BedrockUtils.Hash(appEvent.m_data.ToArray()));
            break;
        }
    }

    /// <summary>
    /// Runs every frame but does its work once, in the first frame in which Bedrock is active and
    /// has connected since startup; until then nothing is uploaded.
    /// </summary>
    void Update() {
        if(m_uploadCustomUserInfo && Bedrock.isBedrockActive() && Bedrock.hasConnectedAfterStartup()) {
            UserData userData = GameManager.Instance.m_userData;
			
			Bedrock.AnalyticsSetCustomUserInformation("OsVersion", userData.m_deviceType);
            Bedrock.AnalyticsSetCustomUserInformation("TotalSoftCollected", userData.m_softCurrencyCollected.ToString());
            Bedrock.AnalyticsSetCustomUserInformation("TotalSoftSpent", userData.m_softCurrencySpent.ToString());
            Bedrock.AnalyticsSetCustomUserInformation("TotalHardCollected", userData.m_hardCurrencyCollected.ToString());
            Bedrock.AnalyticsSetCustomUserInformation("TotalHardSpent", userData.m_hardCurrencySpent.ToString());
            Bedrock.AnalyticsSetCustomUserInformation("GamesPlayed", userData.m_numRoundStarted.ToString());
            Bedrock.AnalyticsSetCustomUserInformation("CompletedInitialEps", userData.m_hasFinishedDefaultGame.ToString());
            Bedrock.AnalyticsSetCustomUserInformation("CompletedTutorial", userData.m_hasFinishedTutorial.ToString());
			
			// Cleared before the first-play branch and the refresh request, so neither repeats on
			// later frames.
			m_uploadCustomUserInfo = false;

            // m_firstPlay is set false and saved at once, so Session.FirstPlay is logged only in
            // the first connected session. Serialize gets an empty string, and PlayerPrefs.Save
            // writes pending preferences to disk.
            if(userData.m_firstPlay) {
                Bedrock.AnalyticsLogEvent("Session.FirstPlay", "DeviceGeneration", userData.m_deviceType);
                userData.m_firstPlay = false;
                userData.Serialize(string.Empty);
                PlayerPrefs.Save();
            }

            // Asks Bedrock to refresh resources for the anonymous user id; nothing else in this
            // class requests a refresh.
            Bedrock.AsyncRefreshUserResources(Bedrock.getAnonymousUserId());
        }
    }

    /// <summary>
    /// Starts the Bedrock log-off for the same anonymous user id used for the refresh.
    /// </summary>
    void OnApplicationQuit() {
        Bedrock.StartLogOff(Bedrock.getAnonymousUserId());
    }
}

/// <summary>
/// The message passed from ApplicationEventManager.DispatchEvent to the analytics handler: a type
/// plus a list of strings whose meaning depends on the type.
/// </summary>
public class AppEvent {
    /// <summary>
    /// Groups start at 10 and then at multiples of 100, and members without a value count up by
    /// one: PAR_New_Start_Earned is 108, and PAS_Finished continues at 109. Inserting a member
    /// shifts every implicit value after it.
    /// </summary>
    public enum Type {
        // User Event
        User_SC_Collect = 10,
        User_SC_Spent,
        User_HC_Collect,
        User_HC_Spent,
        User_Round_Started,
        User_Finished_All,
        User_Finished_Tuto,
        User_FirstPlay,
        // Parkour Event
        PAR_Finished = 100,
        PAR_Finished_Score,
        PAR_Specific_Finished,
        PAR_Specific_Finished_Score,
        PAR_Wipeout,
        PAR_Quit,
        PAR_ObstaclePassed,
        PAR_StartWithHat,
        PAR_New_Start_Earned,
        // Parkour Show Event
        PAS_Finished,
        PAS_Specific_Finished,
        PAS_Specific_Failed,
        PAS_Show_Started,
        // Meta Game Event
        Meta_GCConnected = 200,
        Meta_AchievementAwarded,
        Meta_Social_Post,
        // Unlockable Event
        Show_Unlocked = 300,
        Char_Unlocked,
        // Shop Event
        Shop_CurrencyPurchased = 400,
        Shop_ItemPurchased,
        Shop_ReceiptVerify_Success,
        Shop_ReceiptVerify_Failure,
        Shop_ReceiptVerify_Error,
        // Tutorial Event
        Tuto_Start = 500,
        Tuto_Step,
        Tuto_Complete,
        // UI Interaction
        UI_CurrencyPopupEntered = 600,
        UI_CurrencyPopupExited,
        UI_PlayTutorialMessage,
        UI_CostumePanelSelected,
        UI_MoreGameSelected,
        // Purchasing Event
        Purchasing_HatBoughtSoft = 700,
        Purchasing_HatBoughtHard,
        // Daily Gift Event
        DailyGift = 800,
    }

    public Type m_type;
    public List<string> m_data;

    /// <summary>
    /// Keeps the given list itself, not a copy, so handlers that remove entries also change the
    /// caller's list.
    /// </summary>
    public AppEvent(Type eventType, List<string> data) {
        m_type = eventType;
        m_data = data;
    }
}
