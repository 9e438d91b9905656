using System;
using System.Collections.Generic;
using allalor.screenmanager;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This is a simple dialog that presents the user with one or two buttons and a text description
/// </summary>
public class GenericPopup : BaseScreen
{

    #region Sub Types ---------------------------------------

    public enum EPopupButtons
    {
        Ok,
        OkClose,
        OkCancel,
        YesNo,
        Yes,
        DeleteCancel,
        None
    }

    public enum EPopupResult
    {
        Ok,
        Cancel,
        Close
    }

    #endregion


    #region Member Variables ---------------------------------------

    public TextMeshProUGUI Txt_Header;
    public TextMeshProUGUI Txt_Content;
    public Button Btn_Ok;
    public Button Btn_Close;
    public Button Btn_Cancel;
    public Button Btn_Confirm;
    public Canvas m_Canvas;
    /// <summary>
    /// These hold enum names used as localization ids until Start replaces the first four with
    /// already localized text.
    /// </summary>
    private string OK_KEY = ELocalizationSections.UI_HUD.CARC_UI_GENERIC_OK_BUTTON.ToString();
    private string CANCEL_KEY = ELocalizationSections.UI_HUD.CARC_UI_GENERIC_CANCEL_BUTTON.ToString();
    private string YES_KEY = ELocalizationSections.UI_HUD.CARC_UI_GENERIC_YES_TOGGLE.ToString();
    private string NO_KEY = ELocalizationSections.UI_HUD.CARC_UI_GENERIC_NO_TOGGLE.ToString();
    private string DELETE_KEY = ELocalizationSections.UI_HUD.CARC_UI_GENERIC_DELETE_BUTTON.ToString();
    private EPopupButtons m_buttons = EPopupButtons.OkCancel;
    private ELocalizationSection m_contentLocSection;
    public ELocalizationSection m_buttonLocSection;
    /// <summary>
    /// Shared by every open popup; list position decides the canvas sorting order, so the newest
    /// popup draws on top.
    /// </summary>
    private static List<GenericPopup> m_PopupList = new List<GenericPopup>();

    #endregion


    #region Properties ---------------------------------------

    /// <summary>
    /// Defaults to true in Awake; set false to keep the popup open after a button press and close
    /// it manually.
    /// </summary>
    public bool AutoClose { get; set; }

    public event Action<EPopupResult> OnButtonClick;

    public EPopupButtons Buttons
    {
        get { return m_buttons; }
        set
        {
            m_buttons = value;
            SetButtonsVisibility();
        }
    }

    /// <summary>
    /// Applies to both Btn_Ok and Btn_Confirm because either may be the positive button depending
    /// on Buttons.
    /// </summary>
    public string OkBtnText
    {
        set
        {
            SetButtonText(value, Btn_Ok);
            SetButtonText(value, Btn_Confirm);
        }
    }

    public string CancelBtnText
    {
        set { SetButtonText(value, Btn_Cancel); }
    }

    public string Header
    {
        get
        {
            if (Txt_Header == null)
                return string.Empty;

            return Txt_Header.text;
        }

        set
        {
            if (Txt_Header == null)
                return;

            // The header is localized with the button section, not the header section passed to
            // Show.
            Txt_Header.text = LocalizationUtil.LocalizeString(
                m_buttonLocSection, value);
        }
    }

    public string Content
    {
        get
        {
            if (Txt_Content == null)
                return string.Empty;

            return Txt_Content.text;
        }

        set
        {
            if (Txt_Content == null)
                return;

            Txt_Content.text = LocalizationUtil.LocalizeString(m_contentLocSection,
                                                               value);
        }
    }

    #endregion


    #region API Methods ---------------------------------------
    /// <summary>
    /// Shortest overload: no header, and the full overload then defaults the buttons to OkClose.
    /// </summary>
    public static GenericPopup Show(string message,
                                    ELocalizationSection contentSection,
                                    Action<EPopupResult> resultCallback = null)
    {
        return Show(message, contentSection, string.Empty,
                    contentSection, resultCallback);
    }

    /// <summary>
    /// Displays the Dialog by instantiating a generic dialog prefab and setting it up
    /// </summary>
    /// <param name="message">the description of the dialog</param>
    /// <param name="contentSection">section for localizing the message</param>
    /// <param name="header">the title of the dialog</param>
    /// <param name="headerSection">localization section for header</param>
    /// <param name="resultCallback">the call back when the dialog is finished</param>
    /// <returns>instance of the GenericDialog</returns>
    public static GenericPopup Show(string message, ELocalizationSection contentSection,
                                    string header, ELocalizationSection headerSection,
                                    Action<EPopupResult> resultCallback = null)
    {
        return Show(message, contentSection, header,
                    headerSection, EPopupButtons.OkClose, resultCallback);
    }

    /// <summary>
    /// Displays the Dialog by instantiating a generic dialog prefab and setting it up
    /// </summary>
    /// <param name="message">the description of the dialog</param>
    /// <param name="contentSection">section for localizing the message</param>
    /// <param name="buttons">type of button to show</param>
    /// <param name="resultCallback">the call back when the dialog is finished</param>
    /// <returns>instance of the GenericDialog</returns>
    public static GenericPopup Show(string message,
                                    ELocalizationSection contentSection,
                                    EPopupButtons buttons,
                                    Action<EPopupResult> resultCallback = null)
    {
        return Show(message, contentSection, string.Empty,
                    contentSection, buttons, resultCallback);
    }

    /// <summary>
    /// Displays the Dialog by instantiating a generic dialog prefab and setting it up
    /// </summary>
    /// <param name="messageId">Localization ID - the description of the dialog</param>
    /// <param name="contentSection">section for localizing the message</param>
    /// <param name="headerId">Localization ID - title of the dialog</param>
    /// <param name="headerSection">localization section for header</param>
    /// <param name="buttons">type of button to show</param>
    /// <param name="resultCallback">the call back when the dialog is finished</param>
    /// <returns>instance of the GenericDialog</returns>
    public static GenericPopup Show(string messageId, ELocalizationSection contentSection,
                                    string headerId, ELocalizationSection headerSection,
                                    EPopupButtons buttons,
                                    Action<EPopupResult> resultCallback = null)
    {
        return Show(messageId, string.Empty, contentSection, headerId,
                    headerSection, buttons, resultCallback);
    }

    /// <summary>
    /// Displays the Dialog by instantiating a generic dialog prefab and setting it up
    /// </summary>
    /// <param name="messageId">message id to be localized</param>
    /// <param name="aMessageIdArg">message object to inject</param>
    /// <param name="contentSection">section for localizing the message</param>
    /// <param name="headerId">header id to be localized</param>
    /// <param name="headerSection">localization section for header</param>
    /// <param name="buttons">type of button to show</param>
    /// <param name="resultCallback">callback method</param>
    /// <returns>GenericPopup</returns>
    public static GenericPopup Show(string messageId, string aMessageIdArg,
                                    ELocalizationSection contentSection,
                                    string headerId, ELocalizationSection headerSection,
                                    EPopupButtons buttons,
                                    Action<EPopupResult> resultCallback = null)
    {
        // The localized message is used as a format string, so a literal brace in it that is not a
        // placeholder makes string.Format throw before any screen is attached.
        string content = string.Format(LocalizationUtil.LocalizeString(contentSection, messageId), aMessageIdArg);
        string header = LocalizationUtil.LocalizeString(headerSection, headerId);

        // Show returns null when the attached screen is not a GenericPopup, so callers must
        // null-check the result.
        GenericPopup tmpDialog = MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.GenericPopup) as GenericPopup;

        if (tmpDialog == null)
        {
            Debug.LogError("Spawn screen does not have the GenericPopup screen");
            return null;
        }

        tmpDialog.m_contentLocSection = contentSection;
        // Subscribing null is harmless; a callback added here runs before the auto close removes
        // the screen.
        tmpDialog.OnButtonClick += resultCallback;

        // The Header getter returns string.Empty rather than null when Txt_Header is missing, so
        // this branch is always taken and the later branches never run.
        if (tmpDialog.Header != null)
        {
            tmpDialog.Header = header;
        }
        else if (tmpDialog.Header == null && !string.IsNullOrEmpty(header))
        {
            Debug.LogError("GenericPopup::Show -> try to setup Header but object Header is null");
        }
        else if (tmpDialog.Header != null && string.IsNullOrEmpty(header))
        {
            header = string.Empty;
            Debug.Log("GenericPopup::Show -> try to setup Header but string is null");
        }

        // An empty content string leaves whatever text the prefab already holds.
        if (tmpDialog.Content != null && !string.IsNullOrEmpty(content))
        {
            tmpDialog.Content = content;
        }
        else if (tmpDialog.Content == null && !string.IsNullOrEmpty(content))
        {
            Debug.LogError("GenericPopup::Show -> try to setup Content but object Content is null");
        }
        else if (tmpDialog.Content != null && string.IsNullOrEmpty(content))
        {
            header = string.Empty;
            Debug.Log("GenericPopup::Show -> try to setup Content but string is null");
        }
        
        // Set last so the button texts are applied after the dialog is configured; Start reapplies
        // visibility once the keys are localized.
        tmpDialog.Buttons = buttons;

        return tmpDialog;
    }

    #endregion


    #region Unity Methods ---------------------------------------

    protected override void Awake()
    {
        base.Awake();
        AutoClose = true;
    }

    // Use this for initialization
    void Start()
    {
        // Registration happens in Start, so a popup attached in the same frame as another gets its
        // order only once both have started.
        m_PopupList.Add(this);
        UpdateSortingOrder();

        // The text passed in here is localized again in SetButtonText, so these values must also
        // resolve as ids or pass through unchanged.
        OK_KEY = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_GENERIC_OK_BUTTON");
        CANCEL_KEY = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_GENERIC_CANCEL_BUTTON");
        YES_KEY = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_GENERIC_YES_TOGGLE");
        NO_KEY = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_GENERIC_NO_TOGGLE");
        // Visibility is reapplied because Show sets Buttons before Start has localized the keys.
        SetButtonsVisibility();

        if (Btn_Ok != null)
        {
            Btn_Ok.onClick.AddListener(OnOkClick);
        }
        if (Btn_Cancel != null)
        {
            Btn_Cancel.onClick.AddListener(OnCancelClick);
        }
        if (Btn_Close != null)
        {
            Btn_Close.onClick.AddListener(OnCloseClick);
        }
        if(Btn_Confirm != null)
        {
            Btn_Confirm.onClick.AddListener(OnOkClick);
        }
    }


    // Updates sorting order to ensure that last popups added show up on top
    private void UpdateSortingOrder()
    {
        // Every canvas is renumbered, so removing a popup from the middle closes the gap in the
        // order.
        for(int i = 0; i < m_PopupList.Count; ++i)
        {
            // Each registered popup must have m_Canvas assigned or this throws.
            m_PopupList[i].m_Canvas.sortingOrder = i;
        }
    }
    /// <summary>
    /// Unregisters this popup and releases its button listeners
    /// </summary>
    protected override void OnDestroy()
    {
        m_PopupList.Remove(this);
        UpdateSortingOrder();
        // This only unsubscribes from a copy of the delegate; the event field itself is not
        // changed.
        RemoveEventHandler(OnButtonClick);

        if (Btn_Ok != null)
        {
            Btn_Ok.onClick.RemoveAllListeners();
        }
        if (Btn_Cancel != null)
        {
            Btn_Cancel.onClick.RemoveAllListeners();
        }
        if (Btn_Close != null)
        {
            Btn_Close.onClick.RemoveAllListeners();
        }
        if (Btn_Confirm != null)
        {
            Btn_Confirm.onClick.RemoveAllListeners();
        }

        base.OnDestroy();
    }

    #endregion


    #region Private Mehods ---------------------------------------

    /// <summary>
    /// All four buttons are hidden first so switching layouts never leaves a button from the
    /// previous set visible.
    /// </summary>
    private void SetButtonsVisibility()
    {
        // reset buttons
        ActivateButton(Btn_Ok, false);
        // OkClose uses Btn_Ok; the two button layouts use Btn_Confirm as the positive button and
        // Btn_Cancel as the negative one.
        ActivateButton(Btn_Close, false);
        ActivateButton(Btn_Cancel, false);
        ActivateButton(Btn_Confirm, false);

        switch (m_buttons)
        {
            case EPopupButtons.OkClose:
                ActivateButton(Btn_Ok, true);
                ActivateButton(Btn_Close, true);
                SetButtonText(OK_KEY, Btn_Ok);

                break;

            case EPopupButtons.Ok:
                ActivateButton(Btn_Ok, true);
                SetButtonText(OK_KEY, Btn_Ok);

                break;

            case EPopupButtons.OkCancel:
                ActivateButton(Btn_Cancel, true);
                ActivateButton(Btn_Confirm, true);
                SetButtonText(CANCEL_KEY, Btn_Cancel);
                SetButtonText(OK_KEY, Btn_Confirm);
                break;

            case EPopupButtons.YesNo:
                ActivateButton(Btn_Cancel, true);
                ActivateButton(Btn_Confirm, true);
                SetButtonText(NO_KEY, Btn_Cancel);
                SetButtonText(YES_KEY, Btn_Confirm);
                break;

            case EPopupButtons.Yes:
                ActivateButton(Btn_Ok, true);
                SetButtonText(YES_KEY, Btn_Ok);

                break;

            case EPopupButtons.DeleteCancel:
                ActivateButton(Btn_Cancel, true);
                ActivateButton(Btn_Confirm, true);
                SetButtonText(CANCEL_KEY, Btn_Cancel);
                SetButtonText(DELETE_KEY, Btn_Confirm);
                break;
            // Covers None and any unlisted value by leaving every button hidden.
            default:
                ActivateButton(Btn_Ok, false);
                ActivateButton(Btn_Cancel, false);
                ActivateButton(Btn_Confirm, false);
                ActivateButton(Btn_Close, false);
                break;
        }
    }

    private void ActivateButton(Button btn, bool active)
    {
        if (btn == null)
            return;

        btn.gameObject.SetActive(active);
    }

    private void SetButtonText(string text, Button btn)
    {
        if (btn == null)
            return;

        // Only the first TextMeshProUGUI found under the button is updated.
        TextMeshProUGUI txt = btn.GetComponentInChildren<TextMeshProUGUI>();

        if (txt == null)
            return;

        txt.text = LocalizationUtil.LocalizeString(m_buttonLocSection, text);
    }

    // Handles when then Ok Button is clicked
    void OnOkClick()
    {
        RaiseButtonClick(EPopupResult.Ok);
        CloseIfAuto();
    }

    // Handles when the Cancel button is clicked
    void OnCancelClick()
    {
        RaiseButtonClick(EPopupResult.Cancel);
        CloseIfAuto();
    }

    // Handles when the Close button
    void OnCloseClick()
    {
        RaiseButtonClick(EPopupResult.Close);
        CloseIfAuto();
    }

    // Removes this instance
    private void CloseIfAuto()
    {
        if (!AutoClose)
            return;

        // Removal destroys this screen, which triggers OnDestroy to unregister it and clean up
        // listeners.
        MonoSingleton<ScreenManager>.Instance.RemoveScreen(this);
    }

    // Raises a result event
    private void RaiseButtonClick(EPopupResult result)
    {
        // Copying is unnecessary here since Unity calls this on the main thread only.
        if (OnButtonClick != null)
        {
            OnButtonClick(result);
        }
    }

    protected void RemoveEventHandler(Action<EPopupResult> btnClick)
    {
        if (btnClick != null)
        {
            foreach (Delegate eachDelegate in btnClick.GetInvocationList())
            {
                btnClick -= (Action<EPopupResult>)eachDelegate;
            }
        }
        else
        {
            Debug.LogWarning("GenericPopupScreen.RemoveEventHandler: btnClick is null!");
        }
    }

    /// <summary>
    /// Simulates a click on the most negative visible button, in order Cancel, Close, Ok, Confirm,
    /// so the callback and auto close run as for a real press; with no active button nothing
    /// happens.
    /// </summary>
    public void Dismiss()
    {
        if (Btn_Cancel != null && Btn_Cancel.isActiveAndEnabled && Btn_Cancel.onClick != null)
        {
            Btn_Cancel.onClick.Invoke();
        }
        else if (Btn_Close != null && Btn_Close.isActiveAndEnabled && Btn_Close.onClick != null)
        {
            Btn_Close.onClick.Invoke();
        }
        else if (Btn_Ok != null && Btn_Ok.isActiveAndEnabled && Btn_Ok.onClick != null)
        {
            Btn_Ok.onClick.Invoke();
        }
        else if (Btn_Confirm != null && Btn_Confirm.isActiveAndEnabled && Btn_Confirm.onClick != null)
        {
            Btn_Confirm.onClick.Invoke();
        }
    }

    #endregion
}
