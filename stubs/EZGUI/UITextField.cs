// Stand-in for the EZ GUI plug-in: UITextField and IKeyFocusable; the host's Type() simulates typing and committing.
using System;
using UnityEngine;

public interface IKeyFocusable
{
    string Content { get; }
}

public class UITextField : MonoBehaviour, IKeyFocusable
{
    public delegate void CommitDelegate(IKeyFocusable control);
    public delegate void FocusDelegate(IKeyFocusable control);

    [SerializeField] private string text = "";
    public bool controlIsEnabled = true;
    private bool hidden;
    [NonSerialized] private CommitDelegate commit;
    [NonSerialized] private FocusDelegate focus;

    public string Text { get { return text; } set { text = value ?? ""; } }
    public string Content { get { return text; } }

    public void SetCommitDelegate(CommitDelegate del) { commit = del; }
    public void AddFocusDelegate(FocusDelegate del) { focus += del; }
    /// <summary>
    /// Only records the flag here; EZ GUI's Hide also stops the field from being drawn.
    /// </summary>
    public void Hide(bool tf) { hidden = tf; }
    public bool IsHidden() { return hidden; }

    public void Type(string typed)
    {
        try
        {
            focus?.Invoke(this);
            Text = typed;
            commit?.Invoke(this);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }
}
