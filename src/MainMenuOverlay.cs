using UnityEngine;
using System.Collections;


//in theory this class can be for any overlay
public class MainMenuOverlay : MonoBehaviour
{
    public float startAlpha; //the screens alpha value on screen
    public bool oneTime;      //a check that tells the object to just fade once and stop
    private UnityEngine.UI.Graphic graphic;

    public float minTimeToFadeIn = 0.5f;
    public float maxTimeToFadeOut = 1f;
    public float startDelay = 1f;


    //if the object is enabled
    void OnEnable()
    {
        graphic = GetComponent<UnityEngine.UI.Graphic>();

        if (graphic != null) StartCoroutine(fadeTo(startAlpha));
    }


    //the actual fade in coroutine
    IEnumerator fadeTo(float alphaValue)
    {
        yield return new WaitForSeconds(startDelay);


        while (true)
        {
            float time = Random.Range(minTimeToFadeIn, maxTimeToFadeOut);


            graphic.CrossFadeAlpha(alphaValue, time, false);
            yield return new WaitForSeconds(time);

            //if this is something we dont need to loop we can break
            if (oneTime)
                break;

            alphaValue = (alphaValue == 0) ? 1 : 0;
        }

    }
}
