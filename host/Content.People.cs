// People's assets: the Architect and Farmer professions (levels, a talent tree, their abilities and town ability), the apprentice
// Architect, the work that earns Architects experience, the abilities that bring new citizens, and the citizens' requests.
using System.Linq;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Abilities;
using Assets.Scripts.Components.Abilities.AssetDefinitions;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.InteractionProvider;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Relationships;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Objectives.Definitions;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Professions.Talents;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Interactions;
using Assets.Scripts.Interactions.AssetDefinitions;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Objectives;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI.Widgets.Dialog;
using Assets.Scripts.UI.Widgets.Talents;
using ModelShark;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.UI;
using static Assets.Scripts.UI.Widgets.Dialog.HireProfessionDialogController;

namespace Catizens.Host
{
    public static partial class Content
    {
        /// <summary>
        /// Set only by RegisterPeople. Once it has run, Architect and ApprenticeArchitect refer to
        /// each other through LinkedProfession.
        /// </summary>
        public static ProfessionAssetDefinition Architect { get; private set; }
        /// <summary>
        /// This profession shares ProfType Architect with the full profession.
        /// IsApprenticeProfession is what marks it apart.
        /// </summary>
        public static ProfessionAssetDefinition ApprenticeArchitect { get; private set; }
        public static ProfessionAssetDefinition Farmer { get; private set; }
        /// <summary>
        /// SturdyPaws is the root of the Architect talent tree, and MasterTeacher names it as its
        /// prerequisite.
        /// </summary>
        public static TalentDefinition SturdyPaws { get; private set; }
        public static TalentDefinition MasterTeacher { get; private set; }
        public static CatalogInfo DraftingTable { get; private set; }
        public static CatalogInfo NoticeBoard { get; private set; }
        /// <summary>
        /// Unlike the other properties, this one holds a component taken from a prefab rather than
        /// a catalog entry.
        /// </summary>
        public static CharacterSpawnPoint CitizenSpawner { get; private set; }
        public static CatalogInfo TrainingDummy { get; private set; }

        /// <summary>
        /// The steps run in dependency order. Architect and Farmer must exist before the hire costs
        /// name them, `read` and NoticeBoard before the objectives that require them, and both
        /// professions before they are linked. It also reads Villager, ScratchingPost, NapSpot,
        /// CatDescription and CatInstance from the Content class, so these must already be set when
        /// this is called.
        /// </summary>
        static partial void RegisterPeople(TuningService tuning)
        {
            // Gold is used only as the currency of the hire costs below. If no asset exists at
            // that path, Resources.Load returns null.
            CatalogInfo gold = Resources.Load<CatalogInfo>("Tuning/Catalog/Gold");

            // Work: Architects and their apprentices draft plans at the drafting table when their work need runs low, and earn experience.
            MotiveDefinition work = System.Array.Find(Villager.AddedMotives, d => d.DesireType == Motive.DO_WORK);
            // This builds a looping restore of the DO_WORK motive played with the Hammer
            // animation, and registers it under its tuning path.
            LoopingMotiveRestore draft = Add("Tuning/Interactions/DraftPlans", Restore("Draft Plans", Motive.DO_WORK, 120f, LoopingAnimState.Hammer));
            // Only an actor whose known activities include Build can take this. The Architect and
            // the apprentice both know Build, while the Farmer knows only TendFarm, so Farmers
            // never draft.
            draft.RequireActorKnowsActivity = ProfessionActivity.Build;
            // This overrides the first advertisement that Restore set up, so it relies on
            // AdvertisedMotives having at least one entry. At 20 it advertises less DO_WORK than
            // Help Master's 30.
            draft.AdvertisedMotives[0].AdvertisedValue = 20f;
            // Experience is keyed by profession type. ApprenticeArchitect also has ProfType
            // Architect, so this entry names the type both share.
            draft.ExperienceGains = new[]
            {
                new ProfessionFloatPair { Profession = ProfessionType.Architect, Value = 500f },
            };
            // The drafting table is a decoration whose provider offers only the draft interaction.
            DraftingTable = Add("Tuning/Catalog/DraftingTable", Catalog("Drafting Table", PersistableParentType.DECORATIONS, Provider("DraftingTable", draft)));

            // The Architect's talents: a stat talent and, after it, one that makes apprentices learn faster.
            SturdyPaws = Add("Tuning/Talents/SturdyPaws", Named(Unity.Asset<TalentDefinition>("SturdyPaws"), t =>
            {
                t.Name = L("Sturdy Paws");
                t.Description = L("+1 strength a rank");
                t.Icon = Art("SturdyPaws");
                // With MaxRank 2 and +1 strength a rank, a fully ranked talent adds 2 strength.
                t.MaxRank = 2;
                // ADD applies Value as a flat addition to STRENGTH rather than a multiplier.
                t.StatModification = new StatModTuning { Type = StatType.STRENGTH, ModificationType = StatModifier.ModificationType.ADD, Value = 1f };
            }));
            MasterTeacher = Add("Tuning/Talents/MasterTeacher", Named(Unity.Asset<TalentDefinition>("MasterTeacher"), t =>
            {
                t.Name = L("Master Teacher");
                t.Description = L("Apprentices learn twice as fast");
                t.Icon = Art("MasterTeacher");
                // Master Teacher cannot be learned until Sturdy Paws has at least rank 1
                // (PreReqRank). The talent tree's nodes show a "Needs ... rank ..." text for this
                // case.
                t.PreReqTalent = SturdyPaws;
                t.PreReqRank = 1;
                // This value is added to the apprentice experience multiplier. "Twice as fast"
                // matches a multiplier of 1 plus this 1, giving 2.
                t.ApprenticeExpMultiplierAddition = 1f;
            }));

            // Abilities a profession adds to the citizen, and the town ability an Architect of level 1 teaches the town.
            ManageApprenticesAbility manage = Add("Tuning/Abilities/ManageApprentices", Named(Unity.Asset<ManageApprenticesAbility>("ManageApprentices"), a =>
            {
                a.Name = L("Manage Apprentices");
                a.Description = L("Choose who stays an apprentice");
                a.Icon = Art("ManageApprentices");
                a.NoApprenticesYet = L("No apprentices yet");
                a.Ordinal = 0;
                // Availability is re-evaluated repeatedly rather than once, so the ability can
                // turn on once an apprentice appears.
                a.RepeatedlyUpdateAvailability = true;
            }));
            CertifyProfessionAbility certify = Add("Tuning/Abilities/Certify", Named(Unity.Asset<CertifyProfessionAbility>("Certify"), a =>
            {
                a.Name = L("Certify");
                a.Description = L("Become a full Architect");
                a.Icon = Art("Certify");
                // {0.Number} and {1.Number} are filled with two numbers, shown for example as
                // "Training 3/5".
                a.TrainingHeader = L("Training {0.Number}/{1.Number}");
                a.Ordinal = 0;
                a.RepeatedlyUpdateAvailability = true;
            }));
            // This is a town ability, placed without a character acting. It puts a ScratchingPost
            // in the Decoration build category.
            UserlessPlaceObjectAbility buildPost = Add("Tuning/Abilities/BuildScratchingPost", Named(Unity.Asset<UserlessPlaceObjectAbility>("BuildScratchingPost"), a =>
            {
                a.Name = L("Scratching Post");
                a.Description = L("A post to scratch");
                a.Icon = Art("ScratchingPost");
                a.PlacedItemCatalog = ScratchingPost;
                a.Category = Assets.Scripts.UI.StateMachine.InBuildState.BuildCategory.Decoration;
                // The ability stays locked until the town has an Architect of at least level 1.
                a.ProfRequirements = new[] { new ProfessionRequirement { ProfType = ProfessionType.Architect, RequiredLevel = 1 } };
            }));

            Architect = Add("Tuning/Professions/Architect", Named(Unity.Asset<ProfessionAssetDefinition>("Architect"), p =>
            {
                p.ProfType = ProfessionType.Architect;
                p.Name = L("Architect");
                p.IndefiniteArticleName = L("an Architect");
                p.Description = L("Plans the town's buildings");
                p.Icon = Art("Architect");
                p.SortOrdinal = 20;
                p.AllowLevelUps = true;
                // The profession levels from 1 up to MaxLevel 3, with AllowLevelUps enabling it.
                // The apprentice profession sets neither of these.
                p.MaxLevel = 3;
                // Both Architect professions add the same Villager DO_WORK motive definition, so
                // drafting and helping feed one need.
                p.AddedMotives = new[] { work };
                p.KnownActivities = ProfessionActivity.Build;
                // The full Architect gets Manage Apprentices, and the apprentice gets Certify in
                // its place.
                p.DefaultAbilities = new AbilityAssetDefinition[] { manage };
                p.AddedTownAbilities = new UserlessAbility[] { buildPost };
                // The talents are passed in tree order. The TalentTree helper keeps that order
                // when it builds its nodes.
                p.TalentTree = TalentTree("ArchitectTalents", ProfessionType.Architect, SturdyPaws, MasterTeacher);
            }));
            ApprenticeArchitect = Add("Tuning/Professions/ApprenticeArchitect", Named(Unity.Asset<ProfessionAssetDefinition>("ApprenticeArchitect"), p =>
            {
                p.ProfType = ProfessionType.Architect;
                p.Name = L("Apprentice Architect");
                p.IndefiniteArticleName = L("an Apprentice Architect");
                p.Description = L("Learns from an Architect");
                p.Icon = Art("ApprenticeArchitect");
                p.SortOrdinal = 10;
                p.IsApprenticeProfession = true;
                p.AddedMotives = new[] { work };
                p.KnownActivities = ProfessionActivity.Build;
                p.DefaultAbilities = new AbilityAssetDefinition[] { certify };
                // This link points forward to Architect, which already exists at this point.
                p.LinkedProfession = Architect;
            }));
            // The back link has to be set after both assets exist, because ApprenticeArchitect did
            // not exist while Architect's initializer ran.
            Architect.LinkedProfession = ApprenticeArchitect;
            // The Farmer gets no added motive, abilities or talent tree. It only levels up and
            // knows TendFarm.
            Farmer = Add("Tuning/Professions/Farmer", Named(Unity.Asset<ProfessionAssetDefinition>("Farmer"), p =>
            {
                p.ProfType = ProfessionType.Farmer;
                p.Name = L("Farmer");
                p.IndefiniteArticleName = L("a Farmer");
                p.Description = L("Tends the fields");
                p.Icon = Art("Farmer");
                p.SortOrdinal = 20;
                p.AllowLevelUps = true;
                p.MaxLevel = 3;
                p.KnownActivities = ProfessionActivity.TendFarm;
            }));

            // Apprentices: a master offers an apprenticeship, or a villager asks for one (socials, after which the apprentice changes
            // profession); the apprentice follows its master when it wanders off.
            tuning.ChaseTargetInteraction2 = Add("Tuning/Interactions/Follow", Interaction<ChaseCharacter>("Follow"));
            ApprenticeHelpMaster help = Add("Tuning/Interactions/HelpMaster", Interaction<ApprenticeHelpMaster>("Help Master"));
            help.AllowAutonomousSetting = AutonomousAllowance.Always;
            // Following starts only once the master is at least 10 away.
            help.MinDistanceAwayBeforeStartFollowing = 10f;
            // The interaction advertises 30 DO_WORK to attract the apprentice, but grants 0, so
            // following does not itself restore the work need.
            help.AdvertisedMotives = new[] { new MotiveAdvertisement { Motive = Motive.DO_WORK, AdvertisedValue = 30f, GrantedValue = 0f } };
            ApprenticeArchitect.AddedSoloInteractions = new InteractionAssetDefinition[] { help };
            Social_OfferApprenticeship offer = Add("Tuning/Interactions/OfferApprenticeship", ApprenticeshipSocial<Social_OfferApprenticeship>("Offer Apprenticeship"));
            Social_AskToBeApprentice ask = Add("Tuning/Interactions/AskToBeApprentice", ApprenticeshipSocial<Social_AskToBeApprentice>("Ask To Be Apprentice"));
            // Only the offer social is handed to the tuning service. The ask social reaches cats
            // only through the Socials list below.
            tuning.OfferApprenticeshipInteraction = offer;
            // The socials are added to the canonical cat instance, so every cat built from it
            // carries them.
            CharacterInteractionProviderComponent socials = CatInstance.CanonicalInstance.With(typeof(CharacterInteractionProviderComponent)).GetComponent<CharacterInteractionProviderComponent>();
            // Concat keeps any socials already registered. A null list is treated as empty, so the
            // result is those socials plus offer and ask.
            socials.Socials = (socials.Socials ?? new SocialA[0]).Concat(new SocialA[] { offer, ask }).ToArray();

            ChangeProfession change = Add("Tuning/Interactions/ChangeProfession", Interaction<ChangeProfession>("Change Profession"));
            ChangeToProfessional certified = Add("Tuning/Interactions/ChangeToProfessional", Interaction<ChangeToProfessional>("Become Professional"));
            tuning.ChangeProfession2 = change;
            tuning.ChangeToProfessionalDef = certified;
            // This multiplier scales the experience an apprentice earns each hour.
            tuning.ApprenticeHourlyExperienceMultiplier = 10f;
            tuning.LevelUpAvailableMessage = L("{0.Name} can level up");
            tuning.ApprenticeCanPromoteMessage = L("{0.Name} is ready to be certified");
            // Argument 0 is the profession string and argument 1 the level, for example "Architect
            // level 2".
            tuning.DefaultProfessionString = L("{0.String} level {1.Number}");
            tuning.ProfReq = L("Needs {0.String}");
            // Argument 0 is the profession and argument 1 the level, so a level 2 Architect
            // requirement reads "Needs a level 2 Architect".
            tuning.ProfLevelReq = L("Needs a level {1.Number} {0.String}");
            tuning.ProfLevelMet = L("Has a level {1.Number} {0.String}");
            tuning.ProfMet = L("Has {0.String}");
            tuning.TalentReq = L("Needs the talent {0.String}");
            tuning.MaxPopReached = L("The town is full");
            // This makes the level-up buff visible in the UI.
            tuning.LevelUpAvailableBuff.IsHiddenInUI = false;

            // The change-profession one-shot: the profession changes at the middle of the spin.
            RuntimeAnimatorController cat = CatInstance.CanonicalInstance.GetComponent<Animator>().runtimeAnimatorController;
            // The profession change is timed to the MID_SPIN event, which this trigger raises at
            // playback time 0.5 of the Spin state.
            AnimEventTrigger midSpin = ScriptableObject.CreateInstance<AnimEventTrigger>();
            midSpin.EnumEventId = AnimationEventId.MID_SPIN;
            midSpin.PlaybackTimeToTriggerEvent = 0.5f;
            // The Spin state is added first so that AddBehaviour finds a state of that name to
            // attach the trigger to.
            AnimatorStates.AddState(cat, OneShotAnimState.Spin.ToString(), 1f);
            AnimatorStates.AddBehaviour(cat, OneShotAnimState.Spin.ToString(), midSpin);

            // The notice board's abilities: hire a professional, invite a citizen from another town.
            ShowHireProfessionAbility hire = Add("Tuning/Abilities/HireProfession", Named(Unity.Asset<ShowHireProfessionAbility>("HireProfession"), a =>
            {
                a.Name = L("Hire");
                a.Description = L("Hire a professional");
                a.Icon = Art("Hire");
                // Each professional is priced in gold: an Architect costs 20 and a Farmer 10. The
                // apprentice profession has no cost entry.
                a.HireCosts = new[]
                {
                    new HireCostDef { Profession = Architect, Cost = new CatalogDataIntPair { CatalogInfo = gold, Value = 20 } },
                    new HireCostDef { Profession = Farmer, Cost = new CatalogDataIntPair { CatalogInfo = gold, Value = 10 } },
                };
                // The dialog lists professions in one column and their costs in another, with Hire
                // as the accept button.
                a.DialogTuning = new SelectItemDialog.Tuning { Title = L("Hire a professional"), ItemColumnName = L("Profession"), CountColumnName = L("Cost"), AcceptText = L("Hire") };
            }));
            InvitePreviousCitizenAbility invite = Add("Tuning/Abilities/InviteCitizen", Named(Unity.Asset<InvitePreviousCitizenAbility>("InviteCitizen"), a =>
            {
                a.Name = L("Invite");
                a.Description = L("Invite a citizen of another town");
                a.Icon = Art("Invite");
                a.DialogTitle = L("Invite a citizen");
                a.AcceptButtonText = L("Invite");
            }));
            // A cat reads the notices only when the player asks.
            LoopingMotiveRestore read = Add("Tuning/Interactions/ReadNotices", Restore("Read Notices", Motive.RELAX, 100f, LoopingAnimState.None));
            // With autonomy set to Never, a cat reads the notices only when directed.
            read.AllowAutonomousSetting = AutonomousAllowance.Never;
            // The board provider gets abilities and a faction on top of the read interaction. The
            // abilities array is then replaced with exactly Hire and Invite.
            GameObject board = Provider("NoticeBoard", read).With(typeof(AbilitiesComponent), typeof(FactionComponent));
            board.GetComponent<AbilitiesComponent>().Abilities = new AbilityAssetDefinition[] { hire, invite };
            // A cat of another faction whose best friend is a citizen can be asked to join; it spins and becomes a villager.
            NPCBecomePlayable becomePlayable = Add("Tuning/Interactions/NPCBecomePlayable", Interaction<NPCBecomePlayable>("Join The Town"));
            // A cat that joins takes the Villager profession.
            becomePlayable.DesiredProfession = Villager;
            becomePlayable.JoinedTownMessage = L("{0.Name} joined the town");
            tuning.BecomePlayableCharacterInteraction = becomePlayable;
            Social_AskToJoinTown askToJoin = Add("Tuning/Interactions/AskToJoinTown", Social<Social_AskToJoinTown>("Ask To Join The Town", RelationshipTuning.RelChangeType.PositiveSmall));
            askToJoin.AllowAutonomousSetting = AutonomousAllowance.Never;
            // askToJoin is added to the same canonical socials list that already holds offer and
            // ask.
            socials.Socials = Append(socials.Socials, askToJoin);
            NoticeBoard = Add("Tuning/Catalog/NoticeBoard", Catalog("Notice Board", PersistableParentType.DECORATIONS, board));

            // What brings a new citizen of the town into the level.
            CitizenSpawner = Unity.Prefab("CitizenSpawner", typeof(CharacterSpawnPoint)).GetComponent<CharacterSpawnPoint>();
            // The spawn point is described by the cat's description catalog.
            CitizenSpawner.DescriptionCatalog = CatDescription;

            // Citizens' requests: read the notice board; an Architect wants an apprentice.
            CharacterObjectivesComponent requests = CatInstance.CanonicalInstance.GetComponent<CharacterObjectivesComponent>();
            // A request that is not met within 6 hours expires.
            requests.HoursBeforeObjectiveExpire = 6f;
            // Meeting a request grants the PermanentResidentBuff, and PermanentResidentMessage
            // announces it.
            requests.BuffForFulfilled = tuning.PermanentResidentBuff;
            // {0.Name} is the cat and {1.String} the request text, for example "Tom is happy: Read
            // the notices".
            requests.ObjectiveCompleteMessage = L("{0.Name} is happy: {1.String}");
            requests.PermanentResidentMessage = L("{0.Name} wants to stay for good");
            tuning.RequestFulfilledBuff.IsHiddenInUI = false;
            // A Socialite's requests earn the town a nap spot to build: locked until one of them is met.
            TraitDefinition socialite = Resources.Load<TraitDefinition>("Tuning/Traits/Socialite");
            // The nap spot ability is appended to the Socialite trait's existing town abilities,
            // so they are not overwritten.
            socialite.AddedTownAbilities = Append(socialite.AddedTownAbilities, Add("Tuning/Abilities/BuildNapSpot", Named(Unity.Asset<UserlessPlaceObjectAbility>("BuildNapSpot"), a =>
            {
                a.Name = L("Nap Spot");
                a.Description = L("A warm spot to nap");
                a.Icon = Art("NapSpot");
                a.PlacedItemCatalog = NapSpot;
                a.Category = Assets.Scripts.UI.StateMachine.InBuildState.BuildCategory.Decoration;
                // The trait request reward ties the ability to a met Socialite request.
                a.TraitRequestReward = TraitType.Socialite;
            })));
            tuning.DefaultCharacterObjectives = new ObjectiveAssetDefinition[]
            {
                Add("Tuning/Objectives/ReadTheNotices", Named(Unity.Asset<PerformInteractionObjective>("ReadTheNotices"), o =>
                {
                    o.Name = L("Read the notices");
                    o.Description = L("I want to know what the notice board says");
                    // The objective is checked on each successful interaction. It counts only
                    // `read` done at a NoticeBoard, which is why NoticeBoard has to be assigned
                    // before this point.
                    o.UpdateOnEvent = GlobalEventType.kInteractionSuccess;
                    o.RequiredInteraction = read;
                    o.RequiredTargetType = NoticeBoard;
                })),
                Add("Tuning/Objectives/TakeAnApprentice", Named(Unity.Asset<HaveApprenticeObjective>("TakeAnApprentice"), o =>
                {
                    o.Name = L("Take an apprentice");
                    o.Description = L("I want to teach someone my trade");
                    // This objective is re-checked whenever profession info changes, for example
                    // when an apprentice is taken on.
                    o.UpdateOnEvent = GlobalEventType.kProfessionInfoChanged;
                })),
            };
            // Reading the notices is also the Socialite's own request, the one that earns its reward.
            socialite.AddedObjectives = Append(socialite.AddedObjectives, tuning.DefaultCharacterObjectives[0]);

            // The training dummy: swinging at it teaches an Architect or a Farmer up to level 2, wearing it down; a workout at it
            // raises strength once a day.
            TrainAtObject train = Add("Tuning/Interactions/TrainAtDummy", Interaction<TrainAtObject>("Train"));
            // Training, like the workout, runs only when the player chooses it.
            train.AllowAutonomousSetting = AutonomousAllowance.Never;
            // Training is worth 100 experience to an Architect or a Farmer, a fifth of the 500
            // that drafting plans gives an Architect.
            train.ExperienceGains = new[]
            {
                new ProfessionFloatPair { Profession = ProfessionType.Architect, Value = 100f },
                new ProfessionFloatPair { Profession = ProfessionType.Farmer, Value = 100f },
            };
            GainStats workout = Add("Tuning/Interactions/WorkOut", Interaction<GainStats>("Work Out"));
            workout.AllowAutonomousSetting = AutonomousAllowance.Never;
            workout.AnimToPlay = OneShotAnimState.LookAround;
            // The 24-hour cooldown limits strength gains to one a day per cat.
            workout.CooldownInHours = 24f;
            workout.GainableStats = new[] { StatType.STRENGTH };
            workout.MessageOnStatGain = L("{0.Name} worked out: {1.String} +1");
            GameObject dummy = Decoration(Provider("TrainingDummy", train));
            // The provider was built with train alone, so this replaces its target list to offer
            // both train and workout.
            dummy.GetComponent<InteractionProviderComponent>().TargetInteractions = new InteractionAssetDefinition[] { train, workout };
            // The dummy starts with 50 durability points.
            dummy.AddComponent<DurabilityComponent>().DurabilityPoints = 50;
            StatisticComponent dummyStats = dummy.AddComponent<StatisticComponent>();
            // An empty InitialStats with AutoInit gives the dummy a statistics component that
            // starts with no stats.
            dummyStats.InitialStats = new StatisticComponent.StatValuePair[0];
            dummyStats.AutoInit = true;
            TrainingDummy = Add("Tuning/Catalog/TrainingDummy", Catalog("Training Dummy", PersistableParentType.DECORATIONS, dummy));
        }

        // A social the player asks for: the other cat listens, then the apprentice changes profession.
        private static T ApprenticeshipSocial<T>(string name) where T : SocialA
        {
            // The shared setup covers the player-only trigger, the standing or socializing
            // postures, a small positive relationship change and the listener's label. The caller
            // then registers the result.
            T social = Interaction<T>(name);
            social.AllowAutonomousSetting = AutonomousAllowance.Never;
            social.AllowedPostures = new[] { new AllowedPosture { PostureType = PostureType.STANDING }, new AllowedPosture { PostureType = PostureType.SOCIALIZING } };
            social.DefaultRelChange = RelationshipTuning.RelChangeType.PositiveSmall;
            // In {1.Name}, argument 1 is the other cat of the social, so the listener sees "Listen
            // to Tom".
            social.SocialBName = L("Listen to {1.Name}");
            return social;
        }

        // The talent tree prefab the level-up panel shows: a node a talent, a button that spends a point on it.
        private static ProfTalentTree TalentTree(string name, ProfessionType profession, params TalentDefinition[] talents)
        {
            // One prefab carries both the tree data (ProfTalentTree) and its UI widget
            // (TalentTreeWidget), so they share a single GameObject.
            GameObject go = Unity.Prefab(name, typeof(RectTransform), typeof(ProfTalentTree), typeof(TalentTreeWidget));
            ProfTalentTree tree = go.GetComponent<ProfTalentTree>();
            tree.ProfType = profession;
            // Talents keeps the caller's order, and Nodes below is built from the same array.
            tree.Talents = talents;
            TalentTreeWidget widget = go.GetComponent<TalentTreeWidget>();
            widget.PointsRemainingText = Ui.Text(go, "PointsRemaining");
            widget.PointsRemaining = L("{0.Number} talent points left");
            // ConvertAll preserves order, so Nodes[i] is always the node for Talents[i]. An empty
            // talents array gives a tree with no nodes.
            widget.Nodes = System.Array.ConvertAll(talents, talent =>
            {
                // Each node is named after the talent asset and carries a tooltip trigger.
                GameObject node = Ui.Node(go, talent.name, typeof(ProfTalentNode), typeof(TooltipTrigger));
                ProfTalentNode talentNode = node.GetComponent<ProfTalentNode>();
                talentNode.TalentDef = talent;
                talentNode.Tooltip = node.GetComponent<TooltipTrigger>();
                // The "Learn" button is a child of the node. Its image is set to the button's own
                // Image so it can show its state.
                talentNode.ClickedButton = Ui.Node(node, "Learn", typeof(Image), typeof(Button)).GetComponent<Button>();
                talentNode.ClickedButton.image = talentNode.ClickedButton.GetComponent<Image>();
                // The icon sits inside the button and shows the talent's sprite.
                talentNode.Icon = Ui.Image(talentNode.ClickedButton.gameObject, "Icon");
                talentNode.Icon.sprite = talent.Icon;
                talentNode.RankText = Ui.Text(node, "Rank");
                talentNode.Arrow = Ui.Image(node, "Arrow");
                talentNode.NoPreqTalent = L("Needs {0.String}");
                // Argument 0 is the prerequisite talent and argument 1 its required rank, for
                // example "Needs Sturdy Paws rank 1".
                talentNode.NotEnoughRanksTalent = L("Needs {0.String} rank {1.Number}");
                // This text is for a node that needs a number of points already spent.
                talentNode.NotTotalPoints = L("Needs {0.Number} points spent");
                return talentNode;
            });
            return tree;
        }
    }
}
