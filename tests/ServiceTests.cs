/*
 * Covers the game's services: the database manager's save, read and change notifications, and the
 * purchaser's product registration and store answers. It also covers restoring purchases per
 * platform and the English text for every localization key. Store answers come from Stores.Store,
 * which declines payment unless pays is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class ServiceTests : GameTest
{
    [Fact]
    public void TheDatabaseSavesReadsAndTellsOfChanges()
    {
        var firebase = FirebaseManager.instance;
        Assert.Equal(FirebaseQueryStatus.Completed, Await<FirebaseQueryStatus>(firebase.Init));
        var path = FirebaseManager.DEVICES_PATH + "/d1";
        var changes = new List<string>();
        // The listener is registered before the save, so it first reports the still empty path as
        // null and then the saved value.
        firebase.OnValueChanged(path, (status, json) => changes.Add(json));
        Assert.Equal(FirebaseQueryStatus.Completed, Await<FirebaseQueryStatus>(done => firebase.Save(path, "{\"page\":2}", done)));
        Assert.Equal(new[] { null, "{\"page\":2}" }, changes);
        (FirebaseQueryStatus, string) Read(string p) => Await<(FirebaseQueryStatus, string)>(done => firebase.ReadOnce(p, (status, json) => done((status, json))));
        Assert.Equal((FirebaseQueryStatus.Completed, "{\"page\":2}"), Read(path));
        // A path never written reads as a completed query with null data.
        Assert.Equal((FirebaseQueryStatus.Completed, null), Read(FirebaseManager.ROOT_PATH + "/empty"));
    }

    [Fact]
    public void PurchaserRegistersTheProductsAndTheStoreAnswersUnpaid()
    {
        Application.platform = RuntimePlatform.Android;
        string bought = null;
        PurchaseFailureReason? reason = null;
        string failed = null;
        void Buy(string id)
        {
            reason = null;
            Purchaser.instance.BuyProductID("com.example.game." + id, p => bought = p.definition.id, (p, r) => { failed = p?.definition.id; reason = r; });
        }
        // Before Start the store controller is unset, so a purchase fails at once with no product
        // and ProductUnavailable.
        Buy("kibidango.1");
        Assert.Equal((null, PurchaseFailureReason.ProductUnavailable), (failed, reason));

        Purchaser.instance.Start();
        // Each listed id is registered, so the store knows the product and declines payment.
        // kibidango.2 is not among them and stays unavailable.
        foreach (var id in "kibidango.1 kibidango.3 kibidango.5 kibidango.7 kibidango.12 kibidango.30 kibidango.55 side_story.240 side_story.360 side_story.600 sidestory.240 sidestory.360 sidestory.600".Split(' '))
        {
            Buy(id);
            Assert.Equal(("com.example.game." + id, PurchaseFailureReason.PaymentDeclined), (failed, reason));
        }
        Buy("kibidango.2");
        Assert.Equal((null, PurchaseFailureReason.ProductUnavailable), (failed, reason));

        // Reset straight after the purchase so that later purchases are declined again.
        Stores.Store.pays = true;
        Buy("sidestory.600");
        Stores.Store.pays = false;
        Assert.Equal("com.example.game.sidestory.600", bought);
    }

    [Fact]
    public void PurchasesAreRestoredOnApplePlatformsOnly()
    {
        Purchaser.instance.Start();
        // The log count is cumulative over the loop: the iPhone run logs one restore, the macOS
        // run a second, and the Android run none, leaving two.
        foreach (var (platform, restores) in new[] { (RuntimePlatform.IPhonePlayer, 1), (RuntimePlatform.OSXPlayer, 2), (RuntimePlatform.Android, 2) })
        {
            Application.platform = platform;
            Purchaser.instance.RestorePurchases();
            Assert.Equal(restores, Count("RestoreTransactions"));
        }
    }

    [Fact]
    public void EachKeyGivesItsEnglishText()
    {
        var texts = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources/Locales/en-US.json")));
        // Every public static string of MyI18n is a key. One missing from en-US.json throws in the
        // lookup and fails the test, and an unknown key comes back unchanged.
        foreach (var field in typeof(MyI18n).GetFields(BindingFlags.Public | BindingFlags.Static))
        {
            if (field.GetValue(null) is string key)
            {
                Assert.Equal(texts[key], MyI18n.instance.__(key));
            }
        }
        Assert.Equal("NO_SUCH_KEY", MyI18n.instance.__("NO_SUCH_KEY"));
    }
}
