using UnityEngine;

namespace Assets.Scripts.Service.Persistence
{
    //a component which the persistence system will never save
    public class NotPersistedComponent : MonoBehaviour
    {

    }
}
