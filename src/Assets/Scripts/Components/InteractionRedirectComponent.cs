/*
 * Forwards interaction lookups from this object to its Owner provider.
 */
using UnityEngine;

namespace Assets.Scripts.Components
{
	[DisallowMultipleComponent]
	public class InteractionRedirectComponent : MonoBehaviour
	{
		public InteractionProviderComponent Owner;

	}
}
