// Stand-in for UnityEngine.UI.GridLayoutGroup: the game only names the type (a `using static`); no layout is computed headless.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Derives straight from UIBehaviour in this stub; in Unity it derives from LayoutGroup.
    /// </summary>
    public class GridLayoutGroup : UIBehaviour
    {
    }
}
