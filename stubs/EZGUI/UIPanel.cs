// Stand-in for the EZ GUI plug-in: UIPanel (shown = its objects active) and UIPanelManager (one current panel).
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    public int index;

    public bool IsShowing { get { return gameObject.active; } }

    public void BringIn() { gameObject.SetActiveRecursively(true); }
    public void Dismiss() { gameObject.SetActiveRecursively(false); }
}

public class UIPanelManager : MonoBehaviour
{
    public UIPanel CurrentPanel { get; set; }

    public void BringIn(UIPanel panel)
    {
        if (CurrentPanel != null && CurrentPanel != panel)
        {
            CurrentPanel.Dismiss();
        }
        panel.BringIn();
        CurrentPanel = panel;
    }

    // Any scene panel with that object name, shown or not.
    public void BringIn(string panelName)
    {
        foreach (GameObject go in Host.SceneObjects)
        {
            UIPanel panel = go.GetComponent<UIPanel>();
            if (panel != null && go.name == panelName)
            {
                BringIn(panel);
                return;
            }
        }
    }

    public void Dismiss()
    {
        if (CurrentPanel != null)
        {
            CurrentPanel.Dismiss();
        }
        CurrentPanel = null;
    }
}
