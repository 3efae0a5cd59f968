/*
 * Clears the named trigger on the agent's Animator and finishes immediately, so a pending trigger
 * set earlier no longer fires a transition.
 */
using UnityEngine;
using ParadoxNotion.Design;

namespace NodeCanvas.Tasks.Actions{

	using Framework;

	[Category("Mecanim")]
	[Name("Reset Mecanim Trigger")]
	public class ResetTrigger : ActionTask<Animator>{

		[RequiredField]
		public BBParameter<string> parameter;
		
		protected override string info{
			get {return "Mec.ResetTrigger " + parameter;}
		}

		protected override void OnExecute(){
			agent.ResetTrigger(parameter.value);
			EndAction();
		}
	}
}
