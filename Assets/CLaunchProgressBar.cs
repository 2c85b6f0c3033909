/*
 * Shows launch progress as an image fill amount and a whole-number percentage label.
 */
using UnityEngine;
using UnityEngine.UI;

public class CLaunchProgressBar : MonoBehaviour
{
    [SerializeField]
    Image m_Mask;

    [SerializeField]
    Text m_ProgressText;

    public void Init(Font font)
    {
        m_ProgressText.font = font;

        m_Mask.fillAmount = 0;
    }

    public void SetProgress(float value)
    {
        m_Mask.fillAmount = value;
        // The cast truncates: 0.325 shows 32%, and only exactly 1 shows 100%.
        m_ProgressText.text = string.Format("{0}%", (int)(value * 100));
    }

    void OnDestroy()
    {
        if (m_ProgressText != null)
        {
            m_ProgressText.font = null;
        }
    }
}
