using UnityEngine;
using System.Collections;

public class CharlieHook : MonoBehaviour
{

    //ata los objetos que intervienen en la barra de carga 
    public RectTransform panel;
    public RectTransform slider;
    public RectTransform pointer;

    //ancho de la barra de carga vertical
    private const float minOffset = -126f; 
    private const float maxOffset = 126f;

    private const float errorOffset = 32f; // margen de error al detener el puntero

    private Coroutine _coroutine; // guarda la corutina

    /// <summary>
    /// Inicia la corutina que da movimiento al puntero
    /// </summary>
    /// <param name="speed">elocidad de la barra de carga</param>
    public void Show(float speed)
    {
        panel.gameObject.SetActive(true);

        if (panel.gameObject.activeInHierarchy)
            _coroutine = StartCoroutine(MovePointer(speed));
    }

    /// <summary>
    /// Oculta el panel de la barra de carga y frena la corutina de movimiento del puntero
    /// </summary>
    public void Hide()
    {
        panel.gameObject.SetActive(false);

        if (_coroutine != null)
        {
            StopCoroutine(_coroutine);
            _coroutine = null;
        }
    }

    /// <summary>
    /// mira la posición del puntero y del slider
    /// </summary>
    /// <returns>si el puntero está dentro del el margen de error del slider</returns>
    public bool CheckPointer()
    {
        if (_coroutine != null)
            StopCoroutine(_coroutine);

        return Mathf.Abs(slider.anchoredPosition.x - pointer.anchoredPosition.x) < errorOffset;
    }

    /// <summary>
    /// Activa oscilanción del puntero 
    /// </summary>
    private IEnumerator MovePointer(float speed)
    {
        //posiciona la barra y el puntero en ua posición aletoria
        pointer.anchoredPosition = new Vector2(minOffset, pointer.anchoredPosition.y);
        slider.anchoredPosition = new Vector2(Random.Range(minOffset, maxOffset), slider.anchoredPosition.y);

        float time = 0;

        while (true)
        {
            time += Time.deltaTime;
            Vector2 pointerStart = pointer.anchoredPosition;
            pointer.anchoredPosition = Vector2.Lerp(new Vector2(minOffset, pointer.anchoredPosition.y), new Vector2(maxOffset, pointer.anchoredPosition.y), Mathf.PingPong(time * speed, 1));
            yield return null;
        }


    }

}
