/*
 * Builds the interactions this character offers for a request, starting from the base static list.
 * With no actor, only those are returned. When the actor targets itself, the solo interactions are
 * added, plus the profession's added solo interactions if there is a profession. For another
 * target, socials are added when the shared social tests pass, unless the request has autonomy
 * priority and the actor is a Loner. The actor's interactions on others are added whenever it has
 * traits.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Interactions;

using Assets.Scripts.Interactions.AssetDefinitions;
using Assets.Scripts.Components.Trait;

namespace Assets.Scripts.Components.InteractionProvider
{
	public class CharacterInteractionProviderComponent : InteractionProviderComponent
	{
	    public InteractionAssetDefinition[] SoloInteractions;
	    public SocialA[] Socials;

	    public override List<InteractionAssetDefinition> GetAvailableInteractions(InteractionData data)
	    {
	        // A copy, so adding entries leaves mStaticInteractions unchanged.
	        var availableInteractions = new List<InteractionAssetDefinition>(mStaticInteractions);

	        if (data.Actor != null)
	        {
	            if (data.Target == data.Actor)
	            {
	                availableInteractions.AddRange(SoloInteractions);
	                ProfessionComponent charProf = GetComponent<CharacterInstanceComponent>().Profession;
	                if (charProf != null)
	                {
	                    var added = charProf.CurrentProfessionTuning.AddedSoloInteractions;
	                    if (added != null)
	                        availableInteractions.AddRange(added);
	                }
	            }
	            // clicked on another character -- this character's traits should determine interactions.
	            else
	            {
	                var charTraits = data.Actor.GetComponent<CharacterInstanceComponent>().Traits;

	                if (charTraits != null)
	                {
	                    if (SocialA.SharedSocialTests(data.Actor, data.Target))
	                    {
	                        if (data.Priority != Interaction.InteractionPriority.AUTONOMY || !charTraits.HasTrait(TraitType.Loner))
	                        {
	                            availableInteractions.AddRange(Socials);
	                        }
	                    }
	                    // other character's interactions
	                    availableInteractions.AddRange(charTraits.AddedInteractionsOnOthers);
	                }
	            }
	        }

	        return availableInteractions;
	    }

	}
}
