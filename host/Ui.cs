// The level's UI as its scene and prefabs hold it: the canvases UIService instantiates, the dialogs and the four input states.
using UnityEngine;

namespace Catizens.Host
{
    public static class Ui
    {
        public static void Build(GameObject services)
        {
        }
    }
}
