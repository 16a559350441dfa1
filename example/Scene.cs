// The host's scene: what Unity would load. It creates the objects the game's scripts expect at
// start, sets their inspector fields (../shared/scene.md), registers the room placeholders under
// their Resources names, and wires the uGUI buttons to the handlers a scene would call.
using System;
using UnityEngine;
using UnityEngine.UI;
using EZCameraShake;

/// <summary>
/// Build makes the prefab arrays and asset objects first. It then hands Engine.LoadScene a callback
/// that creates the scene's objects and points their fields and button handlers at those arrays and
/// at each other.
/// </summary>
static class Scene
{
    static GameObject Make(string name, GameObject parent = null, bool active = true)
    {
        GameObject g = Prefabs.Make(name, parent);
        // Panels built with active false start hidden.
        if (!active) g.SetActive(false);
        return g;
    }

    static Text Label(string name, GameObject parent, bool active = true)
    {
        return Make(name, parent, active).AddComponent<Text>();
    }

    static GameObject Button(string name, GameObject parent, Action onClick, bool active = true)
    {
        GameObject g = Make(name, parent, active);
        g.AddComponent<Image>();
        // The listener invokes the Action captured when the button was built, so a lambda passed
        // in runs its body fresh at each press.
        g.AddComponent<Button>().onClick.AddListener(() => onClick());
        return g;
    }

    /// <summary>Builds the placeholder prefabs, then the scene, as Unity loads it.</summary>
    public static void Build()
    {
        // The collision matrix is set before any object is made.
        Prefabs.CollisionMatrix();
        // Everything from here until assetMode is set back to false is made in that mode: the
        // prefab arrays, the rooms, the font, and the village, tavern, story, spawn effect and
        // woodbreak objects.
        Engine.assetMode = true;
        GameObject[] heroes = Prefabs.Heroes();
        GameObject[] enemies = Prefabs.Enemies();
        GameObject[] weapons = Prefabs.Weapons();
        GameObject[] effects = Prefabs.EffectList();
        GameObject[] spawns = Prefabs.SpawnList();
        GameObject[] items = Prefabs.Items();
        // Boss rooms take these bosses in order, so bossroom5 holds enemywormulon and bossroom7,
        // the room with its own walls, holds enemyprophet.
        string[] bossNames = { "enemybaker", "enemyratking", "enemyschnoodle", "enemyaborspawnerboss", "enemycyclonius", "enemywormulon", "enemytom", "enemyprophet" };
        GameObject[] bossRooms = Prefabs.RoomList("boss", 8, i => bossNames[i]);
        // Special rooms 2, 6 and 12 hold a boss. The other ten are ordinary rooms whose exits come
        // from specialRooms[i].
        GameObject[] specialRooms = Prefabs.RoomList("special", 13, i => i == 2 ? "enemybaker" : (i == 6 ? "enemyratking" : (i == 12 ? "enemytreant" : null)));
        // Ten starting rooms are built without bosses; startingroom0 also gets the turning wall
        // and platform.
        GameObject[] startingRooms = Prefabs.RoomList("starting", 10, i => null);
        // This registers 50 more rooms under their own names.
        Prefabs.RegisterRooms();
        Resources.Register("Boulder Regular", new Font { name = "Boulder Regular" });
        GameObject village = Make("village");
        GameObject tavern = Make("tavern");
        GameObject[] story = new GameObject[5];
        for (int i = 0; i < story.Length; i++) story[i] = Make("story" + i);
        // Only the first and last story objects get clips, named story1 and endinganim.
        story[0].AddComponent<Animation>().AddClip(new AnimationClip(), "story1");
        story[4].AddComponent<Animation>().AddClip(new AnimationClip(), "endinganim");
        GameObject spawnEffect = Make("spawneffect");
        spawnEffect.AddComponent<ParticleSystem>();
        GameObject woodbreak = Make("woodbreak");
        for (int i = 0; i < 4; i++) Make("plank" + i, woodbreak).AddComponent<Rigidbody>();
        Engine.assetMode = false;

        // The callback captures the arrays and objects made above, so the scene's fields refer to
        // those same instances.
        Engine.LoadScene(() =>
        {
            // The camera rig: MyCamera, its quality cameras, and the main camera that shakes.
            GameObject rig = Make("MyCamera");
            MyCamera myCamera = rig.AddComponent<MyCamera>();
            GameObject mainCamera = Make("Main Camera", rig);
            mainCamera.transform.localPosition = new Vector3(0, 2, -5);
            mainCamera.tag = "MainCamera";
            mainCamera.AddComponent<Camera>();
            mainCamera.AddComponent<CameraShaker>();
            // Three quality cameras are made, each with its camera disabled. The main camera is
            // the one tagged MainCamera.
            myCamera.cameraList = new GameObject[3];
            for (int i = 0; i < 3; i++)
            {
                myCamera.cameraList[i] = Make("QualityCamera" + i, rig);
                myCamera.cameraList[i].AddComponent<Camera>().enabled = false;
            }
            myCamera.light = Make("Light");
            myCamera.light.AddComponent<Light>();
            myCamera.wallPaper = new GameObject[4];
            myCamera.fxList = new GameObject[4];
            for (int i = 0; i < 4; i++)
            {
                myCamera.wallPaper[i] = Make("wallpaper" + i, rig);
                // Wallpapers are active with their renderers off, while the stage effects start
                // inactive.
                myCamera.wallPaper[i].AddComponent<SpriteRenderer>().enabled = false;
                myCamera.fxList[i] = Make("stagefx" + i, rig, false);
            }

            // MapManager gets every prefab array as built, in its original order.
            MapManager map = Make("MapManager").AddComponent<MapManager>();
            map.charList = heroes;
            map.enemyList = enemies;
            map.weaponList = weapons;
            map.fxList = effects;
            map.spawnList = spawns;
            map.itemList = items;
            map.bossRooms = bossRooms;
            map.specialRooms = specialRooms;
            map.startingRooms = startingRooms;

            Common common = Make("Common").AddComponent<Common>();
            Purchaser purchaser = Make("Purchaser").AddComponent<Purchaser>();
            Make("PhotonMenu").AddComponent<PhotonMenu>();
            Make("LanrazoComm").AddComponent<LanrazoComm>();

            GameObject gameUIObj = Make("GameUI");
            GameUI ui = gameUIObj.AddComponent<GameUI>();
            ui.objVillage = village;
            ui.objTavern = tavern;
            ui.story = story;
            ui.skyBoxList = new[] { new Material { name = "skyboxtitle" }, new Material { name = "skyboxprophet" } };

            // The uGUI canvas.
            GameObject canvas = Make("Canvas");

            // The in-game HUD, its hurt overlay and the game's control buttons.
            GameObject hud = Make("uiState", canvas, false);
            // The HUD starts hidden. Its ui holds the level-up text, with its levelup clip, at 0
            // and the skill icon at 1.
            uiState state = hud.AddComponent<uiState>();
            state.ui = new GameObject[2];
            state.ui[0] = Make("levelUpText", hud);
            state.ui[0].AddComponent<Text>();
            state.ui[0].AddComponent<Animation>().AddClip(new AnimationClip(), "levelup");
            state.ui[1] = Make("skillIcon", hud);
            state.ui[1].AddComponent<Image>();
            ui.uiStateObj = hud;
            // coinText is a label inside the HUD, so it is hidden along with it.
            ui.coinTextObj = Label("coinText", hud).gameObject;
            ui.uiStateHurt = Make("uiStateHurt", canvas, false);
            GameObject controls = Make("common", canvas);
            // The pause button sits in the controls object named common, which is not built
            // hidden.
            ui.btnPause = Button("btnPause", controls, common.onClickPause);
            ui.JoyStick = Make("JoyStick", controls);
            ui.JoyStickBall = Make("JoyStickBall", controls);

            // Hero select: the store panel of a locked hero, the play button, the draw button.
            ui.uiSelect = Make("uiSelect", canvas, false);
            Make("arrow", ui.uiSelect);
            ui.uiSelectIAP = Make("uiSelectIAP", ui.uiSelect, false);
            // The lambda reads GameUI.mySkinID when the button is pressed, not when the scene is
            // built.
            Button("btnBuyChar", ui.uiSelectIAP, () => purchaser.BuyChar(GameUI.mySkinID));
            ui.uiSelectPrice = Label("uiSelectPrice", ui.uiSelectIAP).gameObject;
            ui.uiSelectPlay = Button("uiSelectPlay", ui.uiSelect, ui.chooseChar);
            Button("btnDraw", ui.uiSelect, ui.showDraw);
            // The play button is what the event system selects first.
            Make("EventSystem", canvas).AddComponent<UnityEngine.EventSystems.EventSystem>().firstSelectedGameObject = ui.uiSelectPlay;

            // The draw.
            GameObject drawPanel = Make("uiDraw", canvas, false);
            uiDraw draw = drawPanel.AddComponent<uiDraw>();
            draw.spawner = Make("spawner", drawPanel);
            // The draw's spawner carries the same two clip names as the spawner1 enemy.
            draw.spawner.AddComponent<Animation>().AddClip(new AnimationClip(), "spawner1hurt");
            draw.spawner.GetComponent<Animation>().AddClip(new AnimationClip(), "spawner1die");
            draw.drawButton = Button("drawButton", drawPanel, draw.spawn);
            // The draw button's label is a child named Text.
            Label("Text", draw.drawButton);
            draw.spawnEffect = spawnEffect;
            Button("btnCloseDraw", drawPanel, ui.closeDraw);
            ui.uiDraw = drawPanel;

            // The shop.
            GameObject shopPanel = Make("uiShop", canvas, false);
            uiShop shop = shopPanel.AddComponent<uiShop>();
            shop.ui = new[] { Make("coinDoubler", shopPanel), Label("shopCoins", shopPanel).gameObject };
            // The ad button starts inactive; the other two buy 500 and 1200 coins.
            ui.uiShopBtn20000 = Button("btnShopAd", shopPanel, ui.showAds, false);
            ui.uiShopBtn120000 = Button("btnBuy500", shopPanel, () => purchaser.BuyCoins(500));
            ui.uiShopBtn640000 = Button("btnBuy1200", shopPanel, () => purchaser.BuyCoins(1200));
            ui.txtCoins2 = Label("price500", shopPanel);
            ui.txtCoins3 = Label("price1200", shopPanel);
            ui.coinTextObjShop = Label("coinTextShop", shopPanel).gameObject;
            Button("btnCloseShop", shopPanel, ui.closeShop);
            ui.uiShop = shopPanel;

            // Game over, with its offers, the free gift and the daily reward.
            GameObject overPanel = Make("uiGameOver", canvas, false);
            uiGameOver over = overPanel.AddComponent<uiGameOver>();
            // There are nineteen slots, filled by index as each part is made. The loop after the
            // daily panel gives every slot still empty a placeholder named gameOverPart plus its
            // index, so no slot stays null.
            over.ui = new GameObject[19];
            over.ui[1] = Make("continuePanel", overPanel);
            // The two continue buttons call Continue, one with hearts and one with coins.
            Button("btnContinueHearts", over.ui[1], () => ui.Continue("hearts"));
            Button("btnBuyContinues", over.ui[1], purchaser.BuyContinues);
            over.ui[3] = Button("btnDailyReward", overPanel, over.onCLickDailyReward);
            over.ui[4] = Button("btnWatchAd", overPanel, ui.showAds);
            over.ui[6] = Button("btnContinueCoins", overPanel, () => ui.Continue("coins"));
            over.ui[8] = Button("btnBuyCoins", overPanel, ui.showShop);
            over.ui[10] = Label("continueText", over.ui[1]).gameObject;
            over.ui[14] = Button("btnFreeGift", overPanel, over.onCLickFreeGift);
            over.ui[18] = Label("gameOverCoins", overPanel).gameObject;

            GameObject giftPanel = Make("uiFreeGift", canvas, false);
            uiFreeGift gift = giftPanel.AddComponent<uiFreeGift>();
            // The crate button calls the gift's openCrate. woodbreak is the object with four
            // planks, each with a rigidbody, made in asset mode.
            gift.collectBtn = Button("btnOpenCrate", giftPanel, gift.openCrate);
            gift.crate = Make("crate", giftPanel);
            gift.woodbreakPrefab = woodbreak;
            gift.uiGameOverObj = overPanel;
            // The gift's common field gets the controls object named common, not the Common
            // component.
            gift.common = controls;
            gift.uiState = hud;
            gift.camera = mainCamera.GetComponent<Camera>();
            // The gift panel is also slot 13 of the game-over parts, and the daily panel is slot
            // 17.
            over.ui[13] = giftPanel;

            GameObject dailyPanel = Make("uiDailyReward", canvas, false);
            uiDailyReward daily = dailyPanel.AddComponent<uiDailyReward>();
            daily.uiCoinsText = Label("dailyCoins", dailyPanel).gameObject;
            // The daily panel's collect button calls the game-over panel's closeDailyReward, not a
            // handler of its own.
            daily.collectBtn = Button("btnCollectReward", dailyPanel, over.closeDailyReward);
            over.ui[17] = dailyPanel;
            for (int i = 0; i < over.ui.Length; i++) if (over.ui[i] == null) over.ui[i] = Make("gameOverPart" + i, overPanel);
            ui.uiGameOver = overPanel;

            // Stage clear.
            GameObject clearPanel = Make("uiStageClear", canvas, false);
            stageClear clear = clearPanel.AddComponent<stageClear>();
            clear.timeObj = Label("clearTime", clearPanel).gameObject;
            clear.killObj = Label("clearKills", clearPanel).gameObject;
            clear.coinsObj = Label("clearCoins", clearPanel).gameObject;
            clear.scoreObj = Label("clearScore", clearPanel).gameObject;
            clear.keysObj = Label("clearKeys", clearPanel).gameObject;
            clear.starsObj = new[] { Make("star1", clearPanel), Make("star2", clearPanel), Make("star3", clearPanel) };
            Button("btnDone", clearPanel, ui.onDoneClearStage);
            ui.uiStageClear = clearPanel;

            // The dialog box.
            GameObject dialog = Make("uiDialogBox", canvas, false);
            uiDialogBox box = dialog.AddComponent<uiDialogBox>();
            box.message = Label("dialogMessage", dialog);
            Button("btnDialogClose", dialog, box.close);
            ui.uiDialogBox = dialog;

            // The cross-promotion panel, shown over the title at start.
            GameObject promo = Make("uiCrossPromote", canvas);
            // Unlike the other panels, the promotion panel starts active.
            uiCrossPromote cross = promo.AddComponent<uiCrossPromote>();
            cross.button = new GameObject[2];
            // Both promotion buttons call the same click handler.
            for (int i = 0; i < 2; i++) cross.button[i] = Button("btnPromote" + i, promo, cross.click);
            // closeButton holds the Button component, not its object, and its label child reads X.
            cross.closeButton = Button("btnClosePromote", promo, cross.close).GetComponent<Button>();
            Label("Text", cross.closeButton.gameObject).text = "X";
        });
    }
}
