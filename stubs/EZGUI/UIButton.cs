// Stand-in for the EZ GUI plug-in: UIButton and UIRadioBtn; the host's Press() invokes methodToInvoke on scriptWithMethodToInvoke.
using System.Reflection;
using UnityEngine;

public class UIButton : MonoBehaviour
{
    public SpriteText spriteText;
    public float width = 1f, height = 1f;
    public bool controlIsEnabled = true;
    public MonoBehaviour scriptWithMethodToInvoke;
    public string methodToInvoke = "";
    private string text = "";
    private bool hidden;

    public string Text
    {
        get { return spriteText != null ? spriteText.Text : text; }
        set
        {
            if (spriteText != null)
            {
                spriteText.Text = value;
            }
            else
            {
                text = value;
            }
        }
    }

    /// <summary>
    /// Only stores the numbers here; in EZ GUI, SetSize also rebuilds the sprite's mesh at the new
    /// world-space size.
    /// </summary>
    public void SetSize(float w, float h)
    {
        width = w;
        height = h;
    }

    public void Hide(bool tf)
    {
        hidden = tf;
        if (spriteText != null)
        {
            spriteText.Hide(tf);
        }
    }

    public bool IsHidden() { return hidden; }

    public bool Press()
    {
        if (!gameObject.active || hidden || !controlIsEnabled)
        {
            return false;
        }
        EZInvoke.Call(scriptWithMethodToInvoke, methodToInvoke);
        return true;
    }
}

public class UIRadioBtn : MonoBehaviour
{
    public bool controlIsEnabled = true;
    public MonoBehaviour scriptWithMethodToInvoke;
    public string methodToInvoke = "";
    [SerializeField] private bool value;
    private bool hidden;

    public bool Value { get { return value; } set { this.value = value; } }

    public void Hide(bool tf) { hidden = tf; }
    public bool IsHidden() { return hidden; }

    public bool Press()
    {
        if (!gameObject.active || hidden || !controlIsEnabled)
        {
            return false;
        }
        // Sets only this button's Value here; EZ GUI also clears the other radio buttons in its
        // group.
        Value = true;
        EZInvoke.Call(scriptWithMethodToInvoke, methodToInvoke);
        return true;
    }
}

internal static class EZInvoke
{
    internal static void Call(MonoBehaviour target, string method)
    {
        if (target == null || string.IsNullOrEmpty(method))
        {
            return;
        }
        MethodInfo m = Host.FindMethod(target.GetType(), method, 0);
        if (m == null)
        {
            Debug.LogError("No method '" + method + "' on " + target.GetType().Name);
            return;
        }
        Host.Invoke(m, target, null);
    }
}
