/*
 * Drives a hint button whose fill image shows charge from 0 to 1. SetEnable sets interactability
 * and dims the label, and while enabled, SetHintValue lets the button respond only once the fill
 * is full.
 */
using UnityEngine;
using UnityEngine.UI;

public class HintButton : MonoBehaviour
{
    public Image image;
    public Button button;
    public GameObject scaleObject;
    public Text text;
    public int textAlphaOnDisabled = 77;
    private bool enable;

    public void SetHintValue(float value)
    {
        image.fillAmount = value;
        if (enable)
            button.enabled = value >= 1 ? true : false;
    }

    public void ScaleHint(float scale)
    {
        scaleObject.transform.localScale = new Vector3(scale, scale, scale);
    }

    public void SetEnable(bool enable)
    {
        if (!enable)
        {
            button.enabled = true;
            button.interactable = false;
        }
        else
        {
            button.interactable = true;
        }

        if (text)
        {
            if (enable)
            {
                text.color = new Color(1, 1, 1, 1);
            }
            else
            {
                // Alpha is set on a 0-255 scale and divided by 255, so the default 77 gives about
                // 0.3.
                text.color = new Color(1, 1, 1, textAlphaOnDisabled / 255f);
            }
        }

        this.enable = enable;
    }
}
