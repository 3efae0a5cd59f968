/*
 * Slides the top and bottom letterbox bars with DOTween. Show moves both anchors to y 0, and Hide
 * moves them to 35 and -35, over the given number of seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CinematicBars : MonoBehaviour
{

    [SerializeField]
    private Image up;
    [SerializeField]
    private Image down;

    public void Show(float time)
    {
        Show(up, time, 0f);
        Show(down, time, 0f);
    }

    public void Hide(float time)
    {
        Show(up, time, 35f);
        Show(down, time, -35f);
    }

    private void Show(Image bar, float time, float to)
    {
        bar.rectTransform.DOAnchorPos(new Vector2(0f, to), time, false);
    }
}
