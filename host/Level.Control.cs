// The player's controls in the Meadow: the town sign (its ability names the town), a toy, and the town messages' type icons.
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using UnityEngine;

namespace Catizens.Host
{
    public static partial class Level
    {
        static partial void BuildControl(GameObject services, LevelSpecificTuning tuning)
        {
            Place(Content.TownSign, new Vector3(4f, 0f, -4f));
            Place(Content.Toy, new Vector3(-6f, 0f, -6f));
            services.GetComponent<TownManager>().TownMessageTypeIcons = System.Array.ConvertAll(
                System.Enum.GetNames(typeof(TownManager.TownMessage.MessageType)), Content.Art);
        }
    }
}
