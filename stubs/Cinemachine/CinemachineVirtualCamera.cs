// Stand-in for Cinemachine.CinemachineVirtualCamera: its targets and priority as plain state; it drives no camera headless.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour
    {
        [SerializeField]
        private Transform m_LookAt;
        [SerializeField]
        private Transform m_Follow;
        [SerializeField]
        private int m_Priority = 10;

        public Transform LookAt
        {
            get { return m_LookAt; }
            set { m_LookAt = value; }
        }

        public Transform Follow
        {
            get { return m_Follow; }
            set { m_Follow = value; }
        }

        public int Priority
        {
            get { return m_Priority; }
            set { m_Priority = value; }
        }
    }
}
