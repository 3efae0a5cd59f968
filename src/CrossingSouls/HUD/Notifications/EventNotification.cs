/*
 * Stacks up to maxNotifications toast rows in panel, each a copy of notificationPrefab with an
 * icon and text, with slot i at y = offset * i. Each row slides in and stays about 5 seconds
 * through a delayed Hide call. Then the oldest row slides out and is destroyed, and the rest move
 * up one slot. notis holds the rows oldest first, and skippedHides keeps pending Hide calls
 * balanced against rows that were removed early.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CrossingSouls.HUD.Notifications
{
    public class EventNotification : MonoBehaviour
    {
        /// <summary>
        /// Vertical step between rows: slot 0 sits at y 0 and slot 2 at y -36.
        /// </summary>
        public const int offset = -18;
        public int maxNotifications = 5;
        public Transform panel;
        public RectTransform notificationPrefab;
        /// <summary>
        /// Duration in seconds of every slide in, slide out and move.
        /// </summary>
        float time = 0.75f;
        AudioSource _audioSource = null;

        [Space(20)]
        public AudioClip audioClip = null;
        [Space(20)]
        public Sprite profileIcon;
        public Sprite diaryIcon;
        public Sprite saveIcon;
        List<RectTransform> notis = new List<RectTransform>(5);
        int skippedHides = 0;

        private void Awake()
        {
            _audioSource = GetComponent(typeof(AudioSource)) as AudioSource;
        }

        public void ShowNotification(Sprite sprite, string text)
        {
            // When the stack is full, the oldest row is pushed out now, and skippedHides counts
            // its 5-second Hide, which will still fire and must then be swallowed. StartCoroutine
            // runs HideCO up to its first yield at once, so the list has already shrunk when the
            // new row takes notis.Count as its slot. With 5 rows shown, the sixth goes into slot 4
            // at y -72.
            if (notis.Count >= maxNotifications)
            {
                skippedHides++;
                StartCoroutine(HideCO());
            }

            RectTransform noti = Instantiate(notificationPrefab, new Vector3(500, 0), Quaternion.identity);
            noti.SetParent(panel, false);

            noti.Find("Panel/Image").GetComponent<Image>().sprite = sprite;
            Text notiText = noti.Find("Panel/Text").GetComponent<Text>();
            notiText.font = i18n.GetFont(i18n.LanguageFontEnum.Pixel);
            notiText.text = text;

            // One delayed Hide is scheduled per row, and each removes the oldest row rather than
            // this one.
            Invoke("Hide", 5);

            StartCoroutine(ShowNotificationCO(noti, notis.Count, time));
            notis.Add(noti);
        }

        public void ShowProfileNotification()
        {
            this.ShowNotification(profileIcon, i18n.GetLocalizedText(i18n.LocalizedDatabaseEnum.Menu,"_NewProfileAdded"));
        }

        public void ShowDiaryNotification()
        {
            this.ShowNotification(diaryIcon, i18n.GetLocalizedText(i18n.LocalizedDatabaseEnum.Menu, "_NewDiaryEntryAdded"));
        }

        public void ShowSaveNotification()
        {
            this.ShowNotification(saveIcon, i18n.GetLocalizedText(i18n.LocalizedDatabaseEnum.Menu, "_GameSaved"));
        }

        /// <summary>
        /// Uses up one skipped count if any remain, so a row evicted early does not make a second,
        /// unrelated row leave.
        /// </summary>
        void Hide()
        {
            if (skippedHides > 0)
            {
                skippedHides--;
                return;
            }
            StartCoroutine(HideCO());
        }

        IEnumerator HideCO()
        {
            if(notis.Count != 0)
            {
                // Index 0 is removed from the list before its slide-out finishes, then each
                // remaining row moves to its new index; on an empty list nothing happens.
                StartCoroutine(RemoveNotificationCO(notis[0], 0, time));

                notis.RemoveAt(0);

                for (int i = 0; i < notis.Count; i++)
                    StartCoroutine(MoveNotiticationCO(notis[i], i, time));
            }

            yield return null;
        }

        IEnumerator MoveNotiticationCO(RectTransform rectTransform, int i, float time)
        {
            var elapseTime = 0.0f;
            var rate = 1.0f / time;

            while (elapseTime < 1.0)
            {
                // Lerping from the current position with a rising factor covers a growing share of
                // the remaining distance each frame; the final assignment snaps the row onto its
                // slot.
                rectTransform.anchoredPosition = Vector3.Lerp(rectTransform.anchoredPosition, new Vector3(rectTransform.anchoredPosition.x, offset * i), elapseTime);
                elapseTime += Time.deltaTime * rate;

                yield return null;
            }

            rectTransform.anchoredPosition = new Vector3(rectTransform.anchoredPosition.x, offset * i);
        }

        IEnumerator ShowNotificationCO(RectTransform rectTransform, int i, float time)
        {
            // Waits one frame, then places the row at x equal to its width on its slot's y and
            // slides it to x 0, restarting the shared audio source with audioClip.
            yield return null;

            rectTransform.anchoredPosition = new Vector3(rectTransform.sizeDelta.x, offset * i);

            var elapseTime = 0.0f;
            var rate = 1.0f / time;

            _audioSource.Stop();
            _audioSource.clip = audioClip;
            _audioSource.Play();

            while (elapseTime < 1.0)
            {
                rectTransform.anchoredPosition = Vector3.Lerp(rectTransform.anchoredPosition, new Vector3(0, rectTransform.anchoredPosition.y), elapseTime);
                elapseTime += Time.deltaTime * rate;

                yield return null;
            }

            rectTransform.anchoredPosition = new Vector3(0, rectTransform.anchoredPosition.y);
        }

        IEnumerator RemoveNotificationCO(RectTransform rectTransform, int i, float time)
        {
            var elapseTime = 0.0f;
            var rate = 1.0f / time;

            while (elapseTime < 1.0)
            {
                rectTransform.anchoredPosition = Vector3.Lerp(rectTransform.anchoredPosition, new Vector3(rectTransform.sizeDelta.x, rectTransform.anchoredPosition.y), elapseTime);
                elapseTime += Time.deltaTime * rate;

                yield return null;
            }

            rectTransform.anchoredPosition = new Vector3(rectTransform.sizeDelta.x, rectTransform.anchoredPosition.y);

            // The row is destroyed only after it has reached x equal to its width.
            Destroy(rectTransform.gameObject);
        }
    }
}
