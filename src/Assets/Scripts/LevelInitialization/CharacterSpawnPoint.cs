/*
 * Spawn marker for characters identified by a premade id. If the shared character data already
 * links a description to that id, the existing description is instantiated as is and every setting
 * here is ignored. Otherwise a new description is created from DescriptionCatalog and given
 * traits, profession, flags, faction and equipment. It is then instantiated, levelled, tied to a
 * master when its profession is an apprentice one, and given initial buffs. SpawnDescription runs
 * the same creation steps but stops before instantiation, returning a description without a scene
 * character.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Service;
using static Assets.Scripts.Service.FactionManager;
using Assets.Scripts.Service.Persistence;
using System;
using TMPro;
using UnityEngine;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.HelperClasses;
using System.Globalization;

namespace Assets.Scripts.LevelInitialization
{
    public class CharacterSpawnPoint : BaseSpawnPoint, IPersistable
    {
        /// <summary>
        /// None is -1, so ChooseRandomValid, Leandra and Tommath take 0, 1 and 2 by implicit
        /// numbering; the other members carry explicit ids that GetPremadeId casts straight to int.
        /// </summary>
        public enum KnownCharacterPremadeId
        {
            None = -1,              // no premadeId
            ChooseRandomValid,      // chooses a now unused premade id
            Leandra,                // premadeId_firstgame_heroine
            Tommath,                // premadeId_firstgame_hero
            Enemy_Wild_Boar = 308092822, // Wild Boar
            Enemy_Wolf = 408233385,
            Enemy_Wolf_Matriarch = 407966138,
            Weak_Cat = 122272847,
            Enemy_Undead_1 = 734276852,
            Enemy_Undead_2 = 663416476,
            Mac = 157443979,
            Livestock_Cow = 1070670963,
            Livestock_Sheep = 866900786,
            Goblin_Boss = 1096792714,
            Goblin_Grunt = 1190332198,
            Goblin_Thief = 1248097366,
            Goblin_Abductor = 1134285283,
            Goblin_Swamp = 1243445244,
            Enemy_Bear = 418810213,
            Claws = 91671079,
            RatlingPeaceEnvoy = 1795687862,
            UndeadQueen = 722335353
        }

        //prefer None in the lists we build for Unity panels, but at some usage points I check for and use a 0 ID intentionally
        //     (an example usage is in WanderingPassiveTributeActivity).
        public KnownCharacterPremadeId PremadeId;
        
        [Tooltip("Use this so the description is looked for under the override faction instead of default faction specified by the prefab.")]
        public FactionType OverrideFaction;
        public ProfessionAssetDefinition ProfOverride;
        public int ProfessionLevel = 0;

        [Tooltip("Requires AutoLevel set to true and for ProfessionLevel to be > 0")]
        public TalentDefinition[] AutoLevelTalents;
        public bool AutoLevel = false;

        public EquipmentCatalogInfo[] Equipment;
        public TraitType[] Traits;
        public BuffAssetDefinition[] Buffs;

        [FlagsChecklist(typeof(SimpleCharacterDescription.CharacterFlags))]
        public SimpleCharacterDescription.CharacterFlags RequiredFlags;

        public KnownCharacterPremadeId MasterPremadeId = KnownCharacterPremadeId.None;

        /// <summary>
        /// Read only when PremadeId is None.
        /// </summary>
        public string HexPreMadeIdOverride = "";

        public override int GetPremadeId()
        {
            if (PremadeId != KnownCharacterPremadeId.None)
            {
                return (int)PremadeId;
            }
            else
            {
                // Parsed with NumberStyles.HexNumber, so the string must hold hex digits only,
                // without a 0x prefix; "1F" gives 31.
                return int.Parse(HexPreMadeIdOverride, NumberStyles.HexNumber);
            }
        }

        public CharacterDescriptionComponent SpawnDescription(int premadeId)
        {
            // An existing description is returned untouched, so traits, equipment and overrides
            // from this spawn point are not applied.
            var charDesc = GlobalGameData.Instance.CharactersData.GetCharacterDescriptionLinkedToPremadeId(premadeId);
            if (charDesc != null)
            {
                Debug.Log($"Character with premade id {premadeId} already exists as a character description {charDesc} so we're not setting anything the spawn point wants us to");
                return charDesc;
            }

            // The description is created at the origin with no parent and is not instantiated into
            // the scene here.
            var gameObject = DescriptionCatalog.CreateNewObject(null, Vector3.zero, Quaternion.identity, false, true);
            charDesc = gameObject.GetComponent<CharacterDescriptionComponent>();

            // Traits are placed on the trait component before OnCreate runs, and a description
            // without a TraitComponent silently skips them.
            if (Traits != null && Traits.Length > 0)
            {
                var traitCmp = charDesc.GetComponent<TraitComponent>();
                if (traitCmp != null)
                {
                    traitCmp.InitialTraits = Traits;
                }
            }

            var profComponent = charDesc.GetComponent<ProfessionComponent>();

            charDesc.OnCreate(premadeId, ProfOverride, RequiredFlags, OverrideFaction);

            if (Equipment != null && Equipment.Length > 0)
            {
                var equipCmp = charDesc.GetComponent<EquipmentHolderComponent>();

                for (int i = 0; i < Equipment.Length; i++)
                {
                    GameObject equipment;
                    // Any object EquipItem hands back through its out parameter is destroyed at
                    // once, so this loop leaves no extra objects in the scene.
                    equipCmp.EquipItem(Equipment[i], out equipment);
                    if (equipment != null)
                    {
                        Utils.DestroyObjectSafe(equipment);
                    }
                }
            }

            return charDesc;
        }

        public override GameObject Spawn(int premadeId, Vector3 position, Quaternion rotation)
        {
            var charDesc = GlobalGameData.Instance.CharactersData.GetCharacterDescriptionLinkedToPremadeId(premadeId);
            if (charDesc != null)
            {
                Debug.Log($"Character with premade id {premadeId} already exists as a character description {charDesc} so we're not setting anything the spawn point wants us to. We'll just instantiate them");
                // The existing character is placed at this spawn point's position and rotation,
                // but no levelling, master link or buffs are applied.
                return charDesc.InstantiateCharacter(position, rotation);
            }

            var gameObject = DescriptionCatalog.CreateNewObject(null, position, rotation, false, true);
            charDesc = gameObject.GetComponent<CharacterDescriptionComponent>();

            if(Traits != null && Traits.Length > 0)
            {
                var traitCmp = charDesc.GetComponent<TraitComponent>();
                if (traitCmp != null)
                {
                    traitCmp.InitialTraits = Traits;
                }
            }

            var profComponent = charDesc.GetComponent<ProfessionComponent>();

            charDesc.OnCreate(premadeId, ProfOverride, RequiredFlags, OverrideFaction);

            if (Equipment != null && Equipment.Length > 0)
            {
                var equipCmp = charDesc.GetComponent<EquipmentHolderComponent>();

                for (int i = 0; i < Equipment.Length; i++)
                {
                    GameObject equipment;
                    equipCmp.EquipItem(Equipment[i], out equipment);
                    if(equipment != null)
                    {
                        Utils.DestroyObjectSafe(equipment);
                    }
                }
            }

            // The character is instantiated before levelling and buffs, and buffs are set on this
            // returned object rather than on the description.
            var returnObject = charDesc.InstantiateCharacter(position, rotation);

            // Runs ProfessionLevel times; with level 3 and AutoLevel, it makes three forced
            // level-ups and raises AutoLevelTalents[0..2], skipping a talent once i exceeds the
            // array length.
            for (int i = 1; i < ProfessionLevel+1; ++i)
            {
                profComponent.DebugForceLevelUp(AutoLevel);
                if(AutoLevel && AutoLevelTalents.Length >= i)
                    AutoLevelTalents[i - 1].IncreaseRank(profComponent);
            }


            if (profComponent.CurrentProfessionTuning.IsApprenticeProfession)
            {
                // A MasterPremadeId of None casts to -1.
                int masterId = (int)MasterPremadeId;
                // It's expected that level init puts the master already in scene before the apprentices get placed
                // so we can call GetGuidForPremadeId and expect it to find the master Guid in its maps to do this
                Guid masterGuid = GlobalGameData.Instance.CharactersData.GetGuidForPremadeId(masterId);
                CharacterDescriptionComponent masterCharDesc = GlobalGameData.Instance.CharactersData.GetCharacterDescription(masterGuid);

                if (masterCharDesc != null)
                {
                    ProfessionComponent masterProfComponent = masterCharDesc.GetComponent<ProfessionComponent>();
                    // The link goes both ways: the master records the apprentice's guid and the
                    // apprentice records the master's guid.
                    masterProfComponent.AddApprentice(charDesc.GuidId, true);

                    profComponent.SetMaster(masterGuid);
                }
                else
                {
                    Debug.Log("Apprentice "+ charDesc.FullName +" has no master! Wanted " + MasterPremadeId );
                }
            }

            // A non-null empty array is still assigned and replaces InitialBuffs.
            if (Buffs != null)
            {
                var buffComp = returnObject.GetComponent<BuffComponent>();
                buffComp.InitialBuffs = Buffs;
            }

            return returnObject;
        }
    }
}
