// Stand-in for the InControl add-on: InControlManager, the component that starts the InputManager.
using UnityEngine;

namespace InControl
{
	public class InControlManager : MonoBehaviour
	{
		void OnEnable()
		{
			InputManager.Enable();
		}
	}
}
