/*
 * Holds the one GUI instance and exposes its serialized child components through static properties
 * that read through Instance. Init must run before the inventory is used: it calls the inventory's
 * Awake to cache its canvas group and audio source, and it hides the dpad. A shared static stack
 * of open windows decides which window owns input. The inventory pushes itself when it opens, pops
 * itself when it closes, and each frame compares Peek with itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CrossingSouls;
using CrossingSouls.GUI.Inventory;

namespace CrossingSouls.GUI
{
    [Prefab("UI/GUI", true, true)]
    public class GUIController : Singleton<GUIController>
    {
        #region Fields

        [SerializeField]
        PauseMenu _pauseMenu;

        [SerializeField]
        FullscreenImage _fullscreenImage;

        [SerializeField]
        InventoryController _inventaryController;

        [SerializeField]
        DpadManager _dpad;        

        [SerializeField]
        PopupNotification _popupNotification;

        [SerializeField]
        GameOverMenu _gameOverMenu;

        #endregion Fields

        #region Properties

        public static PauseMenu PauseMenu { get { return Instance._pauseMenu; } }        

        public static FullscreenImage FullscreenImage { get { return Instance._fullscreenImage; } }

        public static InventoryController InventaryController { get { return Instance._inventaryController; } }

        public static DpadManager Dpad { get { return Instance._dpad; } }

        public static PopupNotification PopupNotification { get { return Instance._popupNotification; } }

        public static GameOverMenu GameOverMenu { get { return Instance._gameOverMenu; } }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Calls the inventory's Awake directly so its cached CanvasGroup and AudioSource are set
        /// here. A second call only fetches the same components again.
        /// </summary>
        public void Init()
        {
            InventaryController.Awake();

            Dpad.SetActive(false);
        }

        public static void SetActive(bool state)
        {
            Instance.gameObject.SetActive(state);
        }

        #endregion Methods

        /// <summary>
        /// Shared by every window, and the entry returned by Peek is the one allowed to react to
        /// input. Push and Pop must stay paired, because Pop or Peek on an empty Stack throws
        /// InvalidOperationException.
        /// </summary>
        public static WindowsManager<IWindows> windows = new WindowsManager<IWindows>();
    }

    /// <summary>
    /// Thin last-in-first-out wrapper over Stack&lt;T&gt;. Count lets callers check for emptiness
    /// before calling Peek or Pop.
    /// </summary>
    public class WindowsManager<T> 
    {
        Stack<T> stack;

        public WindowsManager()
        {
            stack = new Stack<T>();
        }

        public int Count { get { return stack.Count; } }

        public void Push(T obj)
        {
            stack.Push(obj);
        }

        public T Pop()
        {
            T tmp = stack.Pop(); 
            
            return tmp;
        }

        public T Peek()
        {
            T tmp = stack.Peek();
            
            return tmp;
        }
    }
}
