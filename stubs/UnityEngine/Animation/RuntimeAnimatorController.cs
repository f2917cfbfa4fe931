// Stand-in for UnityEngine.RuntimeAnimatorController: an animator controller asset; here it holds the state graph a host describes with UnityEngine.Headless.AnimatorStates.
namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        internal Headless.AnimatorGraph mGraph = new Headless.AnimatorGraph();

        internal RuntimeAnimatorController()
        {
        }
    }
}
