/*
 * Drives a set of ToggleButtons as exclusive tabs: OpenTab activates only the requested index,
 * deactivates every other tab and then raises TabChangeEvent.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.UI.Widgets
{
  public class TabGroup : MonoBehaviour
  {
    public ToggleButton[] Tabs;

    public int DefaultOpenedTab;


    public UnityEvent TabChangeEvent;
    // Use this for initialization
    void Awake()
    {
      // Sets the flag that each ToggleButton applies in its own Start; a negative value opens no
      // tab.
      if (DefaultOpenedTab >= 0)
      {
        Tabs[DefaultOpenedTab].OpenByDefault = true;
      }
    }

    public int GetOpenedTabIndex()
    {
      for (int i = 0; i < Tabs.Length; ++i)
      {
        if (Tabs[i].IsToggleActive())
        {
          return i;
        }
      }
      // With no active tab the default index is returned, which may be negative.
      return DefaultOpenedTab;
    }

    public void OpenTab(int index)
    {
      for (int i = 0; i < Tabs.Length; ++i)
      {
        ToggleButton tab = Tabs[i];
        if (i == index)
        {
          tab.SetIsActive(true);
        }
        else
        {
          tab.SetIsActive(false);
        }
      }
      TabChangeEvent.Invoke();
    }
  }
}
