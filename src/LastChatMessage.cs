/*
 * Displays the newest chat message and closes m_Panel after m_DelayInSeconds without a newer one;
 * text set while the object is inactive is held until OnEnable shows it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LastChatMessage : MonoBehaviour
{
    [SerializeField]
    private Image m_ProfileImage;
    [SerializeField]
    private TextMeshProUGUI m_MessageBody;
    [SerializeField]
    private PanelController m_Panel;
    [SerializeField]
    private float m_DelayInSeconds;

    private string m_Text;
    private Sprite m_Sprite;
    private bool m_Showing = false;
    private float m_Elapsed = 0f;

    public void OnEnable()
    {
        m_MessageBody.text = m_Text;
        m_Elapsed = 0f;
        m_Showing = true;
    }

    public void SetImage(Sprite aProfileImage)
    {
    }

    public void SetText(string aText)
    {
        if(!this.gameObject.activeInHierarchy)
            m_Text = aText;
        else
            m_MessageBody.text = aText;

        // Every new message restarts the countdown, so the panel stays up a full delay after the
        // latest one.
        m_Elapsed = 0f;
    }

    public void Update()
    {
        if (m_Showing)
        {
            m_Elapsed += Time.deltaTime;
            if (m_Elapsed > m_DelayInSeconds)
            {
                // Cleared first so ClosePanel runs once per showing.
                m_Showing = false;
                m_Panel.ClosePanel();
            }
        }
    }
}
