// The skin shop of the menu (a tab of skins per slot, the preview, the stars, the buy popup and the
// remove-ads purchase) and the skins of the play scene (the PlayerSkin components on the discs, the
// note prefabs, the cursors, the hitsound and the background pattern). The skins made for the run are
// Addressables assets: a prefab for object slots (with a label that `show` prints), a texture for the
// background pattern, a clip for the hitsound.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Shapes;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityTemplateProjects;
using Rarity = SkinSet.SkinRarity;
using Slot = PlayerSkin.SkinSlot;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>The shop tabs: slot, tab name, and the skins sold in it (name and rarity; the rarity sets the price).</summary>
        static readonly (Slot slot, string tab, (string name, Rarity rarity)[] skins)[] SkinCatalog =
        {
            (Slot.MainDisc, "Discs", new[] { ("Ring", Rarity.Normal), ("Sun", Rarity.Rare), ("Galaxy", Rarity.Epic) }),
            (Slot.Note, "Notes", new[] { ("Star", Rarity.Normal), ("Diamond", Rarity.Rare) }),
            (Slot.HoldNote, "Holds", new[] { ("Rope", Rarity.Normal), ("Neon", Rarity.Epic) }),
            (Slot.Cursor, "Cursors", new[] { ("Arrow", Rarity.Normal), ("Flame", Rarity.Rare) }),
            (Slot.BackgroundPattern, "Patterns", new[] { ("Dots", Rarity.Normal), ("Waves", Rarity.Rare) }),
            (Slot.Hitsound, "Hitsounds", new[] { ("Clap", Rarity.Normal), ("Bell", Rarity.Rare), ("Drum", Rarity.Epic) }),
        };

        /// <summary>
        /// Both the registered assets and the shop's skin sets build their keys here, so they
        /// always match; the whole key is lower-cased, e.g. MainDisc and "Ring" give
        /// "skins/maindisc/ring".
        /// </summary>
        public static string SkinAddress(Slot slot, string name) => $"skins/{slot}/{name}".ToLowerInvariant();

        /// <summary>Registers the Addressables assets of every skin of the catalog.</summary>
        static void RegisterSkins()
        {
            // Each catalog entry registers one asset per skin, chosen by slot: a texture for
            // patterns, a clip for hitsounds, a three-prefab bundle for holds, a prefab with a
            // Line for cursors, and a prefab with a Disc for discs and notes.
            foreach (var (slot, tab, skins) in SkinCatalog)
                foreach (var (name, _) in skins)
                {
                    // The tab name with its trailing 's' cut and lower-cased, after the skin's
                    // name: "Ring" in "Discs" gives "Ring disc", "Clap" in "Hitsounds" gives "Clap
                    // hitsound".
                    string label = $"{name} {tab.TrimEnd('s').ToLowerInvariant()}";
                    object asset = slot switch
                    {
                        Slot.BackgroundPattern => PatternTexture(name),
                        Slot.Hitsound => HitsoundClip(name, Array.FindIndex(skins, s => s.name == name)),
                        Slot.HoldNote => HoldSkinBundle(name, label),
                        Slot.Cursor => SkinPrefab(name, label, typeof(Line)),
                        _ => SkinPrefab(name, label, typeof(Disc)),
                    };
                    Addressables.Register(SkinAddress(slot, name), asset);
                }
        }

        /// <summary>
        /// A prefab carrying the shape component and a TextMeshPro child named Label whose text is
        /// the label, so an instance of the skin can be told apart on screen.
        /// </summary>
        static GameObject SkinPrefab(string name, string label, Type shape)
        {
            GameObject prefab = Prefab(name, shape);
            prefab.PrefabChild("Label", typeof(TextMeshPro)).GetComponent<TextMeshPro>().text = label;
            return prefab;
        }

        /// <summary>
        /// Hold skins are a HoldNoteSkinBundle prefab pointing to three prefabs: a Disc start, a
        /// HoldBody body and a Disc end, labelled e.g. "Rope hold start", "Rope hold body", "Rope
        /// hold end".
        /// </summary>
        static GameObject HoldSkinBundle(string name, string label)
        {
            GameObject body = SkinPrefab(name + "Body", label + " body", typeof(HoldBody));
            GameObject endLine = body.PrefabChild("EndLine");
            endLine.PrefabChild("Line", typeof(Line));
            // The body's HoldBody gets one Disc arc and the EndLine child (which holds a Line) as
            // its end line transform.
            body.GetComponent<HoldBody>().Set("arcs", new[] { body.PrefabChild("Arc", typeof(Disc)).GetComponent<Disc>() })
                .Set("endLineTransform", endLine.transform);
            GameObject bundle = Prefab(name, typeof(HoldNoteSkinBundle));
            var parts = bundle.GetComponent<HoldNoteSkinBundle>();
            parts.holdStartPrefab = SkinPrefab(name + "Start", label + " start", typeof(Disc));
            parts.holdBodyPrefab = body;
            parts.holdEndPrefab = SkinPrefab(name + "End", label + " end", typeof(Disc));
            return bundle;
        }

        /// <summary>
        /// An 8x8 pattern: "Dots" lights the 4 pixels whose x and y are both multiples of 4; any
        /// other name lights the diagonals where x+y is 0, 4, 8 or 12, 16 pixels in all; the rest
        /// stay clear.
        /// </summary>
        static Texture2D PatternTexture(string name)
        {
            var texture = new Texture2D(8, 8) { name = name };
            for (int x = 0; x < 8; x++)
                for (int y = 0; y < 8; y++)
                    texture.SetPixel(x, y, (name == "Dots" ? x % 4 == 0 && y % 4 == 0 : (x + y) % 4 == 0) ? Color.white : Color.clear);
            // SetPixel changes only reach the texture once Apply is called, so without it the
            // pattern would stay blank.
            texture.Apply();
            return texture;
        }

        /// <summary>
        /// A tenth of a second of mono sine at 44100 Hz (4410 samples), pitched at 440 Hz times
        /// index+1 and fading linearly from full to near zero.
        /// </summary>
        static AudioClip HitsoundClip(string name, int index)
        {
            const int rate = 44100;
            var samples = new float[rate / 10];
            for (int i = 0; i < samples.Length; i++)
                samples[i] = Mathf.Sin(2 * Mathf.PI * (440 * (index + 1)) * i / rate) * (1 - (float)i / samples.Length);
            AudioClip clip = AudioClip.Create(name, samples.Length, 1, rate, false);
            clip.SetData(samples, 0);
            return clip;
        }

        /// <summary>
        /// A 1x1 sprite whose texture carries the name, which is what tells the sprites apart.
        /// </summary>
        static Sprite NamedSprite(string name) => Sprite.Create(new Texture2D(1, 1) { name = name }, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));

        /// <summary>
        /// Shop sounds all use index 0, so they share the 440 Hz tone and differ only by clip name.
        /// </summary>
        static AudioSfx ShopSfx(string name) => new AudioSfx().Set("clip", HitsoundClip(name, 0));

        /// <summary>What the shop holds once the menu is built, for tests.</summary>
        public class ShopScene
        {
            /// <summary>
            /// One entry per catalog slot, filled while the menu is built.
            /// </summary>
            public readonly Dictionary<Slot, SkinShopTab> tabs = new Dictionary<Slot, SkinShopTab>();
            public ShopPreviewPanel preview;
            /// <summary>The preview's default disc, note, hold and cursor; skins previewed appear under them.</summary>
            public Transform previewParent;
            public PurchasesManager purchases;
            public GameObject removeAds, adsRemoved;
        }

        /// <summary>
        /// Replaced each time the menu's shop is built, so it holds the latest menu's objects.
        /// </summary>
        public static ShopScene Shop;

        static partial void BuildMenuShop(MenuScene menu)
        {
            var shop = new ShopScene();
            Shop = shop;
            RectTransform screen = menu.shop;
            SkinPurchasePopup popup = menu.popup;

            // the preview: the default disc, note, hold and cursor, where previewed skins are spawned
            GameObject previewParent = Obj("ShopPreview");
            shop.previewParent = previewParent.transform;
            // Pieces go under the preview parent unless another parent is given, as for the hold
            // body's arc.
            T Piece<T>(string name, Transform parent = null) where T : Component => Add<T>(name, parent ?? previewParent.transform);
            var bgPattern = Piece<SpriteRenderer>("BgPattern");
            bgPattern.sprite = NamedSprite("Classic pattern");
            // The hold body is a plain object with a Disc arc child, not a shape itself.
            GameObject holdBody = Obj("HoldBody", previewParent.transform);
            Piece<Disc>("Arc", holdBody.transform);
            shop.preview = Add<ShopPreviewPanel>("Preview", screen).Set("previewParent", previewParent.transform)
                .Set("mainDisc", Piece<Disc>("MainDisc")).Set("discSymbol", Piece<Disc>("DiscSymbol")).Set("cursor", Piece<Line>("Cursor"))
                .Set("note", Piece<Line>("Note")).Set("bgPattern", bgPattern).Set("holdStart", Piece<Line>("HoldStart"))
                .Set("holdEnd", Piece<Line>("HoldEnd")).Set("holdBody", holdBody).Set("defaultHitsound", ShopSfx("Hit"));
            // The preview pieces are built active and then switched off together through their
            // parent.
            previewParent.SetActive(false);

            var stars = Obj("Stars", screen, typeof(RectTransform)).AddComponent<ShopStarDisplay>();
            stars.Set("starDisplay", MenuScene.AddText(stars.transform, "Count", ""));

            // a tab of items per slot, one tab shown at a time
            RectTransform tabButtons = MenuScene.AddRect(screen, "TabButtons"), tabs = MenuScene.AddRect(screen, "Tabs");
            Color[] rarityColors = { Color.gray, Color.blue, Color.magenta, Color.yellow };
            foreach (var (slot, tabName, skins) in SkinCatalog)
            {
                Button tabButton = MenuScene.AddButton(tabButtons, tabName, tabName);
                Obj("Selected", tabButton.transform, typeof(RectTransform), typeof(Image));

                // One SkinSet per tab; its skin addresses come from SkinAddress, so they name the
                // assets RegisterSkins registered.
                var set = ScriptableObject.CreateInstance<SkinSet>();
                set.name = tabName;
                set.skinSlot = slot;
                set.skins = skins.Select(s => new SkinSet.Skin(SkinAddress(slot, s.name), NamedSprite(s.name)) { rarity = s.rarity }).ToList();

                RectTransform tab = MenuScene.AddRect(tabs, tabName);
                // A single Item under Items is the template the tab is given; each tab has its
                // own.
                RectTransform item = MenuScene.AddRect(MenuScene.AddRect(tab, "Items"), "Item");
                Button preview = MenuScene.AddButton(item, "Preview", "Preview");
                GameObject inUse = MenuScene.AddText(item, "InUse", "In use").gameObject;
                item.gameObject.AddComponent<ShopItem>().Set("outline", Add<Image>("Outline", item)).Set("useButton", MenuScene.AddButton(item, "Use", "Use"))
                    .Set("previewButton", preview).Set("previewSprite", preview.GetComponent<Image>()).Set("selectedText", inUse)
                    .Set("rarityColors", rarityColors);
                // Every tab shares the menu's buy popup and the one preview panel.
                shop.tabs[slot] = tab.gameObject.AddComponent<SkinShopTab>().Set("skinSet", set).Set("itemTemplate", item.GetComponent<ShopItem>())
                    .Set("buyPopup", popup).Set("classicSkinSprite", NamedSprite("Classic")).Set("useSfx", ShopSfx("Use")).Set("buySfx", ShopSfx("Buy"))
                    .Set("shopPreviewPanel", shop.preview);
            }
            // The tab buttons and tabs are passed in the same catalog order they were created in.
            tabs.gameObject.AddComponent<SettingsTabs>().Set("tabButtonsParent", tabButtons.gameObject).Set("tabParent", tabs.gameObject)
                .Set("tabTween", tabs.gameObject.AddComponent<ScaleTween>());

            // remove ads: an in-app purchase through the store; its objects follow the purchase state
            const string removeAdsId = "removeads";
            // The button passes the purchase id to the store listener; the two objects below are
            // switched by PurchaseSettings.
            shop.removeAds = MenuScene.AddButton(screen, "RemoveAds", "Remove ads", () => CodelessIAPStoreListener.Instance.InitiatePurchase(removeAdsId)).gameObject;
            shop.adsRemoved = MenuScene.AddText(screen, "AdsRemoved", "Ads removed, thank you!").gameObject;
            shop.adsRemoved.SetActive(false);
            var settings = Obj("PurchaseSettings", screen).AddComponent<PurchaseSettings>()
                .Set("normalObjects", new[] { shop.removeAds }).Set("adsRemovedObjects", new[] { shop.adsRemoved });
            // The purchases manager is kept to this scene rather than carried across loads.
            shop.purchases = Add<PurchasesManager>("Purchases").Set("dontDestroyOnLoad", false);
            shop.purchases.onPurchaseComplete.AddListener(shop.purchases.CompleteRemoveAdsPurchase);
            // PurchasesManager decides what removes the ads; the objects follow it while this menu is loaded
            PurchasesManager.OnAdsRemoved += settings.ToggleRemovedAds;
            // The static OnAdsRemoved would otherwise keep calling the PurchaseSettings of an
            // unloaded menu and gather one more handler per menu load; the handler drops both
            // subscriptions on the first scene unload, itself included, which is why it is
            // declared before it is assigned.
            UnityAction<Scene> unloaded = null;
            SceneManager.sceneUnloaded += unloaded = _ =>
            {
                PurchasesManager.OnAdsRemoved -= settings.ToggleRemovedAds;
                SceneManager.sceneUnloaded -= unloaded;
            };
        }

        /// <summary>The PlayerSkin components where the play scene's parts are: discs, cursors, hitsounds, note prefabs, background.</summary>
        static partial void BuildPlaySkins(PlayScene play)
        {
            AudioPeer peer = play.time.GetComponent<AudioPeer>();
            // Every skin component gets its slot, the time manager's AudioPeer and the time
            // manager.
            T Skin<T>(GameObject go, Slot slot) where T : PlayerSkin
                => go.AddComponent<T>().Set("skinSlot", slot).Set("audioPeer", peer).Set("timeManager", play.time);
            // The hold part enum is nested and not public, so it is found by reflection and its
            // value parsed from the name ("Start", "Body", "End").
            Type holdPart = typeof(PlayerHoldNoteSkin).GetNestedType("HoldNotePart", BindingFlags.NonPublic);
            void HoldSkin(GameObject go, string part) => Skin<PlayerHoldNoteSkin>(go, Slot.HoldNote).Set("holdNotePart", Enum.Parse(holdPart, part));

            foreach (DiscController disc in new[] { play.leftDisc, play.rightDisc })
            {
                // The disc skin goes on the object of the controller's disc field, with its
                // reflection set to the DiscReflector found among the controller's children.
                Skin<PlayerDiscSkin>(disc.Get<Disc>("disc").gameObject, Slot.MainDisc)
                    .Set("reflection", disc.GetComponentInChildren<DiscReflector>().transform);
                // A cursor without children gets an empty Symbol child before its skin is added.
                if (disc.cursor.childCount == 0) Obj("Symbol", disc.cursor);
                Skin<PlayerSkin>(disc.cursor.gameObject, Slot.Cursor);
                Skin<PlayerHitsoundSkin>(disc.gameObject, Slot.Hitsound);

                var spawner = disc.GetComponent<NoteSpawner>();
                Skin<PlayerNoteSkin>(NoteBody(spawner, "notePrefab"), Slot.Note);
                HoldSkin(NoteBody(spawner, "holdStartPrefab"), "Start");
                // The hold body skin goes on the body prefab itself, while start and end skins go
                // on their prefab's first child.
                HoldSkin(spawner.Get<Transform>("holdBodyPrefab").gameObject, "Body");
                HoldSkin(NoteBody(spawner, "holdEndPrefab"), "End");
            }

            var pattern = Add<SpriteRenderer>("BgPattern");
            pattern.sprite = NamedSprite("Classic pattern");
            Skin<PlayerBgPatternSkin>(pattern.gameObject, Slot.BackgroundPattern);
            // The ads manager is given the health manager of the play scene.
            Add<AdsManager>("Ads").Set("healthManager", play.health);
        }

        /// <summary>The body of a note prefab (its first child), the shape that a note skin replaces.</summary>
        static GameObject NoteBody(NoteSpawner spawner, string prefabField)
        {
            // The prefab must have at least one child; a body without a ShapeRenderer gets a Disc
            // so a note skin has a shape to replace.
            GameObject body = spawner.Get<Transform>(prefabField).GetChild(0).gameObject;
            if (body.GetComponent<ShapeRenderer>() == null) body.AddComponent<Disc>();
            return body;
        }
    }
}
