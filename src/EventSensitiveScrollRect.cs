/*
 * Scrolls a ScrollRect so that a newly selected slot stays in view. It listens to the shared
 * slot-selection event and reacts only to slots that are direct children of the scroll content.
 * When the slot falls outside the visible band, the vertical normalized position is moved by the
 * amount of overshoot. Awake must run first to cache the ScrollRect, its RectTransform and the
 * content.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventSensitiveScrollRect : MonoBehaviour
{
	private ScrollRect m_ScrollRect;
    private RectTransform m_RectTransform;

    RectTransform m_ContentRectTransform;
    RectTransform m_SelectedRectTransform;

    public void Awake() 
    {
        m_ScrollRect = GetComponent<ScrollRect>();
        m_RectTransform = GetComponent<RectTransform>();
        m_ContentRectTransform = m_ScrollRect.content;
    }

    private void OnEnable()
    {
        CrossingSouls.GUI.Inventory.Slot.OnSelectedHandlerEvent -= Slot_OnSelectedHandlerEvent;
        CrossingSouls.GUI.Inventory.Slot.OnSelectedHandlerEvent += Slot_OnSelectedHandlerEvent;
    }


    private void OnDisable()
    {
        CrossingSouls.GUI.Inventory.Slot.OnSelectedHandlerEvent -= Slot_OnSelectedHandlerEvent;
    }

    void Slot_OnSelectedHandlerEvent(CrossingSouls.GUI.Inventory.Slot s, UnityEngine.EventSystems.BaseEventData eventData)
    {
        m_SelectedRectTransform = s.gameObject.GetComponent<RectTransform>();
        
        // The event fires for slots in every list, so slots that are not direct children of this
        // content are skipped.
        if (m_SelectedRectTransform == null || m_SelectedRectTransform.transform.parent != m_ContentRectTransform.transform)
            return;

        Vector3 pos = -m_SelectedRectTransform.localPosition;

        // The height available on the scroll panel
        float scrollHeight = m_ContentRectTransform.rect.height - m_RectTransform.rect.height;

        // The slot's height above the content's lower edge, in the same units as scrollPos. It is
        // computed from the content height and the negated local position.
        float clickDelta = m_ContentRectTransform.rect.height - pos.y;

        float scrollPos = m_ScrollRect.normalizedPosition.y * scrollHeight;

        // The visible band, inset by half a slot. For example, with content 500, viewport 200 and
        // normalized y 0.5, scrollHeight is 300 and scrollPos is 150. A 40-high slot then gives
        // topY = 150 − 20 + 200 = 330 and downY = 170.
        float topY = scrollPos - m_SelectedRectTransform.rect.height / 2 + m_RectTransform.rect.height;
        float downY = scrollPos + m_SelectedRectTransform.rect.height / 2;

        // Continuing the example, a clickDelta of 400 exceeds 330. The diff is 70, so newY is 220
        // and the new normalized y is 220 / 300 ≈ 0.73.
        if (clickDelta > topY)
        {
            float diff = clickDelta - topY;
            float newY = scrollPos + diff;
            float result = newY / scrollHeight;
            m_ScrollRect.normalizedPosition = new Vector2(0f, Mathf.Clamp01(result));
        }
        else if (clickDelta < downY)
        {
            // Here diff is negative, so the view scrolls down by the amount the slot sits below
            // the band. The result is clamped to the range 0..1.
            float diff = clickDelta - downY;
            float newY = scrollPos + diff;
            float result = newY / scrollHeight;
            m_ScrollRect.normalizedPosition = new Vector2(0f, Mathf.Clamp01(result));
        }
    }
}
