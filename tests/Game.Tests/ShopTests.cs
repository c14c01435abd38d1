/*
 * Drives the shop in the menu scene: buying with stars through a confirmation popup, equipping
 * skins, applying them in the play scene, and the remove-ads purchase. The constructor runs before
 * every test; it restarts the engine and clears the skin cache and the ads flag by reflection, so
 * no test sees another's state. OpenShop loads scene 1, goes to the shop and waits half a second
 * for its tabs.
 */
using System.Linq;
using System.Reflection;
using Example;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Slot = PlayerSkin.SkinSlot;

namespace Game.Tests
{
    [Collection("engine")]
    public class ShopTests
    {
        /// <summary>
        /// Binding flags for reaching the private static fields that the tests reset.
        /// </summary>
        const BindingFlags Statics = BindingFlags.NonPublic | BindingFlags.Static;

        public ShopTests()
        {
            Engine.Start();
            typeof(SkinLoader).GetField("loadedSkins", Statics).SetValue(null, null); // only a load before play fills it
            PurchasesManager.removeAds = false;
        }

        static Scenes.ShopScene OpenShop()
        {
            SceneManager.LoadScene(1);
            EngineLoop.Step(EngineLoop.FrameTime);
            Scenes.Menu.mainMenu.GoToShop();
            EngineLoop.Run(0.5f);
            return Scenes.Shop;
        }

        static ShopItem[] Items(Scenes.ShopScene shop, Slot slot) => shop.tabs[slot].GetComponentsInChildren<ShopItem>();
        static Button UseButton(ShopItem item) => item.transform.Find("Use").GetComponent<Button>();
        static string UseLabel(ShopItem item) => UseButton(item).GetComponentInChildren<TMP_Text>().text;
        static bool InUse(ShopItem item) => item.transform.Find("InUse").gameObject.activeSelf;
        static void Confirm() => Scenes.Menu.popup.transform.Find("Confirm").GetComponent<Button>().Press();
        /// <summary>
        /// Without the (true) argument only active objects are found, so this checks for objects
        /// actually shown.
        /// </summary>
        static bool Exists(string name) => UnityEngine.Object.FindObjectsOfType<Transform>().Any(t => t.name == name);

        [Fact]
        public void BuyingAsksThenTakesThePriceAndUnlocksOnceAndIsRefusedWithoutEnoughStars()
        {
            StarSystem.AddStars(5);
            ShopItem[] discs = Items(OpenShop(), Slot.MainDisc);
            ShopItem ring = discs[1], sun = discs[2];
            // Five stars are exactly the ring's price.
            Assert.Equal("Buy (5)", UseLabel(ring));

            // The first press only opens the confirmation popup; no stars are taken until Confirm.
            UseButton(ring).Press();
            Assert.True(Scenes.Menu.popup.gameObject.activeSelf);
            Assert.Equal(5, StarSystem.AvailableStars);
            Confirm();
            Assert.Equal(0, StarSystem.AvailableStars);
            Assert.Equal(1, CosmeticsManager.GetUnlocks(Slot.MainDisc));
            Assert.Equal("Use", UseLabel(ring));

            // Pressing an owned item again does not charge again or change the unlocks.
            UseButton(ring).Press();
            Assert.Equal(0, StarSystem.AvailableStars);
            Assert.Equal(1, CosmeticsManager.GetUnlocks(Slot.MainDisc));

            // The sun costs 10 and no stars are left, so the purchase is refused and still shows
            // its price.
            UseButton(sun).Press();
            Confirm();
            Assert.Equal(0, StarSystem.AvailableStars);
            Assert.Equal(1, CosmeticsManager.GetUnlocks(Slot.MainDisc));
            Assert.Equal("Buy (10)", UseLabel(sun));

            // Clearing the loaded flag makes the next read come from the save file, as it would
            // after a restart.
            typeof(CosmeticsManager).GetField("loaded", Statics).SetValue(null, false); // a restart reads the save file again
            Assert.Equal(1, CosmeticsManager.GetUnlocks(Slot.MainDisc));
        }

        [Fact]
        public void UseEquipsTheSkinMovesTheMarkerAndPreviewsIt()
        {
            CosmeticsManager.AddUnlock(Slot.MainDisc, 0);
            Scenes.ShopScene shop = OpenShop();
            ShopItem[] discs = Items(shop, Slot.MainDisc);
            Assert.True(InUse(discs[0]));

            UseButton(discs[1]).Press();
            Assert.Equal(Scenes.SkinAddress(Slot.MainDisc, "Ring"), CosmeticsManager.GetLoadoutSlot(Slot.MainDisc));
            Assert.True(InUse(discs[1]));
            Assert.False(InUse(discs[0]));
            Assert.NotNull(shop.previewParent.Find("MainDisc/Ring(Clone)"));

            UseButton(discs[0]).Press();
            // The first, default disc is stored as an empty loadout address.
            Assert.Equal("", CosmeticsManager.GetLoadoutSlot(Slot.MainDisc));
            Assert.True(InUse(discs[0]));
        }

        [Fact]
        public void EquippedSkinsAreLoadedBeforePlayAndApplied()
        {
            foreach (var (slot, name) in new[] { (Slot.MainDisc, "Ring"), (Slot.Note, "Star"), (Slot.HoldNote, "Rope"),
                         (Slot.Cursor, "Arrow"), (Slot.BackgroundPattern, "Dots"), (Slot.Hitsound, "Clap") })
                CosmeticsManager.SetLoadoutSlot(slot, Scenes.SkinAddress(slot, name));
            bool loadedFirst = false;
            // Records whether the skins had finished loading at the moment the play scene loaded.
            UnityEngine.Events.UnityAction<Scene, LoadSceneMode> onLoad = (scene, mode) => loadedFirst = SkinLoader.IsDoneLoading();
            SceneManager.sceneLoaded += onLoad;
            try
            {
                TransitionManager.instance.LoadScene(2);
                // Steps up to 120 frames until scene 2 is active; the finally removes the handler
                // even if this throws.
                for (int i = 0; i < 120 && SceneManager.GetActiveScene().buildIndex != 2; i++) EngineLoop.Step(EngineLoop.FrameTime);
            }
            finally { SceneManager.sceneLoaded -= onLoad; }
            Assert.True(loadedFirst);
            EngineLoop.Run(0.1f);

            Scenes.PlayScene play = Scenes.Play;
            DiscController disc = play.leftDisc;
            // The ring skin replaces the default disc shape, which is disabled.
            Assert.False(disc.transform.Find("Disc").GetComponent<Shapes.Disc>().enabled);
            Assert.NotNull(disc.transform.Find("Disc/Ring(Clone)"));
            Assert.Equal("Arrow(Clone)", disc.cursor.name);
            Assert.Same(disc.cursor, play.leftClicker.cursor);
            Assert.Equal("Clap", play.rightDisc.hitSoundClip.name);
            Assert.Equal("Dots", UnityEngine.Object.FindObjectOfType<PlayerBgPatternSkin>().GetComponent<SpriteRenderer>().sprite.texture.name);
            // Waits up to 20 s of frames for notes and holds wearing the Star and Rope skins to
            // spawn.
            for (int i = 0; i < 20 * 60 && !(Exists("Star(Clone)") && Exists("RopeStart(Clone)") && Exists("RopeBody(Clone)")); i++)
                EngineLoop.Step(EngineLoop.FrameTime);
            Assert.True(Exists("Star(Clone)") && Exists("RopeStart(Clone)") && Exists("RopeBody(Clone)"));
        }

        [Fact]
        public void RemoveAdsShowsThePaidObjectsOnlyWhenTheStoreHoldsAReceipt()
        {
            Scenes.ShopScene shop = OpenShop();
            // Without a receipt, pressing remove-ads leaves the flag off and the paid objects
            // hidden.
            shop.removeAds.GetComponent<Button>().Press();
            EngineLoop.Run(0.5f);
            Assert.False(PurchasesManager.removeAds);
            Assert.True(shop.removeAds.activeSelf);
            Assert.False(shop.adsRemoved.activeSelf);

            Product product = CodelessIAPStoreListener.Instance.GetProduct("removeads");
            PropertyInfo receipt = typeof(Product).GetProperty("receipt");
            // Sets the receipt through reflection; the finally clears it so later tests see no
            // purchase.
            receipt.SetValue(product, "paid by the test");
            try
            {
                shop = OpenShop();
                Assert.True(PurchasesManager.removeAds);
                Assert.False(shop.removeAds.activeSelf);
                Assert.True(shop.adsRemoved.activeSelf);
            }
            finally { receipt.SetValue(product, null); }
        }
    }
}
