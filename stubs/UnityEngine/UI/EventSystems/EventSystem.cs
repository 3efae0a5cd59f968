// Stand-in for the engine (UnityEngine.EventSystems): EventSystem (current system, selection, input modules).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    [DisallowMultipleComponent]
    public class EventSystem : UIBehaviour
    {
        // Enabled systems, the most recently enabled first: current is the last one enabled.
        private static readonly List<EventSystem> m_EventSystems = new List<EventSystem>();

        static EventSystem()
        {
            Engine.Resetting += () => m_EventSystems.Clear();
        }

        [System.NonSerialized] private readonly List<BaseInputModule> m_SystemInputModules = new List<BaseInputModule>();
        [System.NonSerialized] private BaseInputModule m_CurrentInputModule;

        [SerializeField] private GameObject m_FirstSelected;
        [SerializeField] private bool m_sendNavigationEvents = true;
        [SerializeField] private int m_DragThreshold = 5;

        [System.NonSerialized] private GameObject m_CurrentSelected;
        [System.NonSerialized] private bool m_SelectionGuard;
        [System.NonSerialized] private BaseEventData m_DummyData;

        protected EventSystem() { }

        public static EventSystem current
        {
            get { return m_EventSystems.Count > 0 ? m_EventSystems[0] : null; }
            set
            {
                int index = m_EventSystems.IndexOf(value);
                if (index >= 0)
                {
                    m_EventSystems.RemoveAt(index);
                    m_EventSystems.Insert(0, value);
                }
            }
        }

        public bool sendNavigationEvents { get { return m_sendNavigationEvents; } set { m_sendNavigationEvents = value; } }
        public int pixelDragThreshold { get { return m_DragThreshold; } set { m_DragThreshold = value; } }
        public BaseInputModule currentInputModule { get { return m_CurrentInputModule; } }
        public GameObject firstSelectedGameObject { get { return m_FirstSelected; } set { m_FirstSelected = value; } }
        public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }
        public bool alreadySelecting { get { return m_SelectionGuard; } }

        public void UpdateModules()
        {
            m_SystemInputModules.Clear();
            m_SystemInputModules.AddRange(GetComponents<BaseInputModule>());
            for (int i = m_SystemInputModules.Count - 1; i >= 0; i--)
            {
                if (m_SystemInputModules[i] && m_SystemInputModules[i].IsActive()) continue;
                m_SystemInputModules.RemoveAt(i);
            }
        }

        private BaseEventData baseEventDataCache
        {
            get
            {
                if (m_DummyData == null) m_DummyData = new BaseEventData(this);
                return m_DummyData;
            }
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }

            m_SelectionGuard = true;
            if (selected == m_CurrentSelected)
            {
                m_SelectionGuard = false;
                return;
            }

            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
            m_CurrentSelected = selected;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            m_SelectionGuard = false;
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, baseEventDataCache);
        }

        // No graphics are ray cast by the stand-in: the list stays empty.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
        }

        public bool IsPointerOverGameObject() { return IsPointerOverGameObject(-1); }

        public bool IsPointerOverGameObject(int pointerId)
        {
            return m_CurrentInputModule != null && m_CurrentInputModule.IsPointerOverGameObject(pointerId);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Inserting at the front makes a newly enabled system current at once. Unity appends
            // the system instead, so the first system enabled stays current until it is disabled.
            m_EventSystems.Remove(this);
            m_EventSystems.Insert(0, this);
        }

        protected override void OnDisable()
        {
            if (m_CurrentInputModule != null)
            {
                m_CurrentInputModule.DeactivateModule();
                m_CurrentInputModule = null;
            }
            m_EventSystems.Remove(this);
            base.OnDisable();
        }

        private void TickModules()
        {
            for (int i = 0; i < m_SystemInputModules.Count; i++)
                if (m_SystemInputModules[i] != null) m_SystemInputModules[i].UpdateModule();
        }

        protected virtual void Update()
        {
            if (current != this) return;
            TickModules();

            bool changedModule = false;
            for (int i = 0; i < m_SystemInputModules.Count; i++)
            {
                var module = m_SystemInputModules[i];
                if (module.IsModuleSupported() && module.ShouldActivateModule())
                {
                    if (m_CurrentInputModule != module)
                    {
                        ChangeEventModule(module);
                        changedModule = true;
                    }
                    break;
                }
            }

            if (m_CurrentInputModule == null)
            {
                for (int i = 0; i < m_SystemInputModules.Count; i++)
                {
                    var module = m_SystemInputModules[i];
                    if (module.IsModuleSupported())
                    {
                        ChangeEventModule(module);
                        changedModule = true;
                        break;
                    }
                }
            }

            if (!changedModule && m_CurrentInputModule != null)
                m_CurrentInputModule.Process();
        }

        private void ChangeEventModule(BaseInputModule module)
        {
            if (m_CurrentInputModule == module) return;
            if (m_CurrentInputModule != null) m_CurrentInputModule.DeactivateModule();
            if (module != null) module.ActivateModule();
            m_CurrentInputModule = module;
        }

        public override string ToString()
        {
            return "<b>Selected:</b>" + currentSelectedGameObject;
        }
    }
}
