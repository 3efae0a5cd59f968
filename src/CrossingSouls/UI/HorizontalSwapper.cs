/*
 * A Selectable that steps a Text through a list of strings. The LeftHandler and RightHandler child
 * buttons, and left and right navigation moves, call Previous and Next. Up and down moves keep the
 * default Selectable navigation. Each step writes the chosen entry into the Text and raises
 * onValueChange with it. circularNav chooses between wrapping around at the ends and stopping at
 * them. The content list starts empty and is reachable only from this class and its subclasses.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace CrossingSouls.UI{
    [RequireComponent (typeof(Text))]
    public class HorizontalSwapper : Selectable {

        [Serializable]
        public class HorizontalSwapperEvent : UnityEvent<String>{};

        private Button _leftHandler, _rightHandler;
        public Button leftHandler 
        {
            get
            {
                return _leftHandler;
            }
        }
        public Button rightHandler 
        {
            get
            {
                return _rightHandler;
            }
        }

        private Text _text;
        public Text Text 
        {
            get
            {
                if(_text == null){
                    _text = GetComponent<Text>();
                }
                return _text;
            } 
        }
        
        protected  int _currentIndex = 0;
        public bool circularNav = false;
        // List of contents
        protected List<String> content = new List<String>();

        [Space(20F)][SerializeField]
        private HorizontalSwapperEvent _OnValueChange = new HorizontalSwapperEvent();
        public HorizontalSwapperEvent onValueChange
        {
            get
            {
                return _OnValueChange;
            }
            set
            {
                _OnValueChange = value;
            }
        }

        protected HorizontalSwapper () {
        }

        protected override void Awake () {
            base.Awake ();
            // Both children are required: transform.Find returns null when a child is missing, and
            // the following GetComponent call then throws.
            _leftHandler = transform.Find("LeftHandler").GetComponent<Button>();
            _rightHandler = transform.Find("RightHandler").GetComponent<Button>();

            if (_leftHandler) {
                _leftHandler.onClick.AddListener (Previous);
            }
            if (_rightHandler) {
                _rightHandler.onClick.AddListener (Next);
            }
        }
            
        protected virtual void Next(){
            if (circularNav) {
                // Wraps past the end: with 3 entries, index 2 becomes 3, which equals Count, so it
                // resets to 0.
                _currentIndex = (_currentIndex += 1) != content.Count ? _currentIndex : 0;
            } else {
                // At the end the index stays put: with 3 entries, 2 + 1 clamps back to 2, and the
                // Text is rewritten and the event still fires. The content list needs at least one
                // entry, or the index lookup below throws.
                _currentIndex = Mathf.Clamp(_currentIndex += 1, 0, content.Count-1);
            }

            Text.text = content[_currentIndex];
            onValueChange.Invoke(Text.text);
        }
        
        protected virtual void Previous(){
            if (circularNav) {
                // With 3 entries, index 0 becomes -1 and wraps to 2.
                _currentIndex = (_currentIndex -= 1) != -1 ? _currentIndex : content.Count - 1;
            } else {
                _currentIndex = Mathf.Clamp(_currentIndex -= 1, 0, content.Count-1);
            }

            Text.text = content[_currentIndex];
            onValueChange.Invoke(Text.text);
        }
        
        public override void OnMove(AxisEventData eventData)
        {
            switch (eventData.moveDir) {
                case MoveDirection.Right:                    
                    Next ();
                    break;
                // Up and down go to the base class so focus can leave the control; left and right
                // are used only to change the value.
                case MoveDirection.Up:
                case MoveDirection.Down:
                    base.OnMove (eventData);
                    break;
                case MoveDirection.Left:
                    Previous ();
                    break;
            }
        }
    }
}
