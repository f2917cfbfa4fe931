// The citizens' life (J13-J19): eating from storage, sleeping spots and going home, moods and the buffs that move them (packing
// bags and deserting), traits with their buffs and town abilities, relationships and the socials on the cat, gifts, equipment.
using System.Reflection;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Abilities.AssetDefinitions;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Building;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Equipment;
using Assets.Scripts.Components.HistoryTracker;
using Assets.Scripts.Components.InteractionProvider;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Relationships;
using Assets.Scripts.Components.Socialization;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Interactions;
using Assets.Scripts.Interactions.AssetDefinitions;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI.StateMachine;
using UnityEngine;
using UnityEngine.Headless;
using static Assets.Scripts.Components.SlotComponent;
using RelType = Assets.Scripts.Components.Relationships.RelationshipTuning.RelationshipType;
using RelChange = Assets.Scripts.Components.Relationships.RelationshipTuning.RelChangeType;

namespace Catizens.Host
{
    public static partial class Content
    {
        public static CatalogInfo Campfire { get; private set; }
        public static CatalogInfo HayPile { get; private set; }
        public static ObjectLinkedPostureAssetDefinition LyingInBed { get; private set; }
        /// <summary>
        /// Every sleeping spot offers LieDown through SleepingSpot, so it must be assigned before
        /// the campfire and hay pile are built.
        /// </summary>
        public static GetInParentedObject LieDown { get; private set; }
        public static BuffAssetDefinition Teased { get; private set; }
        public static BuffAssetDefinition PackingBags { get; private set; }
        public static EquipmentCatalogInfo BellCollar { get; private set; }
        public static CatalogInfo GiftShop { get; private set; }

        static partial void RegisterLife(TuningService tuning)
        {
            // The cat instance and description objects are changed in place by the rest of this
            // method.
            GameObject cat = CatInstance.CanonicalInstance;
            GameObject description = CatDescription.CanonicalInstance;

            // Relationships: the types by value and the change each social outcome makes.
            RelationshipTuning rel = tuning.RelationshipData;
            // The types are listed in rising threshold order, from -60 for Mortal Enemy up to 100
            // for Best Friend. Through RelTypeData, each entry's name also feeds its emote and its
            // change message.
            rel.Thresholds = new[]
            {
                RelTypeData(RelType.Mortal_Enemy, "Mortal Enemy", -60), RelTypeData(RelType.Adversary, "Adversary", -30), RelTypeData(RelType.Dislike, "Dislike", -10),
                RelTypeData(RelType.Acquaintance, "Acquaintance", 9), RelTypeData(RelType.Friend, "Friend", 29), RelTypeData(RelType.Good_Friend, "Good Friend", 49),
                RelTypeData(RelType.Best_Friend, "Best Friend", 100),
            };
            // Decay is -1, small outcomes move 10 and large ones 20 in either direction, and
            // NoChange is listed explicitly with 0.
            rel.RelChanges = new[]
            {
                Change(RelChange.OverTimeDecay, -1), Change(RelChange.NegativeLarge, -20), Change(RelChange.NegativeSmall, -10),
                Change(RelChange.NoChange, 0), Change(RelChange.PositiveSmall, 10), Change(RelChange.PositiveLarge, 20),
            };

            // Moods: the MOOD stat the buffs move, and the packing-bags buffs of a cat whose mood stays really bad.
            description.GetComponent<StatisticComponent>().InitialStats = new[] { new StatisticComponent.StatValuePair { Type = StatType.MOOD, BaseValue = 0 } };
            // Set on the Packing Bags buff below as its InteractionPushed. It is never autonomous,
            // and both messages take the leaving cat's Name as argument 0.
            DesertTown desert = Add("Tuning/Interactions/DesertTown", Interaction<DesertTown>("Desert Town"));
            desert.AllowAutonomousSetting = AutonomousAllowance.Never;
            desert.TownMessage = L("{0.Name} packed their bags and left town");
            desert.GameOverDesertMessage = L("{0.Name} left town");
            // A mood of 0 and 0 hours gives a buff with no applied stats and no expiry. Its
            // behaviour comes from the custom DesertTownBuffInstance class, stored by its full
            // type name.
            PackingBags = Add("Tuning/Buffs/PackingBags", MoodBuff("Packing Bags", 0, 0f));
            PackingBags.CustomBuffClass = typeof(DesertTownBuffInstance).FullName;
            PackingBags.InteractionPushed = desert;
            PackingBags.InteractionPushType = BuffInteractionPushType.NONE;
            // Asked To Stay (+2 mood for 24 hours) is created inline as the buff Packing Bags
            // excludes. Ask To Leave reads it back through ExclusiveWith further down.
            PackingBags.ExclusiveWith = Add("Tuning/Buffs/AskedToStay", MoodBuff("Asked To Stay", 2, 24f));
            PackingBags.TownMessageOnApply = L("{0.Name} is packing their bags");
            // Thinking Of Leaving lasts 2 hours with no mood change. It excludes Packing Bags and
            // has AddExclusiveBuffOnExpire set, while Packing Bags in turn names Asked To Stay,
            // giving a chain of three buffs.
            BuffAssetDefinition thinking = Add("Tuning/Buffs/ThinkingOfPackingBags", MoodBuff("Thinking Of Leaving", 0, 2f));
            thinking.ExclusiveWith = PackingBags;
            thinking.AddExclusiveBuffOnExpire = true;
            thinking.TownMessageOnApply = L("{0.Name} is so unhappy they are thinking of leaving town");
            // The mood tracker gets both stages of leaving, and Loyal is the one trait listed as
            // preventing packing bags.
            MoodTrackerComponent moods = cat.GetComponent<MoodTrackerComponent>();
            moods.PackingBagsBuff = PackingBags;
            moods.ThinkingOfPackingBagsBuff = thinking;
            moods.TraitsThatPreventPackingBags = new[] { TraitType.Loyal };
            cat.With(typeof(VariableBodyPartsComponent));

            // Low needs show as buffs; the buffs the tuning names get a mood; the mood's name and picture.
            BuffAssetDefinition hungry = Add("Tuning/Buffs/Hungry", MoodBuff("Hungry", -3, 0f));
            // Hunger costs 3 mood and tiredness 2, both with no expiry; the loop below ties them
            // to the matching needs.
            BuffAssetDefinition tired = Add("Tuning/Buffs/Tired", MoodBuff("Tired", -2, 0f));
            foreach (MotiveDefinition motive in CatMotives)
            {
                // Only FOOD and ENERGY get a low-need buff; every other motive maps to null and is
                // left unchanged.
                BuffAssetDefinition low = motive.DesireType == Motive.FOOD ? hungry : motive.DesireType == Motive.ENERGY ? tired : null;
                // The cast requires these two motives to be DecayWithBuffsMotiveDefinition, or it
                // throws. The first pair, value 25, carries no buff; the second pairs the low buff
                // with value 0.
                if (low != null)
                {
                    ((DecayWithBuffsMotiveDefinition)motive).BuffTimes = new[] { new BuffIntPair { Value = 25 }, new BuffIntPair { Buff = low, Value = 0 } };
                }
            }
            // The tuning's existing Boring Diet buff is reused rather than created: it gets -2
            // mood for 12 hours, and its icon is looked up as Boring Diet.
            SetMood(tuning.BoringDietBuff, "Boring Diet", -2, 12f);
            foreach (StatUIInfo stat in tuning.StatUIData)
            {
                // Every stat's modifier text becomes two arguments run together with no separator:
                // a string, then a number.
                stat.ModiferAmount = L("{0.String}{1.Number}");
            }
            // A mood shows as its name followed by its number in brackets, in the form name
            // (number).
            tuning.MoodData.MoodNameWrapper = L("{0.String} ({1.Number})");
            foreach (MoodTuning.MoodBand band in tuning.MoodData.Thresholds)
            {
                // Each band's icon is looked up by its MoodType enum name, so art must exist for
                // every enum value used in a band.
                band.Icon = Art(band.MoodType.ToString());
            }

            // Socialising: the SOCIALIZE need, the posture two cats talk in, and the socials one cat offers another.
            MotiveDefinition socialize = Add("Tuning/Motives/Socialize", MakeMotive(Motive.SOCIALIZE, 5f));
            MotiveComponent motives = cat.GetComponent<MotiveComponent>();
            // Append adds SOCIALIZE to the existing initial motives instead of replacing them.
            motives.InitialMotives = Append(motives.InitialMotives, socialize);
            GenericPopPosture stopTalking = Add("Tuning/Interactions/StopTalking", Interaction<GenericPopPosture>("Stop Talking"));
            // Leaving the talking posture needs no animation callback, and only a cat that is
            // SOCIALIZING can take it.
            stopTalking.WaitForAnimCallback = false;
            stopTalking.AllowedPostures = new[] { new AllowedPosture { PostureType = PostureType.SOCIALIZING } };
            ObjectLinkedPostureAssetDefinition talking = Add("Tuning/Postures/Socializing", Named(Unity.Asset<ObjectLinkedPostureAssetDefinition>("Socializing"), p =>
            {
                p.PostureType = PostureType.SOCIALIZING;
                p.Name = L("Talking with {1.Name}");
                // Standing up from this posture goes through Stop Talking, defined just above.
                p.TransitionToStandingInteraction = stopTalking;
            }));
            // The receiving side of a social is one generic SocialB named Listen, separate from
            // the per-social SocialBName strings that Social<T> sets.
            tuning.GenericSocialBDef = Add("Tuning/Interactions/Listen", Interaction<SocialB>("Listen"));

            BuffAssetDefinition niceChat = Add("Tuning/Buffs/NiceChat", MoodBuff("Nice Chat", 2, 4f));
            Teased = Add("Tuning/Buffs/Teased", MoodBuff("Teased", -5, 8f));
            // Teased (-5 mood for 8 hours) stacks up to three times, and adding it again refreshes
            // its time.
            Teased.MaxStacks = 3;
            Teased.ReAddAction = ReAddActionType.REFRESH_TIME;
            BuffAssetDefinition comforted = Add("Tuning/Buffs/Comforted", MoodBuff("Comforted", 1, 4f));

            BasicSocial introduce = Add("Tuning/Interactions/Introduce", Social<BasicSocial>("Introduce Yourself", RelChange.PositiveSmall));
            // Introduce Yourself is the only social here with RequiresHasMet turned off; the
            // others keep the class default.
            introduce.RequiresHasMet = false;
            Social_Chat chat = Add("Tuning/Interactions/Chat", Social<Social_Chat>("Chat", RelChange.PositiveLarge));
            // Chat rolls the nice-chat buff at chance 100 and the Teased buff at chance 0, and it
            // moves the relationship by PositiveLarge.
            chat.NiceChatBuffAndChance = new BuffIntPair { Buff = niceChat, Value = 100 };
            chat.InsultingChatBuffAndChance = new BuffIntPair { Buff = Teased, Value = 0 };
            BasicSocial tease = Add("Tuning/Interactions/Tease", Social<BasicSocial>("Tease", RelChange.NegativeSmall));
            // This replaces the SOCIALIZE advertisement that Social<T> gave. The same empty array
            // is then reused by Comfort, Ask To Leave and Fight, so none of the four advertises
            // any motive.
            tease.AdvertisedMotives = new MotiveAdvertisement[0];
            // The target of a successful tease always gets Teased, at chance 100.
            tease.TargetSuccessBuffs = new[] { new BuffIntPair { Buff = Teased, Value = 100 } };
            Social_AddRemoveBuff comfort = Add("Tuning/Interactions/Comfort", Social<Social_AddRemoveBuff>("Comfort", RelChange.PositiveSmall));
            // Comfort takes Teased away and grants Comforted (+1 mood for 4 hours).
            comfort.BuffToBeRemoved = Teased;
            comfort.BuffAddedIfSuccess = comforted;
            comfort.AdvertisedMotives = tease.AdvertisedMotives;
            Social_AskToLeave askToLeave = Add("Tuning/Interactions/AskToLeave", Social<Social_AskToLeave>("Ask To Leave Town", RelChange.NegativeLarge));
            askToLeave.AdvertisedMotives = tease.AdvertisedMotives;
            // Ask To Leave gets both ends of the leaving chain: Packing Bags, and through
            // ExclusiveWith, the Asked To Stay buff created inline above.
            askToLeave.PackingBagsBuff = PackingBags;
            askToLeave.AskedToStayBuff = PackingBags.ExclusiveWith;
            Social_CopyCatTrait copyFirst = Add("Tuning/Interactions/CopyCatTrait0", Social<Social_CopyCatTrait>("Learn {2.String}", RelChange.NoChange));
            Social_CopyCatTrait copySecond = Add("Tuning/Interactions/CopyCatTrait1", Social<Social_CopyCatTrait>("Learn {2.String}", RelChange.NoChange));
            // The two copy socials are identical with the same {2.String} label. The first keeps
            // TraitIndex at its default, and the second sets it to 1.
            copySecond.TraitIndex = 1;
            // Both copy socials share one empty advertisement array, and neither changes the
            // relationship.
            copyFirst.AdvertisedMotives = copySecond.AdvertisedMotives = new MotiveAdvertisement[0];
            tuning.ChangeTraitsInteraction = Add("Tuning/Interactions/ChangeTraits", Interaction<ChangeTraits>("Change Traits"));

            // The cat's social list is set wholesale here, in this order, and the fight and the
            // other later socials are appended at the end of the method.
            CharacterInteractionProviderComponent socials = cat.With(typeof(CharacterInteractionProviderComponent)).GetComponent<CharacterInteractionProviderComponent>();
            socials.Socials = new SocialA[] { introduce, chat, tease, comfort, copyFirst, copySecond, askToLeave };

            // Lying down at a sleeping spot (a bed, a hay pile, by the campfire) and getting up again.
            GetOutOfParentedObject getUp = Add("Tuning/Interactions/GetUp", Interaction<GetOutOfParentedObject>("Get Up"));
            // Get Up is never offered to the player; it exits through ROUTING_SLOT_0 and is valid
            // only while LYING_IN_BED.
            getUp.AllowUserDirected = false;
            getUp.ExitSlots = new[] { SlotName.ROUTING_SLOT_0 };
            getUp.AllowedPostures = new[] { new AllowedPosture { PostureType = PostureType.LYING_IN_BED } };
            LyingInBed = Add("Tuning/Postures/LyingDown", Named(Unity.Asset<ObjectLinkedPostureAssetDefinition>("LyingDown"), p =>
            {
                p.PostureType = PostureType.LYING_IN_BED;
                p.Name = L("Lying down");
                p.TransitionToStandingInteraction = getUp;
                // The cat attaches at CONTAINMENT_SLOT_0, the slot SleepingSpot adds to each
                // sleeping place at local offset (0, 0, 1).
                p.AttachmentSlotName = SlotName.CONTAINMENT_SLOT_0;
            }));
            LieDown = Add("Tuning/Interactions/LieDown", Interaction<GetInParentedObject>("Lie Down"));
            // Lie Down routes to ROUTING_SLOT_0, the same slot Get Up exits through, so the cat
            // leaves where it arrived.
            LieDown.RoutingSlots = new[] { SlotName.ROUTING_SLOT_0 };
            LieDown.AllowUserDirected = false;
            // It provides LYING_IN_BED with IS_TARGET, which is exactly the posture Sleeping<T>
            // requires. A sleep that keeps those defaults therefore needs the cat lying at that
            // object first.
            LieDown.ProvidedPosture = new AllowedPosture { PostureType = PostureType.LYING_IN_BED, Stipulation = PostureStipulation.IS_TARGET };

            // Going home: a cat with a house heads back to it when tired and far away (or when the player clicks it and picks Go Home).
            GoHome goHome = Add("Tuning/Interactions/GoHome", Interaction<GoHome>("Go Home"));
            // Go Home may always be chosen autonomously; it advertises 20 ENERGY but grants none
            // itself.
            goHome.AllowAutonomousSetting = AutonomousAllowance.Always;
            goHome.AdvertisedMotives = new[] { new MotiveAdvertisement { Motive = Motive.ENERGY, AdvertisedValue = 20f, GrantedValue = 0f } };
            // A fighter takes up the player's last order (the Knight's Guard) again once a fight has broken it off, before its own needs.
            ResumePreviousAction resume = Add("Tuning/Interactions/ResumePreviousAction", Interaction<ResumePreviousAction>("Resume"));
            // Resume looks only at the user-directed action and advertises 150 FIGHT, above every
            // other advertised value set in this method (at most 100).
            resume.OnlyCheckUserDirectedAction = true;
            resume.AdvertisedMotives = new[] { new MotiveAdvertisement { Motive = Motive.FIGHT, AdvertisedValue = 150f } };
            // Both are appended to the cat's solo list after whatever it already held.
            socials.SoloInteractions = Append(socials.SoloInteractions, goHome, resume);

            PostureComponent postures = cat.GetComponent<PostureComponent>();
            postures.SupportedPostures = Append(postures.SupportedPostures, talking, LyingInBed);
            // The lying and spin animation states go into the cat's own animator controller; see
            // LifeAnimations.
            LifeAnimations(cat.GetComponent<Animator>().runtimeAnimatorController);

            BuffAssetDefinition sleptOnGround = Add("Tuning/Buffs/SleptOnGround", MoodBuff("Slept On The Ground", -1, 8f));
            SleepNextToCampFire sleepByFire = Add("Tuning/Interactions/SleepByCampfire", Sleeping<SleepNextToCampFire>("Sleep By The Campfire"));
            // A non-feral sleeper by the fire gets Slept On The Ground (-1 mood for 8 hours) at
            // chance 100.
            sleepByFire.NonFeralDebuff = new BuffIntPair { Buff = sleptOnGround, Value = 100 };
            // The campfire's sleep keeps the Sleeping<T> defaults, so it starts from LYING_IN_BED
            // at the fire.
            Campfire = Add("Tuning/Catalog/Campfire", Catalog("Campfire", PersistableParentType.DECORATIONS, SleepingSpot("Campfire", sleepByFire)));
            SleepInHayPile sleepInHay = Add("Tuning/Interactions/SleepInHayPile", Sleeping<SleepInHayPile>("Sleep In The Hay"));
            // The hay pile overrides those defaults: its sleep routes to ROUTING_SLOT_0 and starts
            // from STANDING instead.
            sleepInHay.RoutingSlots = new[] { SlotName.ROUTING_SLOT_0 };
            sleepInHay.AllowedPostures = new[] { new AllowedPosture { PostureType = PostureType.STANDING } };
            HayPile = Add("Tuning/Catalog/HayPile", Catalog("Hay Pile", PersistableParentType.DECORATIONS, SleepingSpot("HayPile", sleepInHay)));

            // Eating: a hungry cat takes food out of storage and eats it (the player picks the food from the storage's menu); the same
            // food again and again gets boring.
            Eat eat = Add("Tuning/Interactions/Eat", Interaction<Eat>("Eat {1.Name}"));
            // Eat needs the cat to be carrying the very object it eats (IS_TARGET); it advertises
            // 80 FOOD and grants 40.
            eat.AllowedPostures = new[] { new AllowedPosture { PostureType = PostureType.CARRYING_OBJECT, Stipulation = PostureStipulation.IS_TARGET } };
            eat.AdvertisedMotives = new[] { new MotiveAdvertisement { Motive = Motive.FOOD, AdvertisedValue = 80f, GrantedValue = 40f } };
            EatEdibleFromStorage eatFromStorage = Add("Tuning/Interactions/EatFromStorage", Interaction<EatEdibleFromStorage>("Get Food"));
            eatFromStorage.AllowAutonomousSetting = AutonomousAllowance.Always;
            // Get Food shares Eat's advertisement array, so both advertise 80 FOOD, and it
            // continues with Eat.
            eatFromStorage.AdvertisedMotives = eat.AdvertisedMotives;
            eatFromStorage.EatContinuation = eat;
            PickEatTarget pickFood = Add("Tuning/Interactions/PickFood", Interaction<PickEatTarget>("Eat..."));
            // Eat... opens the food dialog and continues with Get Food, so the chain runs Eat...,
            // then Get Food, then Eat.
            pickFood.Continuation = eatFromStorage;
            pickFood.DialogTitle = L("Choose food");
            pickFood.DialogItemColumnTitleLabel = L("Food");
            pickFood.DialogCountColumnTitleLabel = L("In storage");
            pickFood.DialogAcceptButtonText = L("Eat");
            // The two arrays pair up by index: Food history is kept to five entries.
            cat.GetComponent<HistoryTrackerComponent>().TrackedHistories = new[] { HistoryType.Food };
            cat.GetComponent<HistoryTrackerComponent>().MaxEntriesTracked = new[] { 5 };

            // Equipment: a collar kept in storage; the player has a cat take it out and put it on (its stats apply), and takes it off
            // again from the cat's details (the cat carries it back out).
            BellCollar = Add("Tuning/Catalog/BellCollar", EquipmentItem("Bell Collar", "A collar with a little bell; brings luck", StatType.LUCK, 2));
            EquipCarriedItem equipCarried = Add("Tuning/Interactions/PutOn", Interaction<EquipCarriedItem>("Put On {1.Name}"));
            // Put On reuses Eat's posture array, so it too needs the collar carried as its target.
            equipCarried.AllowedPostures = eat.AllowedPostures;
            EquipItemFromStorage equipFromStorage = Add("Tuning/Interactions/EquipFromStorage", Interaction<EquipItemFromStorage>("Get Equipment"));
            // Getting equipment out of storage is never autonomous, unlike Get Food, and it
            // continues with Put On.
            equipFromStorage.AllowAutonomousSetting = AutonomousAllowance.Never;
            equipFromStorage.EquipContinuation = equipCarried;
            PickEquipTarget pickEquipment = Add("Tuning/Interactions/PickEquipment", Interaction<PickEquipTarget>("Equip..."));
            // Equip... mirrors Eat...: first the dialog, then Get Equipment, then Put On.
            pickEquipment.Continuation = equipFromStorage;
            pickEquipment.DialogTitle = L("Choose equipment");
            pickEquipment.DialogItemColumnTitleLabel = L("Equipment");
            pickEquipment.DialogCountColumnTitleLabel = L("In storage");
            pickEquipment.DialogAcceptButtonText = L("Equip");
            tuning.UnequipInteraction = Add("Tuning/Interactions/Unequip", Interaction<UnequipItem>("Take Off"));
            EquipmentRendererComponent worn = cat.With(typeof(EquipmentRendererComponent)).GetComponent<EquipmentRendererComponent>();
            // Worn items follow the Bone_Neck child transform, which matches the Neck visual slot
            // EquipmentItem gives the collar.
            worn.NeckSlot = cat.Child("Bone_Neck").transform;

            GameObject storage = StorageChest.CanonicalInstance.With(typeof(InteractionProviderComponent));
            InteractionProviderComponent storageMenu = storage.GetComponent<InteractionProviderComponent>();
            // The three menu entries are appended after any target interactions the storage chest
            // already has.
            storageMenu.TargetInteractions = Append(storageMenu.TargetInteractions, eatFromStorage, pickFood, pickEquipment);

            // Gifts: at the gift shop the player has a cat buy a gift (gold) for a cat it knows; the cat leaves the box there and the
            // receiver comes to open it and uses what is inside, liking the giver more.
            OpenAndUseGift open = Add("Tuning/Interactions/OpenGift", Interaction<OpenAndUseGift>("Open Gift"));
            // Opening a gift is always autonomous; it advertises 100 RELAX and grants 20.
            open.AllowAutonomousSetting = AutonomousAllowance.Always;
            open.AdvertisedMotives = new[] { new MotiveAdvertisement { Motive = Motive.RELAX, AdvertisedValue = 100f, GrantedValue = 20f } };
            open.OpenEffect = Unity.Prefab("GiftOpenEffect", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            // Three continuations are set here: Eat, Put On, and Leave The Gift as the stock one.
            open.EatContinuation = eat;
            open.EquipContinuation = equipCarried;
            PutDownCarriedObject leaveGift = Add("Tuning/Interactions/LeaveGift", Interaction<PutDownCarriedObject>("Leave The Gift"));
            // Leave The Gift also reuses Eat's posture array, so it needs the carried object as
            // its target.
            leaveGift.AllowedPostures = eat.AllowedPostures;
            open.StockContinuation = leaveGift;
            GameObject box = Provider("GiftBox", open);
            // Besides offering Open Gift, the box carries a GiftComponent.
            box.AddComponent<GiftComponent>();
            CatalogInfo giftBox = Add("Tuning/Catalog/GiftBox", Catalog("Gift Box", PersistableParentType.DECORATIONS, box));
            GiveGift give = Add("Tuning/Interactions/GiveGift", Interaction<GiveGift>("Buy A Gift"));
            // A gift costs 20 gold, and the only possible gift is the Bell Collar, paired with 1.
            give.GoldCost = 20;
            give.GiftCatalogInfo = giftBox;
            give.PossibleGifts = new[] { new CatalogDataIntPair(BellCollar, 1) };
            // Buy A Gift continues with Leave The Gift, the same interaction Open Gift uses for
            // stock.
            give.Continuation = leaveGift;
            PickGiftTarget pickReceiver = Add("Tuning/Interactions/PickGiftReceiver", Interaction<PickGiftTarget>("Give A Gift..."));
            // Give A Gift... leads to Buy A Gift, which leads to Leave The Gift.
            pickReceiver.Continuation = give;
            pickReceiver.NoPlacedItemTooltip = L("There is no {0.Name} in town");
            pickReceiver.NoRelationshipsTooltip = L("{0.Name} doesn't know anyone to give a gift to");
            pickReceiver.DialogTitle = L("Who gets the gift?");
            pickReceiver.DialogItemColumnTitleLabel = L("Citizen");
            pickReceiver.DialogCountColumnTitleLabel = L("Relationship");
            pickReceiver.DialogAcceptButtonText = L("Buy for {0.Number} gold");
            GameObject shop = Decoration(Provider("GiftShop", pickReceiver));
            GiftShop = Add("Tuning/Catalog/GiftShop", Catalog("Gift Shop", PersistableParentType.DECORATIONS, shop));
            // Both pickers require a placed Gift Shop. This chained assignment can only come after
            // GiftShop exists, and the shop's own menu holds pickReceiver.
            pickReceiver.RequiredPlacedItem = give.RequiredPlacedItem = GiftShop;

            // Traits: their always-on buffs, the town abilities they bring, and the buffs the game gives for them.
            GlobalTraitTuning traitTuning = Resources.Load<GlobalTraitTuning>("Tuning/GlobalTraitTuning");
            // Every BuffAssetDefinition field of the trait tuning that is still null gets a new
            // buff; fields already set keep their assets.
            foreach (FieldInfo field in typeof(GlobalTraitTuning).GetFields())
            {
                if (field.FieldType == typeof(BuffAssetDefinition) && field.GetValue(traitTuning) == null)
                {
                    // This drops the first five characters (the Buff_ prefix; a shorter name would
                    // throw), turns underscores into spaces and splits each lowercase-uppercase
                    // pair. For example, Buff_FooBar_Baz gives Foo Bar Baz.
                    string name = System.Text.RegularExpressions.Regex.Replace(field.Name.Substring("Buff_".Length).Replace('_', ' '), "([a-z])([A-Z])", "$1 $2");
                    // Field names containing Slept or Ate get -2 mood and all others +1, each for
                    // 8 hours, added under the field's own name.
                    field.SetValue(traitTuning, Add("Tuning/Buffs/Traits/" + field.Name, MoodBuff(name, field.Name.Contains("Slept") || field.Name.Contains("Ate") ? -2 : 1, 8f)));
                }
            }
            UserlessPlaceObjectAbility placeHayPile = Add("Tuning/Abilities/PlaceHayPile", Named(Unity.Asset<UserlessPlaceObjectAbility>("PlaceHayPile"), a =>
            {
                a.Name = L("Hay Pile");
                a.Description = L("A soft pile of hay to sleep in");
                // The ability places the hay pile built above, so this must run after HayPile is
                // assigned.
                a.PlacedItemCatalog = HayPile;
                a.Category = InBuildState.BuildCategory.Decoration;
            }));
            tuning.UnlocksDecoration = L("Unlocks {0.Name}");
            // Outgoing gives +1 mood with no expiry and becomes the Socialite's always-on buff.
            BuffAssetDefinition outgoing = Add("Tuning/Buffs/Outgoing", MoodBuff("Outgoing", 1, 0f));
            // MakeTrait applies its setter last, so Domestic's hay-pile ability replaces the empty
            // default list.
            Add("Tuning/Traits/Domestic", MakeTrait(TraitType.Domestic, "Domestic", "Loves a proper bed and cooked food", t => t.AddedTownAbilities = new[] { placeHayPile }));
            Add("Tuning/Traits/Socialite", MakeTrait(TraitType.Socialite, "Socialite", "Can't get enough of other cats", t => t.AlwaysOnBuffs = new[] { outgoing }));

            // Collapsing from exhaustion: a cat whose ENERGY runs out falls asleep on the spot.
            CollapseFromExhaustion collapse = Add("Tuning/Interactions/Collapse", Interaction<CollapseFromExhaustion>("Collapse From Exhaustion"));
            // Collapse can neither be picked by the player nor chosen autonomously; it is set as
            // the ENERGY motive's distress interaction. If CatMotives has no ENERGY motive, Find
            // returns null and that assignment throws.
            collapse.AllowUserDirected = false;
            collapse.AllowAutonomousSetting = AutonomousAllowance.Never;
            ((DecayWithBuffsMotiveDefinition)System.Array.Find(CatMotives, m => m.DesireType == Motive.ENERGY)).DistressInteractionDef = collapse;

            // The other socials: a fight and the instigator's apology after it, a Shallow cat's bragging, getting to know a cat, handing
            // over what one carries, advice to one's apprentice, and the topics a cat's traits give it to talk about.
            BuffAssetDefinition fought = Add("Tuning/Buffs/RecentlyFought", MoodBuff("Recently Fought", -3, 12f));
            // Recently Fought (-3 mood for 12 hours) runs through RecentlyFoughtBuffInstance,
            // named by its full type name, and both Fight and Apologize point at it.
            fought.CustomBuffClass = typeof(RecentlyFoughtBuffInstance).FullName;
            Social_Fight fight = Add("Tuning/Interactions/Fight", Social<Social_Fight>("Fight", RelChange.NegativeLarge));
            // Fight shares Tease's empty advertisement array, so it advertises nothing. Its start
            // message formats arguments 0 and 1.
            fight.AdvertisedMotives = tease.AdvertisedMotives;
            fight.RecentlyFoughtBuff = fought;
            fight.FightStartedMessage = L("{0.Name} started a fight with {1.Name}");
            // The dust is a prefab holding only a ParticleSystem.
            fight.FightDustParticles = Unity.Prefab("FightDust", typeof(ParticleSystem));
            Social_Apologize apologize = Add("Tuning/Interactions/Apologize", Social<Social_Apologize>("Apologize", RelChange.PositiveLarge));
            apologize.RecentlyFoughtBuff = fought;
            Social_Brag brag = Add("Tuning/Interactions/Brag", Social<Social_Brag>("Brag", RelChange.NegativeSmall));
            // Brag uses the Intelligence topic with a minimum difference of 1, and its BragBuff is
            // Bragged (+2 mood for 4 hours).
            brag.Topic = Social_Brag.BragTopic.Intelligence;
            brag.MinDiff = 1;
            brag.BragBuff = Add("Tuning/Buffs/Bragged", MoodBuff("Bragged", 2, 4f));
            // Shallow's setter does nothing, so the trait keeps every MakeTrait default: positive,
            // always available and no town abilities.
            Add("Tuning/Traits/Shallow", MakeTrait(TraitType.Shallow, "Shallow", "Loves to show off", t => { }));
            Social_GetToKnow getToKnow = Add("Tuning/Interactions/GetToKnow", Social<Social_GetToKnow>("Get To Know", RelChange.PositiveSmall));
            Social_GiveItem giveItem = Add("Tuning/Interactions/GiveItem", Social<Social_GiveItem>("Give What You Carry", RelChange.PositiveSmall));
            // Give What You Carry replaces Social<T>'s posture list with CARRYING_OBJECT alone and
            // does not force the talking posture.
            giveItem.AllowedPostures = new[] { new AllowedPosture { PostureType = PostureType.CARRYING_OBJECT } };
            giveItem.ForceEnterSocialPosture = false;
            Social_OfferAdvice advice = Add("Tuning/Interactions/OfferAdvice", Social<Social_OfferAdvice>("Offer Advice", RelChange.PositiveSmall));
            // Got Advice gives +1 mood for 8 hours.
            advice.GotAdviceBuff = Add("Tuning/Buffs/GotAdvice", MoodBuff("Got Advice", 1, 8f));
            Social_Topic topic = Add("Tuning/Interactions/Topic", Social<Social_Topic>("Talk", RelChange.PositiveSmall));
            // The OutcomeSameLinkedTrait outcome is a success with PositiveLarge, a bigger change
            // than Talk's default PositiveSmall.
            topic.OutcomeSameLinkedTrait = Add("Tuning/SocialOutcomes/KindredSpirits", Named(Unity.Asset<SocialOutcome>("KindredSpirits"), o =>
            {
                o.RelChange = RelChange.PositiveLarge;
                o.IsSuccess = true;
            }));
            cat.With(typeof(SocializationComponent));
            // This loads the Domestic trait by the same path it was added under above, so it must
            // follow that Add; if the load returns null, this line throws.
            Resources.Load<TraitDefinition>("Tuning/Traits/Domestic").AddedSocialTopics = new[]
            {
                Add("Tuning/SocialTopics/HomeCooking", Named(Unity.Asset<SocialTopicDefinition>("HomeCooking"), t =>
                {
                    t.Name = L("Talk About Home Cooking");
                    t.TargetName = L("Listen to {1.Name} about home cooking");
                    // The topic is linked to Domestic, the trait whose topic list it joins.
                    t.LinkedTrait = TraitType.Domestic;
                })),
            };
            // The later socials are appended after the seven set earlier, which stay in place.
            socials.Socials = Append(socials.Socials, fight, apologize, brag, getToKnow, giveItem, advice, topic);
        }

        // The cat's animator: lying down while in that posture, back from it to the main state on standing, and the spin that equips or changes.
        private static void LifeAnimations(RuntimeAnimatorController controller)
        {
            // The LyingDown state is added first so both transitions below can refer to it by
            // name.
            AnimatorStates.AddState(controller, "LyingDown", 1f, true);
            // The transition into LyingDown has a null source and fires when the Posture parameter
            // equals LYING_IN_BED cast to int.
            AnimatorStates.AddTransition(controller, null, "LyingDown", false, new AnimatorCondition("Posture", AnimatorConditionMode.Equals, (int)PostureType.LYING_IN_BED));
            // The way out goes to Animation.Idle once Posture equals STANDING.
            AnimatorStates.AddTransition(controller, "LyingDown", Animation.Idle, false, new AnimatorCondition("Posture", AnimatorConditionMode.Equals, (int)PostureType.STANDING));
            AnimatorStates.AddState(controller, OneShotAnimState.Spin.ToString(), 1f, false);
            // The Spin state gets an AnimEventTrigger that fires MID_SPIN at playback time 0.5.
            AnimEventTrigger midSpin = ScriptableObject.CreateInstance<AnimEventTrigger>();
            midSpin.EnumEventId = AnimationEventId.MID_SPIN;
            midSpin.PlaybackTimeToTriggerEvent = 0.5f;
            AnimatorStates.AddBehaviour(controller, OneShotAnimState.Spin.ToString(), midSpin);
        }

        private static RelationshipTuning.RelationshipTypeData RelTypeData(RelType type, string name, int threshold)
        {
            // The relationship name is concatenated into the message format and also used raw,
            // unlocalised, as the emote.
            return new RelationshipTuning.RelationshipTypeData { RelType = type, Name = L(name), Threshold = threshold, MessageOnChange = L("{0.Name} and {1.Name} are now: " + name), Emote = name };
        }

        private static RelationshipTuning.RelChangeTypeData Change(RelChange change, int value)
        {
            return new RelationshipTuning.RelChangeTypeData { RelChange = change, ChangeValue = value };
        }

        // A buff the player sees, moving the mood by the given amount, lasting the given hours (0: until removed).
        private static BuffAssetDefinition MoodBuff(string name, int mood, float hours)
        {
            BuffAssetDefinition buff = Buff(name);
            // MoodBuff only layers SetMood over Buff, so a buff that already exists, like Boring
            // Diet, can receive the same settings without being recreated.
            SetMood(buff, name, mood, hours);
            return buff;
        }

        private static void SetMood(BuffAssetDefinition buff, string name, int mood, float hours)
        {
            buff.IsHiddenInUI = false;
            buff.Icon = Art(name);
            buff.ExpireTimeInHours = hours;
            // A zero mood gives an empty stat list; otherwise the buff gets one MOOD pair, so
            // Teased, for example, gives MOOD -5. The icon is looked up by the display name,
            // spaces included.
            buff.AppliedStats = mood == 0 ? new StatisticComponent.StatValuePair[0] : new[] { new StatisticComponent.StatValuePair { Type = StatType.MOOD, BaseValue = mood } };
        }

        // A social one cat starts with another, raising SOCIALIZE for both; its outcome changes their relationship.
        private static T Social<T>(string name, RelChange change) where T : SocialA
        {
            T social = Interaction<T>(name);
            // Every social is always autonomous, starts from STANDING or SOCIALIZING, advertises
            // 40 SOCIALIZE and grants 30; callers such as Tease replace parts of this.
            social.AllowAutonomousSetting = AutonomousAllowance.Always;
            social.AllowedPostures = new[] { new AllowedPosture { PostureType = PostureType.STANDING }, new AllowedPosture { PostureType = PostureType.SOCIALIZING } };
            social.AdvertisedMotives = new[] { new MotiveAdvertisement { Motive = Motive.SOCIALIZE, AdvertisedValue = 40f, GrantedValue = 30f } };
            social.DefaultRelChange = change;
            social.SocialBName = L("Listen to {1.Name}");
            // Outcomes start empty; the callers here set DefaultRelChange but add no weighted
            // outcomes.
            social.Outcomes = new SocialA.SocialOutcomeWeightPair[0];
            return social;
        }

        // Sleeping: ENERGY comes back by the hour; asleep at night, a nap by day.
        private static T Sleeping<T>(string name) where T : Sleep
        {
            T sleep = Interaction<T>(name);
            sleep.AllowAutonomousSetting = AutonomousAllowance.Always;
            // The sleep needs LYING_IN_BED with the spot as its target, the posture Lie Down
            // provides. It advertises 45 ENERGY but grants 0 directly; energy comes from the
            // hourly rates below.
            sleep.AllowedPostures = new[] { new AllowedPosture { PostureType = PostureType.LYING_IN_BED, Stipulation = PostureStipulation.IS_TARGET } };
            sleep.AdvertisedMotives = new[] { new MotiveAdvertisement { Motive = Motive.ENERGY, AdvertisedValue = 45f, GrantedValue = 0f } };
            sleep.NapLocalizedName = L("Nap");
            sleep.EnergyGainPerHourSleep = 25;
            sleep.EnergyGainPerHourNap = 15;
            // At the sleep rate, four hours give 25 × 4 = 100. Autonomous sleep needs an energy
            // deficit of at least 30.
            sleep.MaxSleepHours = 4;
            sleep.MinEnergyDeficitBeforeAutonomousSleep = 30;
            return sleep;
        }

        // A place to sleep: lie down at its slot, sleep there, get up at the same slot.
        private static GameObject SleepingSpot(string name, Sleep sleep)
        {
            GameObject go = Decoration(Provider(name, sleep));
            // The spot offers its sleep and Lie Down, replacing the target list Provider set.
            go.GetComponent<InteractionProviderComponent>().TargetInteractions = new InteractionAssetDefinition[] { sleep, LieDown };
            // The first existing slot is kept, so Provider's object must have at least one. The
            // containment slot the lying posture attaches to is added one unit along local Z.
            go.GetComponent<SlotComponent>().Slots = new[]
            {
                go.GetComponent<SlotComponent>().Slots[0],
                new Slot { Name = SlotName.CONTAINMENT_SLOT_0, Position = new Vector3(0f, 0f, 1f) },
            };
            return go;
        }

        // Something the town places as a decoration, taking up its collider's ground.
        private static GameObject Decoration(GameObject go)
        {
            go.With(typeof(PlaceableObjectComponent), typeof(DecorationComponent));
            BoxCollider box = go.GetComponent<BoxCollider>();
            // The placement blocker copies the BoxCollider's center and size at this moment, so
            // the object needs its BoxCollider before this runs, and later collider changes are
            // not reflected.
            go.GetComponent<PlaceableObjectComponent>().PlacementBlockers = new[] { new PlaceableObjectComponent.PlacementBox { Center = box.center, Size = box.size } };
            return go;
        }

        // A piece of equipment worn as an accessory, adding to a stat; it is kept in storage and dropped when taken off.
        private static EquipmentCatalogInfo EquipmentItem(string name, string description, StatType stat, int value)
        {
            // The prefab name drops spaces (Bell Collar becomes BellCollar), while the asset,
            // label and icon keep the spaced name.
            GameObject go = Unity.Prefab(name.Replace(" ", ""), typeof(EquipmentComponent), typeof(BoxCollider));
            go.layer = Utils.Layers.GameObject;
            EquipmentComponent equipment = go.GetComponent<EquipmentComponent>();
            equipment.Slot = EquipmentSlot.ACCESSORY;
            equipment.VisualSlot = EquipmentVisualSlot.Neck;
            // The item is worn as an accessory at the neck, is dropped when unequipped and adds
            // one stat pair.
            equipment.DropIfUnequipped = true;
            equipment.AppliedStats = new[] { new StatisticComponent.StatValuePair { Type = stat, BaseValue = value } };
            EquipmentCatalogInfo item = Unity.Asset<EquipmentCatalogInfo>(name);
            item.Name = L(name);
            item.Description = L(description);
            item.Icon = Art(name);
            // As an item it defaults to the GATHERABLES parent, counts as inventory equipment, can
            // be picked up and sells for 10 per unit.
            item.DefaultParentType = PersistableParentType.GATHERABLES;
            item.CanonicalInstance = go;
            item.IsInventoryItem = true;
            item.ItemType = InventoryItemType.EQUIPMENT;
            item.CanBePickedUp = true;
            item.SellPricePerUnit = 10;
            return item;
        }

        private static TraitDefinition MakeTrait(TraitType type, string name, string description, System.Action<TraitDefinition> set)
        {
            TraitDefinition trait = Unity.Asset<TraitDefinition>(name);
            trait.Trait = type;
            trait.Alignment = TraitAlignment.Positive;
            trait.Name = L(name);
            trait.Description = L(description);
            trait.Icon = Art(name);
            trait.MessageOnAcquire = L("{0.Name} is now " + name);
            trait.Availability = TraitUnlockRequirement.AlwaysAvailable;
            // Every trait is made positive and always available, with an empty town-ability list
            // and an acquire message naming it. The setter runs last, so callers can override any
            // of these.
            trait.AddedTownAbilities = new UserlessPlaceObjectAbility[0];
            set(trait);
            return trait;
        }
    }
}
