/*
 * Drives one star-condition row in the UI. setStarCondition binds a StarConditionScript asset,
 * hands it this row's icon, fill and text, and shows either the earned star or the progress bar.
 * Update then ticks the asset each frame, since a ScriptableObject gets no Update of its own. The
 * asset reports back through onSuccess and onFailure, which this component subscribes to while
 * enabled; the handlers show the star and count it in GameData, or fade the text.
 */
using UnityEngine;
using UnityEngine.UI;

public class StarConditionHandler : MonoBehaviour
{
    public Text description;
    public Image starIcon;
    public Image starIconBg;
    public Image starProgressFill;
    public Image colorDot;

    StarConditionScript _starConditionScript;
    //--------------------------------------------------------------------------------------------------------------
    void Start()
    {

    }
    //--------------------------------------------------------------------------------------------------------------
    void OnEnable()
    {
        // Unity's object test also treats a destroyed asset as null. Before setStarCondition runs,
        // there is nothing to hook.
        if (_starConditionScript)
        {
            _starConditionScript.onSuccess += onSuccessAction;
            _starConditionScript.onFailure += onFailureAction;
        }
    }
    //--------------------------------------------------------------------------------------------------------------
    //--------------------------------------------------------------------------------------------------------------
    void OnDisable()
    {
        if (_starConditionScript)
        {
            _starConditionScript.onSuccess -= onSuccessAction;
            _starConditionScript.onFailure -= onFailureAction;
        }
    }
    //--------------------------------------------------------------------------------------------------------------
    //--------------------------------------------------------------------------------------------------------------
    void Update()
    {
        if (_starConditionScript)
        {
            _starConditionScript.update();
        }
    }
    //--------------------------------------------------------------------------------------------------------------
    //--------------------------------------------------------------------------------------------------------------
    public void setStarCondition(StarCondition starCondition, bool starObtained)
    {
        _starConditionScript = starCondition.StarConditionScript;

        _starConditionScript.onSuccess += onSuccessAction;
        _starConditionScript.onFailure += onFailureAction;

        // init resets the asset's flags and stores the UI references before the value step.
        // getDescription is read last because the shown conditions build their text from the
        // configured value.
        _starConditionScript.init(starIcon, starProgressFill, description);
        starCondition.SetStarConditionValue();
        description.text = _starConditionScript.getDescription();
        // A star that is already earned shows as the icon, with no background or progress bar.
        starIconBg.gameObject.SetActive(!starObtained);
        starProgressFill.gameObject.SetActive(!starObtained);
        starIcon.gameObject.SetActive(starObtained);
        colorDot.gameObject.SetActive(false);
    }
    //--------------------------------------------------------------------------------------------------------------
    //--------------------------------------------------------------------------------------------------------------
    public StarConditionScript getStarConditionScript()
    {
        return _starConditionScript;
    }
    //--------------------------------------------------------------------------------------------------------------
    public bool isSuccess()
    {
        // Throws if called before setStarCondition, since no script is stored until then.
        return _starConditionScript.getIsSuccess();
    }
    //--------------------------------------------------------------------------------------------------------------
    //--------------------------------------------------------------------------------------------------------------
    void onSuccessAction()
    {
        // Uses the references the asset received in init, which are this row's icon and fill.
        _starConditionScript.starImage.gameObject.SetActive(true);
        _starConditionScript.progressFillImage.gameObject.SetActive(false);
        GameData.Instance.increaseEarnedStars();
    }
    //--------------------------------------------------------------------------------------------------------------
    void onFailureAction()
    {
        Color descColor = _starConditionScript.descriptionText.color;
        // Failure dims the description to 30% opacity and leaves its color unchanged.
        descColor.a = 0.3f;
        _starConditionScript.descriptionText.color = descColor;
    }
    //--------------------------------------------------------------------------------------------------------------
}
