using System;
using UnityEngine;
using UnityEngine.UI;

public class CLaunchMessageBox : MonoBehaviour
{
    [SerializeField]
    Text m_MessageText;

    Action m_OkAction;
    Action m_CancelAction;

    public void Init(Font font)
    {
        m_MessageText.font = font;
    }

    /// <summary>
    /// One box is shared, so each Show replaces any pending actions. Null actions are allowed.
    /// </summary>
    public void Show(string msg, Action okAction, Action cancelAction)
    {
        m_MessageText.text = msg;
        m_OkAction = okAction;
        m_CancelAction = cancelAction;
        gameObject.SetActive(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    public void OnClickOk()
    {
        // Closes before the action runs, so an action that calls Show again leaves the box open
        // with the new text.
        Close();
        if (m_OkAction != null)
        {
            m_OkAction();
        }
    }

    public void OnClickCancel()
    {
        Close();
        if (m_CancelAction != null)
        {
            m_CancelAction();
        }
    }
}
