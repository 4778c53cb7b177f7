/*
 * Exercises the smelter, garden plot, shops, container, vending machine, woodcutting site and
 * furnace recipe window through the game's own components. Each test builds its objects inactive,
 * wires their fields, and switches them on last, so Unity runs their Awake and OnEnable with
 * everything in place. Time advances through EngineHost.Step and EngineHost.Run. Input arrives
 * either as ReInput.Host buttons and axes or as virtual actions pressed on a controller. The tests
 * assert inventory counts, glim, activity state and visibility. Every test that logs an exception
 * fails through the shared _errors list, which the constructor subscribes to EngineHost.Logged and
 * Dispose unsubscribes.
 */
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using Xunit;

// Workstations, trade and activities, run through the game's own classes as a scene joins them.
public class ActivityTests : System.IDisposable
{
    /// <summary>
    /// Collects the message of each exception the engine logs during a test, so an exception the
    /// game catches and only logs still fails the test. xUnit builds a new instance for each test,
    /// so the list starts empty every time.
    /// </summary>
    readonly List<string> _errors = new List<string>();

    /// <summary>
    /// NewRun.Start runs before the handler is attached, so the list counts only exceptions logged
    /// after it.
    /// </summary>
    public ActivityTests()
    {
        NewRun.Start();
        EngineHost.Logged += OnLogged;
    }

    /// <summary>
    /// EngineHost.Logged is reached through the type, so it is static; without this line the
    /// handler would keep this instance alive and keep adding to its list during later tests.
    /// </summary>
    public void Dispose()
    {
        EngineHost.Logged -= OnLogged;
    }

    void OnLogged(string message, LogType type)
    {
        // Only LogType.Exception is counted. Errors, asserts and warnings logged by the game do
        // not fail a test.
        if (type == LogType.Exception)
        {
            _errors.Add(message);
        }
    }

    /// <summary>
    /// relativeGlimValue is the price the shop tests pay: a glim of 5 takes 12 glim down to 7. data
    /// becomes AdditionalData, which is where the smelter, planting and cost tests put the minigame
    /// data or cost that travels with the item.
    /// </summary>
    internal static ItemData Item(string name, int glim = 1, params ScriptableObject[] data)
    {
        var item = ScriptableObject.CreateInstance<ItemData>();
        item.name = name;
        item.relativeGlimValue = glim;
        item.AdditionalData = data;
        return item;
    }

    /// <summary>
    /// The child is deactivated before the component is added, so its Awake and OnEnable wait until
    /// the caller has set its fields. The child stays off until the caller activates that child
    /// itself; activating the parent alone is not enough.
    /// </summary>
    static T Part<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.SetParent(parent.transform);
        return go.AddComponent<T>();
    }

    // A character as the game builds one: its sprite animator on a child under the root.
    static Character Person(GameObject root, params tk2dSpriteAnimationClip[] clips)
    {
        // The animator's library is the tk2dSpriteAnimation on the same Sprite child, holding only
        // the clips passed in. Character is added last, after the child hierarchy exists. On an
        // active root its Awake runs at once; on an inactive root, as in Shop, it runs at
        // activation.
        var sprite = new GameObject("Sprite", typeof(tk2dSprite), typeof(tk2dSpriteAnimation), typeof(tk2dSpriteAnimator));
        sprite.GetComponent<tk2dSpriteAnimation>().clips = clips;
        sprite.GetComponent<tk2dSpriteAnimator>().Library = sprite.GetComponent<tk2dSpriteAnimation>();
        sprite.transform.SetParent(root.transform);
        // Everlight is a sprite-only grandchild under Sprite, not a direct child of the root.
        new GameObject("Everlight", typeof(tk2dSprite)).transform.SetParent(sprite.transform);
        return root.AddComponent<Character>();
    }

    static BaseProgressIndicator Indicator(GameObject parent, string name)
    {
        // An AnimatedProgressIndicator is given its own sprite, library and animator. _animator
        // and its Library are set while the object is still inactive, and the object is switched
        // on only once all three exist.
        var indicator = Part<AnimatedProgressIndicator>(parent, name);
        var library = indicator.gameObject.AddComponent<tk2dSpriteAnimation>();
        // One clip with two default frames, so the animator has a clip and frames to play.
        library.clips = new[] { new tk2dSpriteAnimationClip { frames = new tk2dSpriteAnimationFrame[2] } };
        indicator.gameObject.AddComponent<tk2dSprite>();
        indicator._animator = indicator.gameObject.AddComponent<tk2dSpriteAnimator>();
        indicator._animator.Library = library;
        indicator.gameObject.SetActive(true);
        return indicator;
    }

    [Fact]
    public void SmelterMeltsTheOreWithItsCoalIntoIngots()
    {
        NewRun.StartGame();
        EngineHost.Step();
        ItemData ingot = Item("Ingot");
        var melt = ScriptableObject.CreateInstance<SmelterMinigameData>();
        melt.ingotForged = ingot;
        // The asserts below expect 3 coal and 2 ore to end as 2 ingots with 1 coal left, after the
        // melt has run more than 0.5 s but no more than 1.2 s in total.
        melt.coalConsumed = 2;
        melt.forgingHeatRange = new ValueRange(0f, 0.5f);
        melt.meltingRate = 1f;
        melt.bellowsHeatGainRate = 1f;
        melt.timeBeforeMeltdown = 0f;
        ItemData ore = Item("Ore", 1, melt);
        ItemData coal = Item("Coal");

        // Built inactive on the INTERACTABLE layer with a trigger collider and InputInteraction,
        // at Stella's spot, so that her INTERACT press in the bellows loop reaches it.
        var smelter = new GameObject("Smelter") { layer = (int)LayerType.INTERACTABLE };
        smelter.SetActive(false);
        smelter.transform.position = new Vector3(0f, 2f, 0f); // where Stella stands on the floor
        smelter.AddComponent<BoxCollider2D>().isTrigger = true;
        smelter.AddComponent<InputInteraction>();
        var transformer = smelter.AddComponent<SmelterTransformer>();
        // The whole Components set is assigned to _components before the smelter is activated, so
        // the transformer's start sees every part.
        var parts = new SmelterTransformer.Components
        {
            oreContainer = Part<Inventory>(smelter, "Ore"),
            coalContainer = Part<Inventory>(smelter, "Coal"),
            outputInventory = Part<Inventory>(smelter, "Output"),
            smelterMinigame = smelter.AddComponent<SmelterMinigame>(),
            loadOreSequence = Part<PlaySequence>(smelter, "LoadOre"),
            depositIngotSequence = Part<PlaySequence>(smelter, "DepositIngot"),
            heatLowerBoundIndicator = Indicator(smelter, "Low"),
            heatUpperBoundIndicator = Indicator(smelter, "High"),
            progressIndicator = Indicator(smelter, "Progress"),
        };
        // Part leaves these children inactive, so the three inventories are switched on here. The
        // two sequences stay inactive, and the test switches LoadOre off again before each later
        // load.
        parts.oreContainer.gameObject.SetActive(true);
        parts.coalContainer.gameObject.SetActive(true);
        parts.outputInventory.gameObject.SetActive(true);
        // The bellows pump on ACTION_ACCEPT, the second button pressed in the input loop below.
        parts.smelterMinigame._parameters.pumpInput = Characters.Press(InputType.ACTION_ACCEPT);
        parts.smelterMinigame.ventingLossRate = 1f;
        transformer._components = parts;
        smelter.SetActive(true);
        EngineHost.Step();

        // Coal goes in before ore. The assert on the next lines expects a melt to be running as
        // soon as the ore arrives.
        parts.coalContainer.AddItem(coal, 3);
        parts.oreContainer.AddItem(ore, 2);
        Assert.True(transformer.activeTransformation.running);
        EngineHost.Run(0.5f);
        Assert.Equal(0, parts.outputInventory.GetItemCount(ingot));
        EngineHost.Run(0.7f);

        // When a melt finishes, activeTransformation is null, not a stopped transformation.
        Assert.Null(transformer.activeTransformation);
        Assert.Equal(2, parts.outputInventory.GetItemCount(ingot));
        Assert.True(parts.oreContainer.IsEmpty());
        Assert.Equal(1, parts.coalContainer.GetItemCount(coal));

        // Ore taken out while it melts cancels that melt; ore put back in melts anew (its load sequence hides once played).
        parts.coalContainer.AddItem(coal, 2);
        parts.loadOreSequence.gameObject.SetActive(false);
        parts.oreContainer.AddItem(ore, 2);
        // Both ore are removed at once while the melt runs, so that melt has nothing left to melt.
        parts.oreContainer.RemoveItem(ore, 2);
        parts.loadOreSequence.gameObject.SetActive(false);
        parts.oreContainer.AddItem(ore, 2);
        Assert.True(transformer.activeTransformation.running);

        // Stella pumps the bellows past the melt's heat and holds it there until it melts down; ore taken out meanwhile
        // leaves the smelter empty once the meltdown has lost the progress.
        foreach (InputType input in new[] { InputType.INTERACT, InputType.ACTION_ACCEPT })
        {
            // Each button is held for two steps and released for two, so the game reads a press
            // and then a release. INTERACT at the smelter comes first; ACTION_ACCEPT, the pump
            // input, comes second.
            ReInput.Host.SetButton(0, (int)input, true);
            EngineHost.Step(2);
            ReInput.Host.SetButton(0, (int)input, false);
            EngineHost.Step(2);
        }
        // The asserts expect a meltdown 0.3 s after pumping. The ore is pulled during the
        // meltdown, and 1.5 s later the meltdown has ended with no transformation left.
        EngineHost.Run(0.3f);
        Assert.True(transformer.meltingDown);
        parts.oreContainer.RemoveItem(ore, 2);
        EngineHost.Run(1.5f);
        Assert.False(transformer.meltingDown);
        Assert.Null(transformer.activeTransformation);

        // Ore taken out while its load sequence still plays leaves nothing to melt once the sequence ends.
        var loading = Part<SequenceDelay>(parts.loadOreSequence.gameObject, "Loading");
        loading._sequenceDelay = 0.2f;
        loading._timeMode = TimeMode.GAME_TIME;
        parts.loadOreSequence._phases.Add(new PlaySequence.SequencePhase { _sequenceObjects = { loading } });
        // LoadOre is switched off before this load, as before the earlier ones.
        parts.loadOreSequence.gameObject.SetActive(false);
        parts.oreContainer.AddItem(ore, 2);
        parts.oreContainer.RemoveItem(ore, 2);
        EngineHost.Run(0.5f);
        Assert.Null(transformer.activeTransformation);
        Assert.Empty(_errors);
    }

    // A garden plot as a level holds it, still inactive, where Stella stands: its soil, the trade that plants in it, its
    // grower, and the responses that water and pull the plant.
    internal static PlantingMinigameGrower GardenPlot()
    {
        // The plot stays inactive when it is returned, so the caller can set its grow lists before
        // switching it on.
        var plot = new GameObject("GardenPlot");
        plot.SetActive(false);
        plot.transform.position = new Vector3(0.5f, 2f, 0f);
        var grower = plot.AddComponent<PlantingMinigameGrower>();
        // This one PlantingSeedContainer is both the grower's target and the soil trade's
        // inventory, so a seed traded into the soil lands where the grower reads it.
        grower._targetInventory = plot.AddComponent<PlantingSeedContainer>();
        var soil = new GameObject("Soil") { layer = (int)LayerType.INTERACTABLE };
        // Parenting with worldPositionStays false keeps a zero local position, so the soil sits at
        // the plot's (0.5, 2), where Stella's INTERACT finds it.
        soil.transform.SetParent(plot.transform, false);
        soil.AddComponent<BoxCollider2D>().isTrigger = true;
        soil.AddComponent<DirectTradeHandler>();
        var trade = soil.AddComponent<InventoryTradeInteractionResponse>();
        trade._inventory = grower._targetInventory;
        grower._plantingTradeResponse = trade;
        soil.AddComponent<InputInteraction>();
        // Water and Pull are created active and then parented under the still inactive plot, so
        // they go off with it and come on when it is activated.
        grower._wateringResponse = new GameObject("Water").AddComponent<WaterPlantInteractionResponse>();
        grower._wateringResponse._plantMinigameGrower = grower;
        grower._wateringResponse.transform.SetParent(plot.transform, false);
        grower._pullPlantResponse = new GameObject("Pull");
        grower._pullPlantResponse.transform.SetParent(plot.transform, false);
        // One SpriteRenderer serves as the card, background and foreground renderer, and it is
        // also the only entry in the progress renderer list.
        grower._plantCardRenderer = grower.backgroundProgressSpriteRenderer = grower.foregroundProgressSpriteRenderer = plot.AddComponent<SpriteRenderer>();
        grower._progressSpriteRenderers = new List<SpriteRenderer> { grower._plantCardRenderer };
        return grower;
    }

    // A garden plot whose grower shows a sprout while the seed grows and the plant once grown. Stella plants her seed
    // through her trade window: INTERACT at the plot, the seed moved into the soil, the trade committed.
    [Fact]
    public void SeedPlantedInAGardenPlotGrowsIntoItsPlant()
    {
        NewRun.StartGame();
        var planting = ScriptableObject.CreateInstance<PlantingMinigameData>();
        planting.growsInto = Item("Carrot");
        // With growTime 2 s, the 4 s run after planting is long enough for the asserts to expect
        // the grown carrot.
        planting.growTime = 2f;
        planting.progressSprites = new List<Sprite> { null, null };
        ItemData seed = Item("CarrotSeed", 1, planting);
        PlantingMinigameGrower grower = GardenPlot();
        GameObject sprout = new GameObject("Sprout"), carrot = new GameObject("Carrot");
        grower._enabledWhenGrowing = new List<GameObject> { sprout };
        grower._enabledWhenFullyGrown = new List<GameObject> { carrot };
        grower.gameObject.SetActive(true);
        EngineHost.Run(0.3f);
        // Before any seed is planted, neither the sprout nor the carrot is shown.
        Assert.False(sprout.activeSelf || carrot.activeSelf);

        GameUtil.MainInventory.AddItem(seed, 1);
        foreach (InputType input in new[] { InputType.INTERACT, InputType.ACTION_ACCEPT, InputType.UI_COMMIT_TRADE })
        {
            ReInput.Host.SetButton(0, (int)input, true);
            EngineHost.Step(2);
            ReInput.Host.SetButton(0, (int)input, false);
            EngineHost.Run(0.3f);
        }
        // The seed has left Stella's main inventory, and the sprout is on while the carrot is off.
        Assert.Equal(0, GameUtil.MainInventory.GetItemCount(seed));
        Assert.True(sprout.activeSelf && !carrot.activeSelf);
        EngineHost.Run(4f);

        Assert.True(carrot.activeSelf && !sprout.activeSelf);

        // Watered twice in a row, each watering ends with its animation.
        var water = new tk2dSpriteAnimationClip { name = "Water", wrapMode = tk2dSpriteAnimationClip.WrapMode.Once, fps = 10f };
        water.frames = new[] { new tk2dSpriteAnimationFrame(), new tk2dSpriteAnimationFrame() };
        // The response plays the clip named here, and the waterer's library holds only that clip.
        grower._wateringResponse._wateringAnimationName = water.name;
        Character waterer = Person(new GameObject("Waterer"), water);
        // The second pass checks that the response starts again after the first watering has
        // ended.
        for (int i = 0; i < 2; i++)
        {
            grower._wateringResponse.InteractStart(waterer, null);
            EngineHost.Run(0.5f);
            Assert.False(grower._wateringResponse.running);
        }
        Assert.Empty(_errors);
    }

    /// <summary>
    /// The layout group is a separate RectTransform object, not a child of the selector. The
    /// selector is activated only after its layout group, template and defaultSelect are set. The
    /// template, a Part, stays inactive.
    /// </summary>
    static S Selector<S, T>(GameObject parent, string name, SelectableObjectPiece<T> template) where S : LayoutGroupObjectSelectorPiece<T>
    {
        var selector = Part<S>(parent, name);
        selector._layoutGroup = new GameObject(name + "Layout", typeof(RectTransform)).GetComponent<RectTransform>();
        // The slot prefab's rect transform, as the editor serializes it.
        typeof(UIPiece).GetField("_cachedRectTransform", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .SetValue(template, template.transform);
        selector._selectableTemplate = template;
        // The shop and vending tests press ACTION_ACCEPT without moving a selection first, so a
        // slot has to be selected on its own.
        selector.defaultSelect = true;
        selector.gameObject.SetActive(true);
        return selector;
    }

    static LayoutGroupItemStackSelectorPiece ItemSelector(GameObject parent, string name)
    {
        // The slot is the template for each stack shown; its Image is the display image.
        var slot = Part<ItemStackSelectablePiece>(parent, name + "Slot");
        slot.displayImage = slot.gameObject.AddComponent<UnityEngine.UI.Image>();
        return Selector<LayoutGroupItemStackSelectorPiece, ItemStack>(parent, name, slot);
    }

    // A shop: its inventory traded through a purchase handler, and a buyer whose buy/sell window is the
    // game's trade window, pressed through the buyer's controller.
    static (InventoryTradeInteractionResponse shop, Character buyer) Shop(string name, ItemData ware, int stock)
    {
        var buyer = new GameObject(name + "Buyer");
        buyer.SetActive(false);
        buyer.AddComponent<Inventory>();
        var controller = buyer.AddComponent<BaseController>();
        // Virtual input lets PressOnce press actions on this controller directly instead of
        // through ReInput.Host.
        controller.useVirtualInput = true;
        var window = Part<SimplePlayerTradeUI>(buyer, "BuySell");
        window._promptController = Part<InputPromptControllerPiece>(window.gameObject, "Prompts");
        window._controls = new SimplePlayerTradeUI.Controls
        {
            back = Characters.Press(InputType.ACTION_CANCEL),
            moveItem = Characters.Press(InputType.ACTION_ACCEPT),
            commitTrade = Characters.Press(InputType.UI_COMMIT_TRADE),
        };
        window._components = new SimplePlayerTradeUI.Components
        {
            itemStackSelector = ItemSelector(window.gameObject, "Wares"),
            tradeTargetItemStackSelector = ItemSelector(window.gameObject, "Basket"),
            windowTitle = Part<TMPro.TextMeshProUGUI>(window.gameObject, "Title"),
            originalCategoryDisplay = new GameObject("Category"),
            overrideCategoryDisplay = new GameObject("CategoryOverride"),
        };
        Character character = Person(buyer);
        // The tests later read this window's visible flag to see whether the buy/sell window
        // closed.
        character._buySellDisplay = window;
        buyer.SetActive(true);

        var shop = new GameObject(name);
        shop.SetActive(false);
        var stall = shop.AddComponent<Inventory>();
        // The stall is filled while the shop is inactive, so the stock of 3 is in place before any
        // sale. The tests expect 2 after one sale and 3 after a refused one.
        stall._startingItems.Add(new ItemStack(ware, stock));
        // The purchase handler is set to the BuySell UI type, the kind of window set as the
        // buyer's _buySellDisplay.
        shop.AddComponent<PurchaseTradeHandler>()._uiType = TradeHandler.UIType.BuySell;
        var response = shop.AddComponent<InventoryTradeInteractionResponse>();
        response._inventory = stall;
        shop.SetActive(true);
        return (response, character);
    }

    /// <summary>
    /// Presses one virtual action and advances a single step, so each call gives one press for a
    /// character whose controller uses virtual input.
    /// </summary>
    static void PressOnce(Character character, InputType input)
    {
        character._controller.PressVirtualAction(input);
        EngineHost.Step();
    }

    [Fact]
    public void ShopSellsAWareIntoTheBuyersInventoryForItsGlim()
    {
        NewRun.StartGame();
        EngineHost.Step();
        ItemData lamp = Item("Lamp", 5);
        var (shop, buyer) = Shop("Shop", lamp, 3);
        // SetCurrencyNoEvents sets 12 glim. The lamp costs 5, so one purchase leaves the 7
        // asserted below.
        GameUtil.CurrencyManager.SetCurrencyNoEvents(12);

        // InteractStart is called directly with no interaction, and the 0.3 s run lets the window
        // open before ACTION_ACCEPT.
        shop.InteractStart(buyer, null);
        EngineHost.Run(0.3f);
        PressOnce(buyer, InputType.ACTION_ACCEPT);

        Assert.Equal(1, buyer._inventory.GetItemCount(lamp));
        Assert.Equal(2, shop._inventory.GetItemCount(lamp));
        Assert.Equal(7, GameUtil.CurrencyManager.currency);

        // ACTION_CANCEL both hides the window and ends the shop's response.
        PressOnce(buyer, InputType.ACTION_CANCEL);
        Assert.False(buyer._buySellDisplay.visible);
        Assert.False(shop.running);
        Assert.Empty(_errors);
    }

    [Fact]
    public void ShopRefusesAWareTheBuyerCanNoLongerAfford()
    {
        NewRun.StartGame();
        EngineHost.Step();
        ItemData lamp = Item("Lamp", 5);
        var (shop, buyer) = Shop("PoorShop", lamp, 3);
        GameUtil.CurrencyManager.SetCurrencyNoEvents(12);
        shop.InteractStart(buyer, null);
        EngineHost.Run(0.3f);

        // Glim spent elsewhere while the window is open: the window still offers the lamp.
        GameUtil.CurrencyManager.SetCurrencyNoEvents(4);
        PressOnce(buyer, InputType.ACTION_ACCEPT);

        Assert.Equal(0, buyer._inventory.GetItemCount(lamp));
        Assert.Equal(3, shop._inventory.GetItemCount(lamp));
        Assert.Equal(4, GameUtil.CurrencyManager.currency);
        Assert.Empty(_errors);
    }

    // A sale of 2 glim off (its multiplier left as the inspector shows a new sale) makes the lamp cost 3, not nothing.
    [Fact]
    public void ShopSaleTakesItsReductionOffThePrice()
    {
        NewRun.StartGame();
        EngineHost.Step();
        ItemData lamp = Item("Lamp", 5);
        var (shop, buyer) = Shop("SaleShop", lamp, 3);
        var sale = new GameObject("Sale");
        sale.SetActive(false);
        // The handler is set while the sale's object is inactive; activating it afterwards is what
        // makes the sale apply.
        var applySale = sale.AddComponent<ApplySaleWhileEnabled>();
        applySale.purchaseTradeHandler = shop.GetComponent<PurchaseTradeHandler>();
        // A flat reduction of 2 on a price of 5 gives 3, so 12 glim becomes the 9 asserted below.
        applySale.sale.flatReduction = 2;
        sale.SetActive(true);
        GameUtil.CurrencyManager.SetCurrencyNoEvents(12);

        shop.InteractStart(buyer, null);
        EngineHost.Run(0.3f);
        PressOnce(buyer, InputType.ACTION_ACCEPT);

        Assert.Equal(1, buyer._inventory.GetItemCount(lamp));
        Assert.Equal(9, GameUtil.CurrencyManager.currency);
        Assert.Empty(_errors);
    }

    [Fact]
    public void ContainerStacksNoMoreThanItsMaxStackSize()
    {
        NewRun.StartGame();
        EngineHost.Step();
        ItemData coal = Item("Coal");
        var hopper = new GameObject("Hopper");
        hopper.SetActive(false);
        var container = hopper.AddComponent<Container>();
        // The asserts show the cap: 3 then 4 are both accepted though they total 7, and the count
        // stops at 5. Once the stack is full, a further add of 1 returns false.
        container._maxStackSize = 5;
        hopper.SetActive(true);

        Assert.True(container.AddItem(coal, 3));
        Assert.True(container.AddItem(coal, 4));
        Assert.Equal(5, container.GetItemCount(coal));
        Assert.False(container.AddItem(coal, 1));
        Assert.Equal(5, container.GetItemCount(coal));
    }

    [Fact]
    public void VendingMachineSellsItsItemOnlyWhileTheItemsQuestIsActive()
    {
        NewRun.StartGame();
        EngineHost.Step();
        ItemData scrap = Item("Scrap");
        var cost = ScriptableObject.CreateInstance<ComponentCost>();
        // The upgrade costs 2 scrap, carried on the item as AdditionalData. The 5 scrap given to
        // Stella leave 3 after one purchase.
        cost._itemRequirements.Add(new ItemStack(scrap, 2));
        ItemData upgrade = Item("Upgrade", 1, cost);
        // The quest starts in its default status, which is not ACTIVE, so the first press below
        // buys nothing.
        var quest = ScriptableObject.CreateInstance<ItemBoughtQuest>();
        GameUtil.MainInventory.AddItem(scrap, 5);

        var machine = new GameObject("VendingMachine");
        machine.SetActive(false);
        var slot = Part<VendingMachineItemStackSelectablePiece>(machine, "Slot");
        slot.displayImage = Part<UnityEngine.UI.Image>(slot.gameObject, "Image");
        slot.undiscoveredDisplayImage = Part<UnityEngine.UI.Image>(slot.gameObject, "Undiscovered");
        slot.soldOutDisplayImage = Part<UnityEngine.UI.Image>(slot.gameObject, "SoldOutImage");
        slot.soldOutIndicator = new GameObject("SoldOut");
        var display = machine.AddComponent<VendingMachineDisplay>();
        display._itemSelector = Selector<LayoutGroupObjectSelectorPiece<VendingMachineItemStack>, VendingMachineItemStack>(machine, "Items", slot);
        display._items.Add(new VendingMachineItemStack { itemStack = new ItemStack(upgrade, 1), quest = quest });
        var controller = new GameObject("Controller").AddComponent<BaseController>();
        controller.useVirtualInput = true;
        // Show and Focus open the machine directly for the virtual-input controller, without an
        // interaction.
        display.Show();
        display.Focus(controller);
        EngineHost.Step();

        // One ACTION_ACCEPT on the focused machine, followed by one step.
        void Buy()
        {
            controller.PressVirtualAction(InputType.ACTION_ACCEPT);
            EngineHost.Step();
        }

        Buy();
        Assert.Equal(0, GameUtil.MainInventory.GetItemCount(upgrade));

        // Once the quest is ACTIVE, the same press buys: 1 upgrade, scrap from 5 to 3, and the
        // quest becomes COMPLETE.
        quest.questStatus = QuestStatus.ACTIVE;
        Buy();
        Assert.Equal(1, GameUtil.MainInventory.GetItemCount(upgrade));
        Assert.Equal(3, GameUtil.MainInventory.GetItemCount(scrap));
        Assert.Equal(QuestStatus.COMPLETE, quest.questStatus);

        // With the quest now COMPLETE, a third press leaves both counts unchanged.
        Buy();
        Assert.Equal(1, GameUtil.MainInventory.GetItemCount(upgrade));
        Assert.Equal(3, GameUtil.MainInventory.GetItemCount(scrap));
        Assert.Empty(_errors);
    }

    [Fact]
    public void SawingActivityHoldsACancelWhileLockedAndEndsOnceUnlocked()
    {
        NewRun.StartGame();
        EngineHost.Step();
        // Saw_Exit runs two frames at 10 fps, about 0.2 s, so each 0.5 s run below outlasts it.
        var exit = new tk2dSpriteAnimationClip { name = "Saw_Exit", wrapMode = tk2dSpriteAnimationClip.WrapMode.Once, fps = 10f };
        exit.frames = new[] { new tk2dSpriteAnimationFrame(), new tk2dSpriteAnimationFrame() };
        Character player = Person(new GameObject("SawPlayer"), exit);
        player._characterType = CharacterType.Player;
        Character cat = Person(new GameObject("SawCat"), exit);
        cat._characterType = CharacterType.AdditionalPlayer;

        var site = new GameObject("Woodcutting");
        site.SetActive(false);
        var saw = site.AddComponent<WoodcuttingMinigame>();
        // The cancel plays the Saw_Exit clip, the only clip both characters hold.
        saw._cancelAnimation = exit.name;
        saw.rewards = new List<WoodcuttingMinigame.RewardGroup> { new WoodcuttingMinigame.RewardGroup { itemCreator = Item("Log") } };
        saw._stateMachineAnimator = site.AddComponent<Animator>();
        saw._tree = Part<WoodcuttingTree>(site, "Tree");
        saw._tree._audioManager = saw._tree.gameObject.AddComponent<AudioManager>();
        // Program.LinkAssets is given the tree's AudioManager before the tree is switched on.
        Program.LinkAssets(saw._tree._audioManager);
        saw._tree.gameObject.SetActive(true);
        saw.toggleEmergencyLerp = new GameObject("EmergencyLerp");
        saw._screenShake = Part<ScreenShake>(site, "Shake");
        saw._sawDustParticles = site.AddComponent<ParticleSystem>();
        var playerSide = Part<MulticharacterActivityInteractionResponse>(site, "PlayerSide");
        var catSide = Part<MulticharacterActivityInteractionResponse>(site, "CatSide");
        // Both sides share one activity, so the player joining one side and the cat joining the
        // other make it Running.
        playerSide._multicharacterActivity = catSide._multicharacterActivity = saw;
        playerSide.gameObject.SetActive(true);
        catSide.gameObject.SetActive(true);
        site.SetActive(true);
        EngineHost.Step();

        playerSide.InteractStart(player, null);
        catSide.InteractStart(cat, null);
        Assert.Equal(BaseMulticharacterActivity.ActivityState.Running, saw.state);

        // While the activity is locked, the player's cancel is held: after 0.5 s the activity and
        // her side are still running.
        saw.locked = true;
        playerSide.InteractCancel();
        EngineHost.Run(0.5f);
        Assert.Equal(BaseMulticharacterActivity.ActivityState.Running, saw.state);
        Assert.True(playerSide.running);

        // Unlocking alone lets the held cancel finish, with no second InteractCancel. The activity
        // ends, and the player has left both her side and its interacting characters.
        saw.locked = false;
        EngineHost.Run(0.5f);
        Assert.Equal(BaseMulticharacterActivity.ActivityState.Ended, saw.state);
        Assert.False(playerSide.running);
        Assert.DoesNotContain(player, saw.interactingCharacters);

        // A site without an emergency lerp: a cancel still plays the exit and ends the activity.
        saw.toggleEmergencyLerp = null;
        playerSide.InteractStart(player, null);
        catSide.InteractStart(cat, null);
        playerSide.InteractCancel();
        EngineHost.Run(0.5f);
        Assert.Equal(BaseMulticharacterActivity.ActivityState.Ended, saw.state);
        Assert.Empty(_errors);
    }

    // A woodcutting site as a level holds it: the saw's state machine (the co-op mode chosen, the cat held at Stella's
    // "Cat" attach point, the sawing), the tree, Stella's side (INTERACT) and the cat's side, whose co-op target the
    // site shows while Stella is at hers. Stella saws with HORIZONTAL, the follower cat pulling against her.
    [Fact]
    public void StellaJoinsAWoodcuttingSiteTheFollowerCatJoinsTheOtherSideAndTheirSawFellsTheTree()
    {
        NewRun.StartGame();
        var site = new GameObject("Woodcutting");
        site.SetActive(false);
        var saw = site.AddComponent<WoodcuttingMinigame>();
        // The empty _AIPushPullCurve and these sawing values set the pace of the five HORIZONTAL
        // strokes below.
        saw._sawSpeed = 4f;
        saw._strokeZone = 0.5f;
        saw._catAttachPoint = "Cat";
        saw._AIPushPullCurve = new AnimationCurve();
        saw.rewards = new List<WoodcuttingMinigame.RewardGroup> { new WoodcuttingMinigame.RewardGroup { itemCreator = Item("Log") } };
        saw.toggleEmergencyLerp = new GameObject("EmergencyLerp");
        saw._screenShake = Part<ScreenShake>(site, "Shake");
        saw._sawDustParticles = site.AddComponent<ParticleSystem>();
        saw._tree = Part<WoodcuttingTree>(site, "Tree");
        // The tree needs 4 strokes. The loop below alternates +1 and −1 for five 0.5 s runs, one
        // more than the tree needs.
        saw._tree._strokesToCut = 4;
        saw._tree._audioManager = saw._tree.gameObject.AddComponent<AudioManager>();
        Program.LinkAssets(saw._tree._audioManager);
        saw._tree.gameObject.SetActive(true);
        // Decide moves to ClipCat on the Coop trigger, and ClipCat moves to Sawing on Clipped.
        // These match the trigger names set on the two states above.
        var machine = new RuntimeAnimatorController();
        var decide = ScriptableObject.CreateInstance<DecideWoodcuttingGamemodeState>();
        decide._coopModeTriggerName = "Coop";
        var clip = ScriptableObject.CreateInstance<ClipCatState>();
        clip._clip = true;
        clip._exitTrigger = "Clipped";
        var sawing = ScriptableObject.CreateInstance<SawingCoopState>();
        sawing._maxSawWidth = 2f;
        machine.AddState("Decide", 1f, decide);
        machine.AddState("ClipCat", 1f, clip);
        machine.AddState("Sawing", 1f, sawing);
        machine.AddTransition("Decide", "ClipCat", "Coop");
        machine.AddTransition("ClipCat", "Sawing", "Clipped");
        saw._stateMachineAnimator = site.AddComponent<Animator>();
        saw._stateMachineAnimator.runtimeAnimatorController = machine;
        site.AddComponent<StateMachineExtension>();
        // Each side is an INTERACTABLE trigger at y 2, the floor height where Stella stands: hers
        // at x 0.5, the cat's at 3.5.
        MulticharacterActivityInteractionResponse Side(string name, float x)
        {
            var side = Part<MulticharacterActivityInteractionResponse>(site, name);
            side.gameObject.layer = (int)LayerType.INTERACTABLE;
            side.transform.position = new Vector3(x, 2f, 0f);
            side.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
            side._multicharacterActivity = saw;
            side.gameObject.SetActive(true);
            return side;
        }
        var stellaSide = Side("StellaSide", 0.5f);
        stellaSide.gameObject.AddComponent<InputInteraction>();
        var catSide = Side("CatSide", 3.5f);
        // The cat's side uses a plain Interaction that excludes Player characters, so Stella's
        // INTERACT can only start her own side.
        var catInteraction = catSide.gameObject.AddComponent<Interaction>();
        catInteraction._excludeCharacterType.Add(CharacterType.Player);
        var coopTarget = Part<WorldAgendaTarget>(catSide.gameObject, "CoopTarget");
        coopTarget.transform.position = catSide.transform.position;
        coopTarget.agendaTarget = AgendaTarget.JOIN_COOPACTIVITY;
        coopTarget._interactWith = catInteraction;
        // The co-op target is enabled only while a Player is active at Stella's side. The loop
        // below checks it after each press.
        var toggles = stellaSide.gameObject.AddComponent<InteractionResponseCharacterTypeToggles>();
        toggles._interactionResponse = stellaSide;
        toggles._toggles.Add(new InteractionResponseCharacterTypeToggles.ToggleSet { characterType = CharacterType.Player, enabledWhileActive = new List<GameObject> { coopTarget.gameObject } });
        site.SetActive(true);
        // The follower cat settles for 1 s; the assert expects it between x −2 and 0, left of
        // Stella's side.
        EngineHost.Run(1f);
        Character stella = GameUtil.PlayerCharacter, cat = GameUtil.CatCharacter;
        Assert.InRange(cat.transform.position.x, -2f, 0f);

        // Stella joins, cancels before the cat arrives (her side's co-op target goes off) and joins again at once.
        foreach (InputType input in new[] { InputType.INTERACT, InputType.ACTION_CANCEL, InputType.INTERACT })
        {
            ReInput.Host.SetButton(0, (int)input, true);
            EngineHost.Step(2);
            ReInput.Host.SetButton(0, (int)input, false);
            EngineHost.Run(0.3f);
            // After each INTERACT the co-op target is on, and after ACTION_CANCEL it is off.
            Assert.Equal(input == InputType.INTERACT, coopTarget.gameObject.activeInHierarchy);
        }
        // The 5 s give the cat time to reach the co-op target and the state machine time to reach
        // Sawing. Stella ends as the main character, with the cat held at her Cat attach point.
        EngineHost.Run(5f);
        Assert.Equal(BaseMulticharacterActivity.ActivityState.Running, saw.state);
        Assert.Same(stella, saw.mainCharacter);
        Assert.Same(cat, saw.otherCharacter);
        Assert.Equal(stella._attachPoints["Cat"].position, cat.transform.position);

        for (int stroke = 0; stroke < 5; stroke++)
        {
            // Even strokes push right and odd strokes pull left. Holding each for 0.5 s makes five
            // strokes against the tree's 4.
            ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, stroke % 2 == 0 ? 1f : -1f);
            EngineHost.Run(0.5f);
        }
        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 0f);
        Assert.False(saw._tree.intact);
        Assert.Empty(_errors);
    }

    /// <summary>
    /// Unlike Part, the child gets a RectTransform, keeps its parent's layout space, and stays
    /// active.
    /// </summary>
    static T UI<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }

    // A furnace's recipe window as its prefab holds it, hidden by its own Awake: its prompts and a one-row grid of recipe
    // pieces, each showing the items it takes and the one it gives.
    static WorkstationTransformationChoiceDisplay RecipeWindow(GameObject furnace)
    {
        var window = UI<WorkstationTransformationChoiceDisplay>(furnace, "RecipeWindow");
        window._controls = new WorkstationTransformationChoiceDisplay.Controls { confirm = Characters.Press(InputType.ACTION_ACCEPT), back = Characters.Press(InputType.ACTION_CANCEL) };
        window._promptController = UI<InputPromptControllerPiece>(window.gameObject, "Prompts");
        // The piece, requirement and reward templates come from EngineHost.CreatePrefab, not from
        // objects placed under the window.
        var piece = EngineHost.CreatePrefab("RecipePiece").AddComponent<SelectableWorkstationTransformationPiece>();
        piece._bundleTitle = UI<TMPro.TextMeshProUGUI>(piece.gameObject, "Title");
        piece._itemsToCollectHolder = UI<RectTransform>(piece.gameObject, "Takes");
        piece._rewardsHolder = UI<RectTransform>(piece.gameObject, "Gives");
        piece._itemRequirementTemplate = EngineHost.CreatePrefab("Requirement").AddComponent<RequirementDisplayComponent>();
        piece._itemRequirementTemplate._quantity = UI<TMPro.TextMeshProUGUI>(piece._itemRequirementTemplate.gameObject, "Quantity");
        piece._itemRequirementTemplate._name = UI<TMPro.TextMeshProUGUI>(piece._itemRequirementTemplate.gameObject, "Name");
        piece._itemRequirementTemplate._icon = piece._itemRequirementTemplate.gameObject.AddComponent<UnityEngine.UI.Image>();
        piece._rewardItemTemplate = EngineHost.CreatePrefab("Reward").AddComponent<ItemStackSelectablePiece>();
        piece._rewardItemTemplate.displayImage = piece._rewardItemTemplate.gameObject.AddComponent<UnityEngine.UI.Image>();
        var grid = UI<GridWorkstationRecipePiece>(window.gameObject, "Recipes");
        grid._selectorSettings = new GridObjectSelectorSettings { selectableTemplate = piece };
        // A horizontal orientation with orientationConstraint 1 makes the single row. The grid's
        // own RectTransform is its viewport, and Content holds the pieces.
        grid._gridSettings = new GridSelectorUtility.GridSettings { viewport = (RectTransform)grid.transform, content = UI<RectTransform>(grid.gameObject, "Content"), orientation = GridSelectorUtility.Orientation.Horizontal, orientationConstraint = 1 };
        // Characters.Validate runs on the piece and the grid before the grid is handed to the
        // window.
        Characters.Validate(piece);
        Characters.Validate(grid);
        window._transformationSelector = grid;
        return window;
    }

    // A furnace as a level holds it: its INTERACTABLE trigger and InputInteraction answered by the furnace response, whose
    // recipe window lists its recipe table and which puts the chosen recipe's items into the container that the anvil's
    // minigame forges from. INTERACT opens the window with the first recipe selected; ACTION_ACCEPT puts Stella's ore in.
    [Fact]
    public void FurnaceRecipeWindowOpensOnInteractAndAcceptPutsTheOreIn()
    {
        NewRun.StartGame();
        ItemData ore = Item("Ore");
        var recipe = ScriptableObject.CreateInstance<WorkstationRecipe>();
        recipe._requiredItems.Add(ore);
        recipe.reward = Item("Ingot");
        var table = ScriptableObject.CreateInstance<WorkstationRecipeTable>();
        table._recipes.Add(recipe);
        GameUtil.MainInventory.AddItem(ore, 1, false);
        var furnace = new GameObject("Furnace") { layer = (int)LayerType.INTERACTABLE };
        furnace.SetActive(false);
        furnace.transform.position = new Vector3(0f, 2f, 0f); // where Stella stands on the floor
        furnace.AddComponent<BoxCollider2D>().isTrigger = true;
        var response = furnace.AddComponent<WorkstationFurnaceInteractionResponse>();
        response._recipeTable = table;
        // This container is also the anvil minigame's itemContainer, so ore put in at the furnace
        // is what the minigame forges from.
        response._itemContainer = furnace.AddComponent<Container>();
        response._furnaceTrigger = new GameObject("FurnaceTrigger");
        response._display = RecipeWindow(furnace);
        furnace.AddComponent<InputInteraction>();
        var anvil = new GameObject("Anvil");
        anvil.SetActive(false);
        response._minigame = anvil.AddComponent<WorkstationMinigame>();
        // The minigame shares the furnace's recipe table, so the recipe chosen in the window can
        // become its current recipe.
        response._minigame._parameters.recipeTable = table;
        response._minigame._components.itemContainer = response._itemContainer;
        anvil.SetActive(true);
        furnace.SetActive(true);
        EngineHost.Run(0.3f);
        // Activation leaves the window hidden; the 0.3 s run confirms it stays that way.
        Assert.False(response._display.visible);

        ReInput.Host.SetButton(0, (int)InputType.INTERACT, true);
        EngineHost.Step(2);
        ReInput.Host.SetButton(0, (int)InputType.INTERACT, false);
        EngineHost.Run(0.5f);
        Assert.True(response._display.visible);
        // The grid selects the first and only recipe, whose items to collect are the single ore.
        Assert.Equal(new[] { ore }, ((GridWorkstationRecipePiece)response._display._transformationSelector).selectedObject.itemsToCollect);

        // ACTION_ACCEPT is held for two steps without a release. The ore moves from Stella's main
        // inventory into the container, the recipe passes to the minigame, the window closes, and
        // the response ends.
        ReInput.Host.SetButton(0, (int)InputType.ACTION_ACCEPT, true);
        EngineHost.Step(2);
        Assert.Equal(1, response._itemContainer.GetItemCount(ore));
        Assert.Equal(0, GameUtil.MainInventory.GetItemCount(ore));
        Assert.Same(recipe, response._minigame.currentMinigameRecipe);
        Assert.False(response._display.visible);
        Assert.False(response.running);
        Assert.Empty(_errors);
    }
}
